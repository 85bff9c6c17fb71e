/*
 * Draws and drives the rotation handle for a MapCadModelOutline: a dashed line leaving the
 * outline's right edge and ending in a round handle that holds an icon, all turned with the model
 * about ModelCenter. Rendering and hit testing share one transform chain, built from the outline's
 * OutlinePixelBounds, ModelRotation and model-centre transform, so the handle is hit where it is
 * drawn. When the handle gets mouse capture, it stores the vector from the model centre to the
 * mouse and the rotation at that moment. Each move then sets ModelRotation to that angle plus the
 * angle swept since, and the custom cursor turns with it.
 */
using Eltador.Core.Gui;
using Eltador.Core.Gui.ClickTracking;
using Eltador.Gui.Api.Renderer;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Eltador.Gui.SiteContext
{
    public class MapCadModelRotator : MapElementAdorner
    {
        /// <summary>
        /// While this is null the handle is neither drawn nor hit.
        /// </summary>
        public static readonly DependencyProperty IconGeometryProperty =
            Icon.IconGeometryProperty.AddOwner(
                typeof(MapCadModelRotator),
                new FrameworkPropertyMetadata(default(Geometry), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Half of this size sets the handle's radius and is used to centre the icon.
        /// </summary>
        public static readonly DependencyProperty IconSizeProperty = Icon.IconSizeProperty.AddOwner(
            typeof(MapCadModelRotator),
            new FrameworkPropertyMetadata(new Size(24, 24), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Left plus Right adds to the horizontal radius and Top plus Bottom to the vertical one,
        /// and Left also pushes the handle outward.
        /// </summary>
        public static readonly DependencyProperty PaddingProperty = Border.PaddingProperty
                                                                           .AddOwner(typeof(MapCadModelRotator),
                                                                               new FrameworkPropertyMetadata(
                                                                                   default(Thickness),
                                                                                   FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Fills the icon and strokes the handle's circle.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty = TextBlock.ForegroundProperty
            .AddOwner(
                typeof(MapCadModelRotator),
                new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Fills the handle's circle behind the icon.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty = Panel.BackgroundProperty
            .AddOwner(
                typeof(MapCadModelRotator),
                new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Dash pattern of the connector line, 4 on and 4 off by default; the default is frozen so
        /// one instance can be shared as metadata.
        /// </summary>
        public static readonly DependencyProperty DashStyleProperty = DependencyProperty.Register(
            nameof(DashStyle),
            typeof(DashStyle),
            typeof(MapCadModelRotator),
            new FrameworkPropertyMetadata(
                new DashStyle(new double[] { 4, 4 }, 0).GetAsFrozen(),
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Length of the dashed line between the outline's right edge and the handle.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register(
            nameof(Offset),
            typeof(double),
            typeof(MapCadModelRotator),
            new FrameworkPropertyMetadata(28.0, FrameworkPropertyMetadataOptions.AffectsRender));

        (Vector mPos, double mAngle) _dragStart;

        /// <summary>
        /// The outline whose rotation this handle edits and whose transforms it reuses.
        /// </summary>
        public MapCadModelOutline AdornedElement { get; }
        public Geometry? IconGeometry
        {
            get => (Geometry?)GetValue(IconGeometryProperty);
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

        public Brush? Foreground
        {
            get => (Brush?)GetValue(ForegroundProperty);
            set => SetValue(ForegroundProperty, value);
        }

        public Brush? Background
        {
            get => (Brush?)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        public DashStyle DashStyle
        {
            get => (DashStyle)GetValue(DashStyleProperty);
            set => SetValue(DashStyleProperty, value);
        }

        public double Offset
        {
            get => (double)GetValue(OffsetProperty);
            set => SetValue(OffsetProperty, value);
        }

        public MapCadModelRotator(MapCadModelOutline adornedElement)
            : base(adornedElement) =>
            AdornedElement = adornedElement;

        static MapCadModelRotator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MapCadModelRotator),
                new FrameworkPropertyMetadata(typeof(MapCadModelRotator)));

            Eltador.Core.Gui.ClickTracking.ClickTracking.RegisterTerminalElementForClickTracking<MapCadModelRotator>(PreviewMouseLeftButtonDownEvent);
        }

        protected override DynamicCursor CreateCursor()
        {
            var drawingImage = new DrawingImage(CursorDrawing);
            var baseMatrix = new RotateTransform(0, drawingImage.Width / 2, drawingImage.Height / 2);
            // CursorDrawing comes from the base class. The clone keeps the same centre, the image
            // midpoint, and its Angle is bound one-way to ModelRotation, so the cursor image turns
            // with the model during a drag.
            var dynamicTransform = baseMatrix.Clone();

            BindingOperations.SetBinding(dynamicTransform, RotateTransform.AngleProperty,
                new Binding { Path = new(MapCadModelOutline.ModelRotationProperty), Source = AdornedElement });

            return new DynamicCursor
            {
                Content = new Image
                {
                    Source = drawingImage,
                    Width = drawingImage.Width,
                    Height = drawingImage.Height,
                    LayoutTransform = new TransformGroup
                    {
                        Children = new TransformCollection
                        {
                            baseMatrix,
                            dynamicTransform
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Moves from the outline's edge to the handle centre: the line length, the left padding
        /// and half the icon; with the defaults, 28 + 0 + 12 puts the centre 40 units out, and the
        /// 12-unit radius makes the circle begin where the line ends.
        /// </summary>
        System.Windows.Media.Transform IconTransform => new TranslateTransform(
            Offset + Padding.Left + (IconSize.Width / 2), 0);

        bool TryGetRightEdgeTransform(out System.Windows.Media.Transform? transform)
        {
            // Without an arranged MapNavigator owner the model has no position, and the handle
            // neither draws nor hits.
            if (!AdornedElement.TryGetModelCenterTransform(out var modelCenterTransform))
            {
                transform = null;
                return false;
            }

            // Children apply in order: shift to the unrotated bitmap's right edge, turn by
            // ModelRotation about the centre, then map to ModelCenter. This matches the outline's
            // OnRender chain, so the handle stays on the rotated edge; for a 200-wide bitmap the
            // edge is 100 units right of centre before rotation.
            transform = new TransformGroup
            {
                Children = new TransformCollection
                {
                    new TranslateTransform(AdornedElement.OutlinePixelBounds.Right, 0),
                    new RotateTransform(AdornedElement.ModelRotation),
                    modelCenterTransform!
                }
            };

            return true;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!TryGetRightEdgeTransform(out var transform) || IconGeometry is not { } icon)
                return;

            // Three transforms are pushed in turn: the right-edge chain, then IconTransform, then
            // the icon centring; the three Pops at the end undo them.
            drawingContext.PushTransform(transform!);

            // The connector runs along the local X axis for Offset units, so after rotation it
            // points straight out from the outline; its brush is fixed black.
            drawingContext.DrawLine(
                new Pen { Brush = Brushes.Black, DashStyle = DashStyle },
                new Point(),
                new Point(Offset, 0));

            drawingContext.PushTransform(IconTransform);

            drawingContext.DrawGeometry(
                Background,
                new Pen(Foreground, 1),
                BuildRotateHandleGeometry());

            // Shifting back by half the icon size centres the icon's geometry on the handle's
            // centre.
            drawingContext.PushTransform(
                new TranslateTransform(-IconSize.Width / 2, -IconSize.Height / 2));

            drawingContext.DrawGeometry(
                Foreground,
                null,
                icon);

            drawingContext.Pop();
            drawingContext.Pop();
            drawingContext.Pop();
        }

        protected override HitTestResult? HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (!TryGetRightEdgeTransform(out var transform) || IconGeometry is not { } icon)
                return null;

            var circleGeometry = BuildRotateHandleGeometry();

            // Applies IconTransform and then the right-edge chain, as OnRender does, so the hit
            // area is the drawn circle; the icon's own offset is left out because it does not move
            // the circle.
            circleGeometry.Transform = new TransformGroup
            {
                Children = new TransformCollection { IconTransform, transform! }
            };

            // Only points inside the filled circle hit, with a 0.01 absolute flattening tolerance;
            // the dashed line takes no hits.
            return circleGeometry.FillContains(hitTestParameters.HitPoint, 0.01, ToleranceType.Absolute)
                ? new PointHitTestResult(this, hitTestParameters.HitPoint)
                : null;
        }

        /// <summary>
        /// Ellipse centred at the origin of the IconTransform space; with zero padding and a 24 by
        /// 24 icon both radii are 12.
        /// </summary>
        EllipseGeometry BuildRotateHandleGeometry() => new(
            new Point(),
            Padding.Left + Padding.Right + (IconSize.Width / 2),
            Padding.Top + Padding.Bottom + (IconSize.Height / 2));

        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);

            // If the model cannot be placed, capture is dropped at once, so no drag starts.
            if (!AdornedElement.TryGetModelCenterTransform(out var transform))
            {
                this.ReleaseMouseCapture();
                return;
            }

            // Stores the vector from the model centre's position to the mouse, both in this
            // element's coordinates, together with the rotation at that moment; later angles are
            // measured against this pair.
            _dragStart = (e.GetPosition(this) - transform!.Transform(new()), AdornedElement.ModelRotation);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                AdornedElement.TryGetModelCenterTransform(out var transform);
                // Rotation follows the angle swept since capture rather than the absolute mouse
                // direction, so grabbing the handle does not make the model jump.
                UpdateModelRotation(e.GetPosition(this) - transform!.Transform(new Point()));
            }

            base.OnMouseMove(e);
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            // Once capture ends, the stored pair goes back to a zero vector and angle 0.
            _dragStart = default;
        }

        /// <summary>
        /// A zero vector makes Vector.AngleBetween return 0, so this restores the angle held in
        /// _dragStart, which is the rotation at capture while the drag's values are still stored.
        /// </summary>
        protected override void OnCancelDrag() => UpdateModelRotation(new());

        /// <summary>
        /// Vector.AngleBetween gives signed degrees from -180 to 180; a start vector (100, 0), a
        /// mouse vector (0, 100) and a starting rotation of 30 give 30 + 90 = 120. SetCurrentValue
        /// keeps any binding on ModelRotation, whose Explicit trigger holds the value back from the
        /// source until confirmation.
        /// </summary>
        void UpdateModelRotation(Vector toMousePosition) =>
            AdornedElement.SetCurrentValue(
                MapCadModelOutline.ModelRotationProperty,
                _dragStart.mAngle + Vector.AngleBetween(_dragStart.mPos, toMousePosition));
    }
}
