/*
 * Provides on-screen handles for editing light parameters by pointing and dragging: a radial
 * distance handle, a snapping point drag, a two-ended size slider and an orbit angle handle. Each
 * tool reads and writes its target only through delegates passed to its constructor, so apart from
 * an axis, limits and drag bookkeeping it stores none of the edited values. In AxisRotateTool,
 * AxisSliderTool and OrbitTool, OnPointerCancel applies the current pointer position and calls
 * OnPressed, while OnPointerMove repeats that update and then calls OnReleased. OnPointerDown,
 * where it is overridden, captures state that those later updates depend on. DragToolBase instead
 * forwards pointer and key events to a PointPlacementTool, which calls back into ApplyDrag.
 */
namespace LightEditing
{
    using System;
    using System.Linq;
    using GlmSharp;

    /// <summary>
    /// Edits a distance through a single handle placed that far from an origin, in a direction at
    /// right angles to an axis.
    /// </summary>
    internal class AxisRotateTool : InteractionTool
    {
        /// <summary>
        /// The distance delegates work in the units that UnitConverter converts to and from model
        /// units, not in model units directly.
        /// </summary>
        private readonly System.Func<double> getDistance;
        private readonly System.Action<double> setDistance;
        private readonly System.Func<vec3> getOrigin;
        private readonly System.Func<vec3> getAxis;
        public AxisRotateTool(System.Func<double> getDistance, System.Action<double> setDistance, System.Func<vec3> getOrigin, System.Func<vec3> getAxis)
        {
            this.getDistance = getDistance;
            this.setDistance = setDistance;
            this.getOrigin = getOrigin;
            this.getAxis = getAxis;
        }

        private double Distance
        {
            get
            {
                return this.getDistance.Invoke();
            }

            set
            {
                this.setDistance.Invoke(value);
            }
        }

        public override bool IsHit(PointerState state)
        {
            // The handle is recomputed from the delegates on every call, so hit testing follows
            // any outside change to origin, axis or distance.
            return MeshFactory.IsNearPoint(state, this.GetHandlePosition());
        }

        public override void Render(Canvas canvas)
        {
            var color = this.IsActive ? MeshFactory.Blue : MeshFactory.Red;
            canvas.DrawPoint((dvec3)this.GetHandlePosition(), 10, DrawMode.Filled, color);
        }

        /// <summary>
        /// Crossing the axis with one perpendicular yields a third direction at right angles to
        /// both; normalizing it makes the offset length equal the converted distance. Passing 1.0
        /// gives a reference point one unit out, which the pointer handler uses to build its plane.
        /// </summary>
        private vec3 GetHandlePosition(double? distance = default(double?))
        {
            var axis = this.getAxis();
            var perpendicular = GeometryTransformer.GetPerpendicular(axis);
            var direction = vec3.Cross(axis, perpendicular).Normalized;
            // The converted distance is narrowed to float to scale a vec3.
            return this.getOrigin() + (direction * (float)UnitConverter.ToModelUnits(distance ?? this.Distance));
        }

        public override void OnPointerCancel(PointerState state)
        {
            var ray = state.View.PickRay(state.X, state.Y);
            var origin = this.getOrigin();
            // The plane is defined from the origin and the one-unit handle point, so the pick ray
            // is intersected independently of the current distance.
            var hit = MeshFactory.IntersectPlane(ray, origin, this.GetHandlePosition(1.0));
            // Length is never negative, so hits on either side of the origin yield the same
            // positive distance.
            this.Distance = UnitConverter.FromModelUnits((hit - origin).Length);
            this.OnPressed();
        }

        public override void OnPointerMove(PointerState state)
        {
            this.OnPointerCancel(state);
            this.OnReleased();
        }
    }

    /// <summary>
    /// Drag tool whose position is chosen by the shared placement logic and written back through
    /// setPosition.
    /// </summary>
    internal class SnapDragTool : DragToolBase
    {
        /// <summary>
        /// A null position means nothing to show: IsHit then returns false and Render draws
        /// nothing.
        /// </summary>
        private readonly System.Func<vec3?> getPosition;
        private readonly System.Action<vec3> setPosition;
        public SnapDragTool(ToolHost host, ExportTarget target, System.Func<vec3?> getPosition, System.Action<vec3> setPosition)
            : base(host, target)
        {
            this.getPosition = getPosition;
            this.setPosition = setPosition;
        }

        /// <summary>
        /// Called back by the placement tool; every intermediate position is written and marks the
        /// tool pressed, and only the finished call releases it.
        /// </summary>
        protected override void ApplyDrag(dvec3 position, bool finished)
        {
            // The double-precision placement result is narrowed to float for the setter.
            this.setPosition((vec3)position);
            this.OnPressed();
            if (finished)
            {
                this.OnReleased();
            }
        }

        public override bool IsHit(PointerState state)
        {
            var position = this.getPosition();
            if (!position.HasValue)
            {
                return false;
            }

            if (MeshFactory.IsNearPoint(state, position.Value))
            {
                return true;
            }

            return false;
        }

        public override void Render(Canvas canvas)
        {
            var position = this.getPosition();
            if (position.HasValue)
            {
                var color = this.IsActive ? MeshFactory.Blue : MeshFactory.Red;
                canvas.DrawPoint((dvec3)position.Value, 10, DrawMode.Filled, color);
            }
        }
    }

    /// <summary>
    /// Resizes an object along one local axis using two end handles; the dragged end follows the
    /// pointer while the opposite end stays put as long as the size stays within its limits.
    /// </summary>
    internal class AxisSliderTool : InteractionTool
    {
        private readonly System.Func<GlmSharp.mat4> getTransform;
        private readonly System.Func<double> getSize;
        private readonly GlmSharp.vec3 axis;
        private readonly double minSize;
        private readonly double maxSize;
        private readonly System.Action<GlmSharp.mat4, double> setTransformAndSize;
        /// <summary>
        /// +1 or -1 for the end grabbed at pointer down, 0 when that press hit neither end.
        /// </summary>
        private int activeSide;
        public AxisSliderTool(System.Func<GlmSharp.mat4> getTransform, System.Func<double> getSize, vec3 axis, double minSize, double maxSize, System.Action<GlmSharp.mat4, double> setTransformAndSize)
        {
            this.getTransform = getTransform;
            this.getSize = getSize;
            this.axis = axis;
            this.minSize = minSize;
            this.maxSize = maxSize;
            this.setTransformAndSize = setTransformAndSize;
        }

        /// <summary>
        /// Builds the local point side * size / 2 * axis with w = 1 and maps it through the
        /// transform; for example size 4 and side -1 give -2 * axis before transforming.
        /// </summary>
        private vec3 GetEndPoint(int side, double? size = default(double?))
        {
            var transform = this.getTransform();
            return (transform * new vec4((float)side * (float)(size ?? this.getSize()) / 2 * this.axis, 1)).xyz;
        }

        public override bool IsHit(PointerState state)
        {
            int _;
            return this.HitTestEnds(state, out _);
        }

        public override void OnPointerDown(PointerState state)
        {
            this.HitTestEnds(state, out this.activeSide);
        }

        /// <summary>
        /// The +1 end is tested first, so it wins when the pointer is near both ends.
        /// </summary>
        private bool HitTestEnds(PointerState state, out int side)
        {
            if (MeshFactory.IsNearPoint(state, this.GetEndPoint(1)))
            {
                side = 1;
                return true;
            }

            if (MeshFactory.IsNearPoint(state, this.GetEndPoint(-1)))
            {
                side = -1;
                return true;
            }

            side = 0;
            return false;
        }

        public override void OnPointerCancel(PointerState state)
        {
            var size = this.getSize();
            var transform = this.getTransform();
            var dragVector = this.GetDragVector(state);
            // Using w = 0 drops the translation so only the axis direction is transformed;
            // multiplying by activeSide makes movement away from the opposite end positive for
            // either end.
            var projected = this.activeSide * vec3.Dot(dragVector, (transform * new vec4(this.axis, 0)).xyz);
            // Clamps to [minSize, maxSize], so projected lengths outside that range still yield a
            // legal size.
            var newSize = Math.Max(this.minSize, Math.Min(this.maxSize, projected));
            // Shifts the centre so the ends land correctly. With identity transform, size 2 and
            // side 1 dragged to projected 4 (limits allow): offset is 4 - 4 + 1 = 1, ends become
            // -1 and 3, opposite end unchanged. With maxSize 3: offset is 1 + 0.5 = 1.5, ends
            // become 0 and 3, so the dragged end still tracks the pointer.
            var newTransform = transform * mat4.Translate(this.activeSide * (float)(projected - newSize + ((newSize - size) / 2)) * this.axis);
            this.setTransformAndSize(newTransform, newSize);
            this.OnPressed();
        }

        private vec3 GetDragVector(PointerState state)
        {
            var ray = state.View.PickRay(state.X, state.Y);
            var oppositeEnd = this.GetEndPoint(-this.activeSide);
            // The plane is anchored at the opposite end and uses the active end at unit size as
            // its second point, keeping it stable while the size changes.
            var hit = MeshFactory.IntersectPlane(ray, oppositeEnd, this.GetEndPoint(this.activeSide, 1.0));
            var dragVector = hit - oppositeEnd;
            return dragVector;
        }

        public override void OnPointerMove(PointerState state)
        {
            this.OnPointerCancel(state);
            this.OnReleased();
        }

        public override void Render(Canvas canvas)
        {
            void DrawEnd(int side)
            {
                var color = this.IsActive && this.activeSide == side ? MeshFactory.Blue : MeshFactory.Red;
                canvas.DrawPoint((dvec3)this.GetEndPoint(side), 10, DrawMode.Filled, color);
            }

            DrawEnd(1);
            DrawEnd(-1);
        }
    }

    /// <summary>
    /// Sets an angle by dragging a handle horizontally on screen, and shows the handle plus a guide
    /// line from the transform's origin.
    /// </summary>
    internal class OrbitTool : InteractionTool
    {
        private readonly System.Func<GlmSharp.mat4> getTransform;
        private readonly System.Func<GlmSharp.vec3> getLocalPosition;
        private readonly System.Func<double> getAngle;
        private readonly System.Action<double> setAngle;
        public const int SegmentCount = 15;
        /// <summary>
        /// Radians per horizontal pixel; a 100-pixel drag changes the angle by 0.75.
        /// </summary>
        public const float AnglePerPixel = 0.0075f;
        private double startAngle;
        private ivec2 startPoint;
        private ivec2 currentPoint;
        /// <summary>
        /// The arrow-head outline is built once per tool and redrawn at the pointer while active.
        /// </summary>
        private readonly GlmSharp.vec2[] arrowHead = MeshFactory.CreateArrowHead();
        public OrbitTool(System.Func<GlmSharp.mat4> getTransform, System.Func<GlmSharp.vec3> getLocalPosition, System.Func<double> getAngle, System.Action<double> setAngle)
        {
            this.getTransform = getTransform;
            this.getLocalPosition = getLocalPosition;
            this.getAngle = getAngle;
            this.setAngle = setAngle;
        }

        public override bool IsHit(PointerState state)
        {
            return MeshFactory.IsNearPoint(state, this.GetHandlePosition());
        }

        public override void OnPointerDown(PointerState state)
        {
            // currentPoint is set too so the arrow head appears at the press point before any
            // movement.
            this.currentPoint = this.startPoint = new ivec2(state.X, state.Y);
            this.startAngle = this.getAngle();
        }

        public override void OnPointerCancel(PointerState state)
        {
            this.currentPoint = new ivec2(state.X, state.Y);
            // Measured from the press point, not the last event, so the angle is startAngle plus
            // total horizontal travel; moving left gives a positive delta.
            var angleDelta = (this.startPoint.x - (float)state.X) * AnglePerPixel;
            // C# % keeps the dividend's sign, so the stored angle lies in (-2π, 2π) rather than
            // [0, 2π).
            this.setAngle((this.startAngle + angleDelta) % (2 * Math.PI));
            this.OnPressed();
        }

        public override void OnPointerMove(PointerState state)
        {
            this.OnPointerCancel(state);
            this.OnReleased();
        }

        /// <summary>
        /// Draws in world space a gray line from the transform's translation column to the handle.
        /// </summary>
        public override void OnViewChanged(Canvas canvas)
        {
            canvas.SetDrawStyle(DrawStyle.World);
            canvas.SetColor(MeshFactory.Gray);
            canvas.DrawLines(
                new[]
                    {
                        (dvec3)this.getTransform().Column3.xyz, (dvec3)this.GetHandlePosition(),
                    });
        }

        public override void Render(Canvas canvas)
        {
            // Screen style is set before drawing the handle and arrow head, whose positions are
            // pixel-based.
            canvas.SetDrawStyle(DrawStyle.Screen);
            var color = this.IsActive ? MeshFactory.Blue : MeshFactory.Magenta;
            canvas.DrawPoint((dvec3)this.GetHandlePosition(), 10, DrawMode.Filled, color);
            if (this.IsActive)
            {
                canvas.SetColor(MeshFactory.Blue);
                PolylineExtensions.OffsetPolyline(canvas, this.arrowHead, this.currentPoint.x, this.currentPoint.y);
            }
        }

        /// <summary>
        /// Maps the local handle position through the transform with w = 1 so translation applies.
        /// </summary>
        private vec3 GetHandlePosition()
        {
            var transform = this.getTransform();
            var localPosition = this.getLocalPosition();
            return (transform * new vec4(localPosition, 1)).xyz;
        }
    }

    /// <summary>
    /// Routes pointer and key events into a PointPlacementTool, whose position callback is the
    /// subclass's ApplyDrag.
    /// </summary>
    internal abstract class DragToolBase : InteractionTool
    {
        private readonly PointPlacementTool placementTool;
        protected DragToolBase(ToolHost host, ExportTarget target)
        {
            this.placementTool = new PointPlacementTool(host, target, new PointPlacementTool.PositionCallback(this.ApplyDrag));
        }

        public override void OnPointerDown(PointerState state)
        {
            // Each press clears the placement tool with a null argument before the drag starts.
            this.placementTool.Reset(null);
        }

        public override void OnPointerCancel(PointerState state)
        {
            // Pointer updates reach the placement tool as mouse moves.
            this.placementTool.OnMouseMove(state);
        }

        public override void OnInput(KeyPressInfo keyInfo)
        {
            this.placementTool.OnKeyDown(keyInfo);
        }

        public override void OnInputEnd(KeyPressInfo keyInfo)
        {
            this.placementTool.OnKeyUp(keyInfo);
        }

        public override void OnPointerMove(PointerState state)
        {
            // OnPointerMove is forwarded as a mouse-down to the placement tool, unlike in the
            // other tools.
            this.placementTool.OnMouseDown(state);
        }

        /// <summary>
        /// Pointer up does nothing; in SnapDragTool OnReleased is reached only through ApplyDrag's
        /// finished flag.
        /// </summary>
        public override void OnPointerUp(PointerState state)
        {
        }

        public override void OnViewChanged(Canvas canvas)
        {
            if (this.IsActive)
            {
                this.placementTool.Draw(canvas);
            }
        }

        /// <summary>
        /// Returns the placement tool's line only during an active drag, otherwise null.
        /// </summary>
        public override BoundsBuilder CreateState()
        {
            if (this.IsActive)
            {
                return this.placementTool.CreateLine();
            }

            return null;
        }

        protected abstract void ApplyDrag(dvec3 position, bool finished);
    }

    /// <summary>
    /// Immutable bundle of one key event, passed through to the placement tool's key handlers.
    /// </summary>
    public struct KeyPressInfo
    {
        private readonly Canvas view;
        private readonly System.Windows.Forms.Keys key;
        private readonly int repeat;
        /// <summary>
        /// Repeat and flags are stored and exposed unchanged; nothing here interprets them.
        /// </summary>
        private readonly int flags;
        public KeyPressInfo(Canvas view, System.Windows.Forms.Keys key, int repeat, int flags)
        {
            this.view = view;
            this.key = key;
            this.repeat = repeat;
            this.flags = flags;
        }

        public Canvas View
        {
            get
            {
                return this.view;
            }
        }

        public System.Windows.Forms.Keys Key
        {
            get
            {
                return this.key;
            }
        }

        public int Repeat
        {
            get
            {
                return this.repeat;
            }
        }

        public int Flags
        {
            get
            {
                return this.flags;
            }
        }
    }
}
