/*
 * Lets the user rotate a map area by dragging near one of its corners. Each instance draws an
 * invisible L-shaped hit zone just outside a corner of the area rectangle and turns pointer drags
 * into rotation changes on the MapAreaSelect it adorns. When capture starts it records the vector
 * from the area's pixel centre to the pointer and the current rotation. Each move then sets the
 * rotation to that start value plus the signed angle swept since capture. Losing capture clears
 * the record, so a cancel has to arrive before capture is lost to restore the starting rotation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Shell;
using Microsoft.Win32.SafeHandles;

namespace Eltador.Gui.SiteModels
{
    public class MapAreaRotator : MapAreaAdorner
    {
        /// <summary>
        /// Vector from the area's pixel centre to the pointer at capture, and AreaRotation at that
        /// moment; default (zero vector, 0) outside a drag.
        /// </summary>
        private (Vector dragStart, Double rotationStart) _dragStart;

        static MapAreaRotator()
        {
            // Reuses MapAreaResizer's property through AddOwner, so both adorner kinds share one
            // property identifier and its default.
            HitZoneThicknessProperty = MapAreaResizer.HitZoneThicknessProperty.AddOwner(typeof(MapAreaRotator));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(MapAreaRotator), new FrameworkPropertyMetadata(typeof(MapAreaRotator)));

            Core.Gui.ClickTracking.ClickTracking.RegisterTerminalElementForClickTracking<MapAreaRotator>(PreviewMouseLeftButtonDownEvent);
            // Click tracking identifies a rotator by its grip direction name, such as "TopLeft".
            EventManager.RegisterClassHandler(typeof(MapAreaRotator), Core.Gui.ClickTracking.ClickTracking.GenerateIdEvent, (Core.Gui.ClickTracking.GenerateIdEventHandler) OnGenerateId);
        }

        public MapAreaRotator(MapAreaSelect adornedElement, ResizeGripDirection gripDirection) : base(adornedElement, gripDirection)
        {
        }

        public static readonly DependencyProperty HitZoneThicknessProperty;

        public Double HitZoneThickness
        {
            get { return (Double) GetValue(HitZoneThicknessProperty); }
            set { SetValue(HitZoneThicknessProperty, value); }
        }

        private Point? AreaPixelCenter
        {
            get
            {
                // The area rectangle's transform is the rotation about the area's screen centre,
                // so CenterX and CenterY give that centre; null when the area has no screen
                // rectangle. These coordinates match this adorner's own because the parent
                // arranges every adorner at its origin.
                var transform = (RotateTransform) AdornedElement.GetAreaScreenRectangle()?.Transform;
                return transform != null ? new Point(transform.CenterX, transform.CenterY) : (Point?) null;
            }
        }

        private static void OnGenerateId(Object sender, Core.Gui.ClickTracking.GenerateIdEventArgs e)
        {
            e.Id = ((MapAreaRotator) sender).Direction.ToString();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Only corner grips draw a hit zone; edge directions render nothing.
            switch (Direction)
            {
                case ResizeGripDirection.TopLeft:
                case ResizeGripDirection.TopRight:
                case ResizeGripDirection.BottomRight:
                case ResizeGripDirection.BottomLeft:
                    break;
                default:
                    return;
            }

            var rectangle = GetAreaLocalRectangle();
            if (rectangle == null) { return; }

            var rect = rectangle.Rect;
            var extent = new Vector(HitZoneThickness, HitZoneThickness);

            // The zone starts HitZoneThickness outside the corner on both axes: with thickness 10
            // and the rectangle at (100,100) this is (90,90).
            var topLeft = rect.TopLeft - extent;

            drawingContext.PushTransform(rectangle.Transform);
            // The clip reaches from that outer point to the rectangle's middle, so small areas cut
            // the arms short: a 10×10 rectangle with thickness 10 gives a 15×15 clip, trimming
            // each 20-long arm to 15.
            drawingContext.PushClip(new RectangleGeometry(new Rect(topLeft, extent + (Vector) rect.Size / 2d)));
            // Two overlapping strips are unioned into an L over the corner; a Transparent fill
            // keeps it invisible yet hit-testable, which a null brush would not be.
            drawingContext.DrawGeometry(Brushes.Transparent, null, new CombinedGeometry(
                                                                       new RectangleGeometry(new Rect(topLeft, new Size(HitZoneThickness * 2d, HitZoneThickness))),
                                                                       new RectangleGeometry(new Rect(topLeft, new Size(HitZoneThickness, HitZoneThickness * 2d)))));
            drawingContext.Pop();
            drawingContext.Pop();
        }

        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);

            // AreaPixelCenter must have a value when capture starts.
            _dragStart = (e.GetPosition(this) - AreaPixelCenter!.Value, AdornedElement.AreaRotation);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (IsMouseCaptured)
            {
                UpdateAreaRotation(e.GetPosition(this) - AreaPixelCenter!.Value);
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            _dragStart = default;
        }

        protected override void OnCancelDrag()
        {
            // The angle from the start vector to itself is 0, so this puts the rotation back to
            // its value at capture.
            UpdateAreaRotation(_dragStart.dragStart);
        }

        private void UpdateAreaRotation(Vector toMousePosition)
        {
            // AngleBetween returns signed degrees, e.g. 90 from (10,0) to (0,10). It is added to
            // the start rotation, not the current one, so successive moves don't accumulate.
            AdornedElement.AdjustAreaRotation(_dragStart.rotationStart, Vector.AngleBetween(_dragStart.dragStart, toMousePosition));
        }
    }
}
