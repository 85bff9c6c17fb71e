/*
 * Gives a map element an on-map handle that is dragged with the left mouse button and then
 * confirmed or cancelled. A left press focuses the adorner and captures the mouse, which puts it
 * in the Dragging visual state. Releasing the button raises ConfirmMapTransform on the adorned
 * element, while Escape during the drag calls the subclass's OnCancelDrag first. The system cursor
 * is hidden and replaced by a DynamicCursor from the subclass, shown while the pointer is over the
 * adorner and moved to the pointer's screen position.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Eltador.Gui.SiteModels
{
    [TemplateVisualState(Name = IdleState)]
    [TemplateVisualState(Name = MouseOverState)]
    [TemplateVisualState(Name = DraggingState)]
    public abstract class MapElementAdorner : Adorner
    {
        public const string IdleState = "Idle";
        public const string MouseOverState = "MouseOver";
        public const string DraggingState = "Dragging";

        /// <summary>
        /// Registered with Direct routing and raised on AdornedElement rather than on the adorner,
        /// so handlers must be attached to the adorned element itself; it fires for a completed
        /// drag, not for one ended by Escape.
        /// </summary>
        public static readonly RoutedEvent ConfirmMapTransformEvent =
            EventManager.RegisterRoutedEvent("ConfirmMapTransform", RoutingStrategy.Direct,
                typeof(RoutedEventHandler), typeof(MapElementAdorner));

        public static readonly DependencyProperty CursorDrawingProperty =
            DependencyProperty.Register("CursorDrawing", typeof(Drawing), typeof(MapElementAdorner),
                new PropertyMetadata(null));

        static MapElementAdorner()
        {
            // Cursors.None hides the system pointer over these adorners, leaving the DynamicCursor
            // from CreateCursor as the only visible pointer.
            CursorProperty.OverrideMetadata(typeof(MapElementAdorner),
                new FrameworkPropertyMetadata(Cursors.None));
        }

        private DynamicCursor _cursor;

        protected abstract void OnCancelDrag();
        protected abstract DynamicCursor CreateCursor();

        protected MapElementAdorner(MapElement adornedElement) : base(adornedElement)
        {
            UpdateVisualState();
        }

        public Drawing CursorDrawing
        {
            get { return (Drawing) GetValue(CursorDrawingProperty); }
            set { SetValue(CursorDrawingProperty, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Handled)
            {
                return;
            }

            if (e.Key == Key.Escape)
            {
                // Escape without a drag in progress is left unhandled. OnCancelDrag runs before
                // EndDrag, so the subclass still sees the captured, dragging state.
                if (IsMouseCaptured)
                {
                    OnCancelDrag();
                    EndDrag();
                    e.Handled = true;
                }
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Handled)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Taking focus lets the Escape key reach OnKeyDown during the drag; EndDrag turns
                // Focusable off again.
                Focusable = true;
                Focus();
                bool captured = CaptureMouse();
                UpdateVisualState();
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            UpdateVisualState();

            if (_cursor == null)
            {
                _cursor = CreateCursor();
            }

            _cursor.IsVisible = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            UpdateVisualState();

            _cursor.IsVisible = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            var mousePositionOnScreen = PointToScreen(e.GetPosition(this));
            _cursor.Position = mousePositionOnScreen;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.Handled)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Released)
            {
                if (IsMouseCaptured)
                {
                    EndDrag();
                    AdornedElement.RaiseEvent(new RoutedEventArgs(ConfirmMapTransformEvent));
                }
            }
        }

        private void EndDrag()
        {
            // Capture is released before UpdateVisualState, so the state falls back to MouseOver
            // or Idle instead of staying Dragging.
            ReleaseMouseCapture();
            UpdateVisualState();
            Focusable = false;
        }

        private void UpdateVisualState()
        {
            // Capture takes precedence over hover, so the state stays Dragging even if the pointer
            // leaves the adorner mid-drag.
            string stateName = (IsMouseCaptured) ? DraggingState :
                IsMouseOver ? MouseOverState : IdleState;

            VisualStateManager.GoToElementState(this, stateName, IsLoaded);
        }
    }
}
