/*
 * Draws a rotate handle for a CAD model outline and turns drag gestures on it into changes of that
 * outline's ModelRotation. The dashed leader line, the round handle and its icon are all placed
 * through the outline's centre transform, its pixel bounds and its rotation, so the handle stays
 * on the image's right edge as the model turns. Hit testing uses the same ellipse under the same
 * transforms. A drag records the cursor vector from the model centre and the starting angle when
 * capture is gained, then each captured move sets the rotation to the start angle plus the signed
 * angle swept since. Cancelling passes a zero vector, for which Vector.AngleBetween yields 0, so
 * the start angle is restored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Eltador.Core.Gui;
using Eltador.Core.Gui.ClickTracking;

namespace Eltador.Gui.SiteModels
{
    /// <summary>
    /// Represents a rotator for a map CAD model outline.
    /// </summary>
    public class MapCadModelRotator : MapElementAdorner
    {
        /// <summary>
        /// Stores the starting position and angle of the drag operation.
        /// </summary>
        private (Vector Position, double Angle) _dragStart;

        /// <summary>
        /// Gets the adorned map CAD model outline.
        /// </summary>
        public MapCadModelOutline AdornedElement { get; }

        public Geometry IconGeometry
        {
            get => (Geometry)GetValue(IconGeometryProperty);
            set => SetValue(IconGeometryProperty, value);
        }

        public Size IconSize
        {
            get => (Size)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public Brush Foreground
        {
            get => (Brush)GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }

        public DashStyle DashStyle
        {
            get => (DashStyle)GetValue(DashStyleProperty);
            set => SetValue(DashStyleProperty, value);
        }

        /// <summary>
        /// Length in pixels of the dashed leader line from the outline's right edge. The handle
        /// ellipse begins where the line ends: with the defaults of 28, zero padding and a 24 by 24
        /// icon, the centre sits at 28 + 0 + 12 = 40 and the radius is 12, so the left edge is at
        /// 28.
        /// </summary>
        public double Offset
        {
            get => (double)GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }

        public static readonly DependencyProperty IconGeometryProperty = Icon.IconGeometryProperty.AddOwner(
            typeof(MapCadModelRotator),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IconSizeProperty = Icon.IconSizeProperty.AddOwner(
            typeof(MapCadModelRotator),
            new FrameworkPropertyMetadata(new Size(24, 24), FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty PaddingProperty = Border.PaddingProperty.AddOwner(
            typeof(MapCadModelRotator),
            new FrameworkPropertyMetadata(default(Thickness), FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ForegroundProperty = TextBlock.ForegroundProperty.AddOwner(
            typeof(MapCadModelRotator),
            new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the background brush used to render the background of the CAD model rotator.
        /// </summary>
        public Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        public static readonly DependencyProperty BackgroundProperty = Panel.BackgroundProperty.AddOwner(
            typeof(MapCadModelRotator),
            new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty DashStyleProperty = DependencyProperty.Register(
            nameof(DashStyle),
            typeof(DashStyle),
            typeof(MapCadModelRotator),
            new FrameworkPropertyMetadata(
                new DashStyle(new[] { 4.0, 4.0 }, 0.0).GetAsFrozen(),
                FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register(
            nameof(Offset),
            typeof(double),
            typeof(MapCadModelRotator),
            new FrameworkPropertyMetadata(28.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Initializes a new instance of the <see cref="MapCadModelRotator"/> class.
        /// </summary>
        /// <param name="adornedElement">The CAD model element to adorn.</param>
        public MapCadModelRotator(MapCadModelOutline adornedElement)
            : base(adornedElement)
        {
            // The base adorner receives the outline too. This typed copy gives access to
            // ModelRotation, OutlinePixelBounds and the centre transform.
            AdornedElement = adornedElement;
        }

        /// <summary>
        /// Initializes the <see cref="MapCadModelRotator"/> class.
        /// </summary>
        static MapCadModelRotator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MapCadModelRotator),
                new FrameworkPropertyMetadata(typeof(MapCadModelRotator)));
            ClickTracking.RegisterTerminalElementForClickTracking<MapCadModelRotator>(PreviewMouseLeftButtonDownEvent, null);
        }

        /// <inheritdoc />
        protected override DynamicCursor CreateCursor()
        {
            DrawingImage image = new DrawingImage(CursorDrawing);
            // Both rotations pivot on the image centre. Only the clone is bound to the outline's
            // ModelRotation, so the cursor picture turns live with the model while the first
            // rotation stays at angle 0.
            RotateTransform rotation = new RotateTransform(0, image.Width / 2, image.Height / 2);
            RotateTransform secondRotation = rotation.Clone();
            BindingOperations.SetBinding(
                secondRotation,
                RotateTransform.AngleProperty,
                new Binding()
                {
                    Path = new PropertyPath(MapCadModelOutline.ModelRotationProperty),
                    Source = AdornedElement,
                });

            return new DynamicCursor
            {
                Content = new Image
                {
                    Source = image,
                    Width = image.Width,
                    Height = image.Height,
                    LayoutTransform = new TransformGroup
                    {
                        Children = new TransformCollection { rotation, secondRotation },
                    },
                },
            };
        }

        private Transform IconTransform => new TranslateTransform(Offset + Padding.Left + IconSize.Width / 2, 0);

        /// <summary>
        /// Maps the handle's local origin to the right edge of the rotated outline image.
        /// OutlinePixelBounds is centred on (0, 0), so a 200 pixel wide image gives Right = 100.
        /// That point is then rotated by ModelRotation about the model centre and carried into this
        /// element's space by the centre transform. The order matches the outline's own render
        /// chain. It fails whenever the outline cannot produce a centre transform.
        /// </summary>
        private bool TryGetRightEdgeTransform(out Transform transform)
        {
            if (!AdornedElement.TryGetModelCenterTransform(out Transform centerTransform))
            {
                transform = null;
                return false;
            }

            transform = new TransformGroup
            {
                Children = new TransformCollection
                {
                    new TranslateTransform(AdornedElement.OutlinePixelBounds.Right, 0),
                    new RotateTransform(AdornedElement.ModelRotation),
                    centerTransform,
                },
            };

            return true;
        }

        /// <summary>
        /// Renders the UI.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Do not render if we don't have the geometry.
            if (!TryGetRightEdgeTransform(out Transform transform) || IconGeometry is null)
            {
                return;
            }

            // Three nested transforms follow. The first places the line and the handle at the
            // edge, the second moves to the handle centre, and the third shifts by half the icon
            // size so the icon box is centred there. The three pops at the end undo them in
            // reverse order.
            drawingContext.PushTransform(transform);
            drawingContext.DrawLine(
                new Pen
                {
                    Brush = Brushes.Black,
                    DashStyle = DashStyle,
                },
                new Point(),
                new Point(Offset, 0));
            drawingContext.PushTransform(IconTransform);
            // The ellipse is drawn before the icon so the icon paints on top of it.
            drawingContext.DrawGeometry(Background, new Pen(Foreground, 1), BuildRotateHandleGeometry());
            drawingContext.PushTransform(
                new TranslateTransform(-IconSize.Width / 2, -IconSize.Height / 2));
            drawingContext.DrawGeometry(Foreground, null, IconGeometry);
            drawingContext.Pop();
            drawingContext.Pop();
            drawingContext.Pop();
        }

        /// <summary>
        /// Only the filled handle ellipse is hit-testable; the dashed line and the rest of the
        /// element return null. The transforms are composed as IconTransform then the right-edge
        /// transform, which mirrors the render pushes. Because the element returns null when it
        /// cannot draw, it is only clickable when it is actually drawn.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (!TryGetRightEdgeTransform(out Transform transform) || IconGeometry is null)
            {
                return null;
            }

            EllipseGeometry geometry = BuildRotateHandleGeometry();
            geometry.Transform = new TransformGroup { Children = new TransformCollection { IconTransform, transform } };
            return geometry.FillContains(hitTestParameters.HitPoint, 0.01, ToleranceType.Absolute) ?
                new PointHitTestResult(this, hitTestParameters.HitPoint) :
                null;
        }

        /// <summary>
        /// Each radius adds both paddings of its axis to half the icon size. For example,
        /// Padding.Left 2, Padding.Right 2 and a 24 pixel wide icon give a horizontal radius of 2 +
        /// 2 + 12 = 16.
        /// </summary>
        private EllipseGeometry BuildRotateHandleGeometry() => new EllipseGeometry(
            default,
            Padding.Left + Padding.Right + IconSize.Width / 2,
            Padding.Top + Padding.Bottom + IconSize.Height / 2);

        /// <summary>
        /// Handles the mouse capture event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);

            // Promptly release capture if transform is invalid.
            if (!AdornedElement.TryGetModelCenterTransform(out Transform transform))
            {
                // Without a centre there is no reference vector, so capture is dropped at once
                // rather than starting a drag with a stale start point.
                ReleaseMouseCapture();
                return;
            }

            // Transforming the origin yields the model centre in this element's coordinates.
            // Subtracting it gives the cursor's vector from the centre, stored with the rotation
            // at drag start.
            _dragStart = (e.GetPosition(this) - transform.Transform(new Point()), AdornedElement.ModelRotation);
        }

        /// <summary>
        /// Handles the mouse move event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Moves without capture only pass through to the base handler.
            if (IsMouseCaptured)
            {
                // Do not update position if transform is invalid.
                if (AdornedElement.TryGetModelCenterTransform(out Transform transform))
                {
                    // The rotation becomes start angle plus the signed angle from the start vector
                    // to this one. Example: a start vector of (100, 0), a current vector of (0,
                    // 100) and a start rotation of 10 set 10 + 90 = 100. SetCurrentValue is used,
                    // so the explicit-trigger binding source is not written here.
                    UpdateModelRotation(e.GetPosition(this) - transform.Transform(new Point()));
                }
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Handles the lost mouse capture event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            // Resets the start point and angle to zero so no state survives between drags.
            _dragStart = default;
        }

        /// <summary>
        /// Handles the cancellation of drag operation.
        /// </summary>
        protected override void OnCancelDrag() => UpdateModelRotation(default);

        /// <summary>
        /// Updates the CAD model rotation based on the mouse movement.
        /// </summary>
        /// <param name="toMousePosition">The current position of the mouse relative to the starting position.</param>
        private void UpdateModelRotation(Vector toMousePosition)
            => AdornedElement.SetCurrentValue(
                MapCadModelOutline.ModelRotationProperty,
                _dragStart.Angle + Vector.AngleBetween(_dragStart.Position, toMousePosition));
    }
}
