/*
 * Holds pointer input as an immutable value, which pairs a Canvas with coordinates and an integer
 * flags field, and defines a base class for interactive tools. InteractionTool's pointer, key and
 * view-change hooks do nothing by default, so a subclass overrides only the ones it needs.
 * Subclasses must supply hit testing and rendering. The protected OnPressed and OnReleased methods
 * raise the Pressed and Released events.
 */
namespace LightEditing
{
    using System;

    public struct PointerState
    {
        private readonly Canvas view;

        private readonly int x;

        private readonly int y;

        /// <summary>
        /// The struct gives these bits no meaning and passes them through exactly as built.
        /// </summary>
        private readonly int flags;

        public PointerState(
            Canvas view,
            int x,
            int y,
            int flags)
        {
            this.view = view;
            this.x = x;
            this.y = y;
            this.flags = flags;
        }

        public Canvas View => view;

        public int X => x;

        public int Y => y;

        public int Flags => flags;
    }

    public abstract class InteractionTool
    {
        /// <summary>
        /// This is a plain backing field, so changing IsActive raises neither Pressed nor Released.
        /// </summary>
        private bool isActive;
        public event EventHandler Pressed;
        public event EventHandler Released;

        protected InteractionTool()
        {
        }

        public bool IsActive
        {
            get => isActive;
            set => isActive = value;
        }

        public virtual void OnPointerDown(
            PointerState state)
        {
        }

        public virtual void OnInput(
            KeyPressInfo key)
        {
        }

        public virtual void OnInputEnd(
            KeyPressInfo key)
        {
        }

        public abstract bool IsHit(
            PointerState state);

        public virtual void OnPointerMove(
            PointerState state)
        {
        }

        public virtual void OnPointerUp(
            PointerState state)
        {
        }

        public virtual void OnPointerCancel(
            PointerState state)
        {
        }

        public abstract void Render(Canvas view);

        public virtual void OnViewChanged(Canvas view)
        {
        }

        /// <summary>
        /// Each call returns a new BoundsBuilder, so callers never share one instance unless an
        /// override does.
        /// </summary>
        public virtual BoundsBuilder CreateState()
        {
            return new BoundsBuilder();
        }

        protected virtual void OnPressed()
        {
            // The delegate is read into a local once, so the null check and the call use the same
            // handlers even if subscribers change in between.
            EventHandler e = Pressed;
            e?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnReleased()
        {
            EventHandler e = Released;
            e?.Invoke(this, EventArgs.Empty);
        }
    }
}
