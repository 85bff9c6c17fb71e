/*
 * Draws a geographic rectangle over a map, given by a centre point, a size in metres and a
 * rotation in degrees. Everything outside the rectangle is shaded with Background, and the lengths
 * of two edges are written beside it. The control hosts twelve adorner children: resizers for the
 * four edges and the four corners, followed by rotators for the four corners. During drags these
 * adorners call AdjustAreaScreenSize and AdjustAreaRotation, and every change to the three area
 * properties invalidates the adorners so they follow the rectangle. The area properties bind
 * two-way with an explicit trigger, so drag results stay local until the ConfirmMapTransform
 * routed event pushes them to their sources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Eltador.SiteModels.Geocoding;
using Eltador.SiteModels.Maps;

namespace Eltador.Gui.SiteModels
{
    public class MapAreaSelect : MapElement
    {
        /// <summary>
        /// Indexes 0–7 are resizers (edges, then corners) and 8–11 are rotators; later children
        /// draw above earlier ones, so rotators sit over the corner resizers.
        /// </summary>
        private readonly MapAreaAdorner[] _mapAdorners;

        public MapAreaSelect()
        {
            _mapAdorners =
                EdgeGrips.Concat(CornerGrips).Select(d => new MapAreaResizer(this, d))
                    .Cast<MapAreaAdorner>()
                    .Concat(CornerGrips.Select(d => new MapAreaRotator(this, d)))
                    .ToArray();
            foreach (var element in _mapAdorners)
            {
                // Adding them as visual children lets them render and take hit tests;
                // GetVisualChild and VisualChildrenCount expose this same array.
                AddVisualChild(element);
            }
        }

        #region Constructors and member variables

        static MapAreaSelect()
        {
            // ReSharper disable RedundantArgumentDefaultValue
            AreaCentreProperty =
                DependencyProperty.Register(
                    nameof(AreaCentre), typeof(GeocodingPoint), typeof(MapAreaSelect),
                    new FrameworkPropertyMetadata(
                        default(GeocodingPoint), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAreaChanged,
                        null, false, UpdateSourceTrigger.Explicit));
            // The default area is 1000 by 1000 metres; rendering converts metres to pixels by
            // dividing by MetresPerPixel.
            AreaSizeProperty =
                DependencyProperty.Register(
                    nameof(AreaSize), typeof(Size), typeof(MapAreaSelect),
                    new FrameworkPropertyMetadata(
                        new Size(1000d, 1000d), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAreaChanged,
                        null, false, UpdateSourceTrigger.Explicit));
            // Rotation is in degrees, applied clockwise on screen by RotateTransform.
            AreaRotationProperty =
                DependencyProperty.Register(
                    nameof(AreaRotation), typeof(Double), typeof(MapAreaSelect),
                    new FrameworkPropertyMetadata(
                        0d, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAreaChanged,
                        null, false, UpdateSourceTrigger.Explicit));
            BackgroundProperty =
                Panel.BackgroundProperty.AddOwner(
                    typeof(MapAreaSelect));
            // Gap in pixels between an edge and its length label.
            TextOffsetProperty =
                DependencyProperty.Register(
                    nameof(TextOffset), typeof(Double), typeof(MapAreaSelect),
                    new FrameworkPropertyMetadata(
                        8d, FrameworkPropertyMetadataOptions.AffectsRender));
            // With the defaults of 100 and infinity, only a lower bound applies to each side.
            MinimumAreaSizeProperty =
                DependencyProperty.Register(
                    nameof(MinimumAreaSize), typeof(Double), typeof(MapAreaSelect), new PropertyMetadata(100d,null, CoerceMinimunAreaSize));
            MaximumAreaSizeProperty =
                DependencyProperty.Register(
                    nameof(MaximumAreaSize), typeof(Double), typeof(MapAreaSelect), new PropertyMetadata(Double.PositiveInfinity,null, CoerceMaximumAreaSize));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(MapAreaSelect), new FrameworkPropertyMetadata(typeof(MapAreaSelect)));

            // The routed event reaches this control through a class handler, so every instance
            // reacts without subscribing.
            EventManager.RegisterClassHandler(typeof(MapAreaSelect), MapElementAdorner.ConfirmMapTransformEvent, (RoutedEventHandler) OnConfirmMapTransform);

            // ReSharper restore RedundantArgumentDefaultValue
        }

        public static readonly DependencyProperty AreaCentreProperty;
        public static readonly DependencyProperty AreaSizeProperty;
        public static readonly DependencyProperty AreaRotationProperty;
        public static readonly DependencyProperty BackgroundProperty;
        public static readonly DependencyProperty TextOffsetProperty;
        public static readonly DependencyProperty MinimumAreaSizeProperty;
        public static readonly DependencyProperty MaximumAreaSizeProperty;

        /// <summary>
        /// The order of these arrays fixes the order of the adorner children.
        /// </summary>
        private static readonly ResizeGripDirection[] EdgeGrips = {
                                                                      ResizeGripDirection.Top,
                                                                      ResizeGripDirection.Right,
                                                                      ResizeGripDirection.Bottom,
                                                                      ResizeGripDirection.Left,
                                                                  };

        private static readonly ResizeGripDirection[] CornerGrips = {
                                                                        ResizeGripDirection.TopLeft,
                                                                        ResizeGripDirection.TopRight,
                                                                        ResizeGripDirection.BottomRight,
                                                                        ResizeGripDirection.BottomLeft,
                                                                    };

        /// <summary>
        /// Unit vectors along the area's unrotated axes, one per edge, used to place the size
        /// labels; Top carries +Y and Bottom −Y.
        /// </summary>
        private static readonly IReadOnlyDictionary<ResizeGripDirection, Vector> EdgeVectors = new Dictionary<ResizeGripDirection, Vector>
        {
            {ResizeGripDirection.Top, new Vector(0f, 1f)},
            {ResizeGripDirection.Right, new Vector(1f, 0f)},
            {ResizeGripDirection.Bottom, new Vector(0f, -1f)},
            {ResizeGripDirection.Left, new Vector(-1f, 0f)},
        };

        #endregion Constructors and member variables

        #region Overridden logic

        protected override int VisualChildrenCount => _mapAdorners.Length;

        #endregion Overridden logic

        #region Dependency properties

        public GeocodingPoint AreaCentre { get { return (GeocodingPoint) GetValue(AreaCentreProperty); } set { SetValue(AreaCentreProperty, value); } }

        public Size AreaSize { get { return (Size) GetValue(AreaSizeProperty); } set { SetValue(AreaSizeProperty, value); } }

        public Double AreaRotation { get { return (Double) GetValue(AreaRotationProperty); } set { SetValue(AreaRotationProperty, value); } }

        public Brush Background { get { return (Brush) GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }

        public Double TextOffset { get { return (Double) GetValue(TextOffsetProperty); } set { SetValue(TextOffsetProperty, value); } }

        public Double MinimumAreaSize { get { return (Double)GetValue(MinimumAreaSizeProperty); } set { SetValue(MinimumAreaSizeProperty, value); } }

        private static Object CoerceMinimunAreaSize(DependencyObject d, Object baseValue)
        {
            // The minimum is clamped between 0 and the current maximum.
            return ((Double) baseValue).Clamp(0d, (Double) d.GetValue(MaximumAreaSizeProperty));
        }

        public Double MaximumAreaSize { get { return (Double) GetValue(MaximumAreaSizeProperty); } set { SetValue(MaximumAreaSizeProperty, value); } }

        private static Object CoerceMaximumAreaSize(DependencyObject d, Object baseValue)
        {
            // The maximum is raised to the current minimum when it would fall below it.
            return Math.Max((Double) d.GetValue(MinimumAreaSizeProperty), ((Double) baseValue));
        }

        #endregion Dependency properties

        #region Non-trivial support properties

        /// <summary>
        /// Metres covered by one screen pixel at the current centre's latitude and zoom level.
        /// </summary>
        private Double MetresPerPixel => GeographicTileSpaceConverter.MetresPerPixel(AreaCentre.Latitude, ZoomLevel);

        #endregion Non-trivial support properties

        #region Event handlers

        private static void OnConfirmMapTransform(Object sender, RoutedEventArgs e)
        {
            var mapAreaSelect = (MapAreaSelect) sender;

            foreach (var dependencyProperty in new[] {AreaSizeProperty, AreaCentreProperty, AreaRotationProperty})
            {
                // Because the bindings use an explicit trigger, this is where drag results reach
                // the sources; properties without a binding return null and are skipped.
                mapAreaSelect.GetBindingExpression(dependencyProperty)?.UpdateSource();
            }
        }

        private static void OnAreaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapAreaSelect) d).InvalidateAdorners();
        }

        protected override void OnMapStatusChanged()
        {
            // The adorners take their geometry from the map transform and MetresPerPixel, so map
            // changes redraw them.
            InvalidateAdorners();
        }

        private void InvalidateAdorners()
        {
            foreach (var mapAdorner in _mapAdorners)
            {
                mapAdorner.InvalidateVisual();
            }
        }

        #endregion Event handlers

        #region Rendering logic

        protected override Visual GetVisualChild(Int32 index)
        {
            return _mapAdorners[index];
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (var mapAdorner in _mapAdorners)
            {
                // Adorners are measured against AreaSize, the area in metres, rather than the
                // available space.
                mapAdorner.Measure(AreaSize);
            }

            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Every adorner covers the whole control from its origin, so adorner coordinates equal
            // this control's; MapAreaRotator relies on this when it compares the pointer with the
            // area centre.
            var rect = new Rect(finalSize);

            foreach (var mapAdorner in _mapAdorners)
            {
                mapAdorner.Arrange(rect);
            }

            return base.ArrangeOverride(finalSize);
        }

        public RectangleGeometry GetAreaScreenRectangle()
        {
            // Null when no render transform exists for AreaCentre; callers such as the rotator
            // check for this.
            return !TryGetRenderTransform(AreaCentre, out var transform)
                       ? null
                       : GetAreaScreenRectangle(transform);
        }

        public void AdjustAreaRotation(Double baseRotation, Double rotationDelta)
        {
            // SetCurrentValue changes the value without replacing a binding; the sum is not
            // wrapped, so repeated turns can pass 360.
            SetCurrentValue(AreaRotationProperty, baseRotation + rotationDelta);
        }

        /// <summary>
        /// Sets size and centre from their values at drag start plus a screen pixel drag on one
        /// grip. Returns true when the requested size fit within the minimum and maximum, and false
        /// when either axis was clamped.
        /// </summary>
        public Boolean AdjustAreaScreenSize(GeocodingPoint baseCentre, Size baseSize, Vector pixelDelta, ResizeGripDirection resizeDirection, MapAreaResizeBehavior behavior)
        {
            // A zero drag restores the start state exactly, undoing earlier moves in the same
            // drag.
            if (pixelDelta == default)
            {
                SetValue(AreaSizeProperty, baseSize);
                SetValue(AreaCentreProperty, baseCentre);
                return true;
            }

            // Apply rotation compensation to pixel delta
            pixelDelta = pixelDelta.Transform(new RotateTransform(-AreaRotation));
            // The scale is taken at the current centre, not at baseCentre.
            var metresDelta = pixelDelta * MetresPerPixel;

            // Apply box behavior
            var sizeOffset = default(Vector);
            var centreOffset = default(Vector);
            // Corner grips combine their two edges; a direction that matches no case, such as
            // None, leaves both offsets zero, so the base size is reapplied after clamping.
            switch (resizeDirection)
            {
                case ResizeGripDirection.Top:
                    AdjustAreaSizeForEdges(new[] { ResizeGripDirection.Top }, ref metresDelta, ref pixelDelta, ref sizeOffset, ref centreOffset);
                    break;
                case ResizeGripDirection.Left:
                    AdjustAreaSizeForEdges(new[] { ResizeGripDirection.Left }, ref metresDelta, ref pixelDelta, ref sizeOffset, ref centreOffset);
                    break;
                case ResizeGripDirection.Bottom:
                    AdjustAreaSizeForEdges(new[] { ResizeGripDirection.Bottom }, ref metresDelta, ref pixelDelta, ref sizeOffset, ref centreOffset);
                    break;
                case ResizeGripDirection.Right:
                    AdjustAreaSizeForEdges(new[] { ResizeGripDirection.Right }, ref metresDelta, ref pixelDelta, ref sizeOffset, ref centreOffset);
                    break;
                case ResizeGripDirection.TopLeft:
                    AdjustAreaSizeForEdges(new[] { ResizeGripDirection.Top, ResizeGripDirection.Left }, ref metresDelta, ref pixelDelta, ref sizeOffset, ref centreOffset);
                    break;
                case ResizeGripDirection.TopRight:
                    AdjustAreaSizeForEdges(new[] { ResizeGripDirection.Top, ResizeGripDirection.Right }, ref metresDelta, ref pixelDelta, ref sizeOffset, ref centreOffset);
                    break;
                case ResizeGripDirection.BottomLeft:
                    AdjustAreaSizeForEdges(new[] { ResizeGripDirection.Bottom, ResizeGripDirection.Left }, ref metresDelta, ref pixelDelta, ref sizeOffset, ref centreOffset);
                    break;
                case ResizeGripDirection.BottomRight:
                    AdjustAreaSizeForEdges(new[] { ResizeGripDirection.Bottom, ResizeGripDirection.Right }, ref metresDelta, ref pixelDelta, ref sizeOffset, ref centreOffset);
                    break;
            }
            
            // Symmetric mode moves both opposite edges, so the size changes twice as much and the
            // centre returns to its start; the Box centre shift below is skipped.
            if (behavior == MapAreaResizeBehavior.Symmetric)
            {
                sizeOffset *= 2d;
                SetValue(AreaCentreProperty, baseCentre);
            }

            // Clamp size
            var intendedSize = (Vector) baseSize + sizeOffset;
            // Each axis is clamped separately to the minimum and maximum.
            var clampedSize = new Size(intendedSize.X.Clamp(MinimumAreaSize, MaximumAreaSize), intendedSize.Y.Clamp(MinimumAreaSize, MaximumAreaSize));
            // Non-zero only on a clamped axis: an intended 80 with minimum 100 gives +20.
            var sizeDelta = (Vector)clampedSize - intendedSize;

            // Apply centre shift to the centre
            if (clampedSize == AreaSize)
            {
                // Nothing is written when the size already matches, and in Box mode the centre is
                // left as well; the result still reports whether clamping occurred.
                return sizeDelta == default;
            }

            // Box mode keeps the opposite edge fixed, so the centre moves by half the drag.
            if (behavior == MapAreaResizeBehavior.Box)
            {
                // If the size delta is an unnecessary offset that we didn't notice earlier, compensate to be seamless before calculating new centre
                sizeDelta /= MetresPerPixel;
                // The clamped amount, now in pixels, is taken off the centre offset toward zero so
                // the fixed edge stays put. At 1 m/px, dragging the right grip −40 px from width
                // 120 with minimum 100 gives sizeDelta +20 and offset −40 + 20 = −20, a 10 px
                // shift for a 20 m shrink.
                centreOffset.X -= Math.Abs(sizeDelta.X) * Math.Sign(centreOffset.X);
                centreOffset.Y -= Math.Abs(sizeDelta.Y) * Math.Sign(centreOffset.Y);

                // Back from the area's axes to screen axes.
                centreOffset = centreOffset.Transform(new RotateTransform(AreaRotation));

                // The offset is halved because only one edge moves, and divided by 256 into the
                // units of GetTileLocation. It then passes through ClampMouseTilePoint before
                // conversion back to longitude and latitude.
                var centre = GeographicTileSpaceConverter.GetLongLat(
                    MapNavigator.ClampMouseTilePoint(GeographicTileSpaceConverter.GetTileLocation(baseCentre, ZoomLevel) + centreOffset / 2d / 256d, ZoomLevel), ZoomLevel);

                SetCurrentValue(AreaCentreProperty, new GeocodingPoint(centre));
            }

            SetCurrentValue(AreaSizeProperty, clampedSize);

            return sizeDelta == default;
        }

        /// <summary>
        /// Adds each listed edge's share of the drag. The size offset, in metres, grows when the
        /// edge moves outward: Right and Bottom with a positive delta, Top and Left with a negative
        /// one. The centre offset, in pixels, equals the drag on that axis. Example: bottom-right
        /// dragged (10,20) px at 2 m/px gives size offset (20,40) and centre offset (10,20).
        /// </summary>
        private static void AdjustAreaSizeForEdges(ResizeGripDirection[] directions, ref Vector metresDelta, ref Vector pixelDelta, ref Vector sizeOffset, ref Vector centreOffset)
        {
            foreach (var direction in directions)
            {
                switch (direction)
                {
                    case ResizeGripDirection.Top:
                        sizeOffset.Y -= metresDelta.Y;
                        centreOffset.Y += pixelDelta.Y;
                        break;
                    case ResizeGripDirection.Right:
                        sizeOffset.X += metresDelta.X;
                        centreOffset.X += pixelDelta.X;
                        break;
                    case ResizeGripDirection.Bottom:
                        sizeOffset.Y += metresDelta.Y;
                        centreOffset.Y += pixelDelta.Y;
                        break;
                    case ResizeGripDirection.Left:
                        sizeOffset.X -= metresDelta.X;
                        centreOffset.X += pixelDelta.X;
                        break;
                    default:
                        // Only the four edge directions are accepted; corners must be split into
                        // edges by the caller.
                        throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// Size in pixels is AreaSize divided by MetresPerPixel, placed so the transformed origin
        /// is its centre and rotated about that point. Example: 1000×500 m at 2 m/px is 500×250 px;
        /// if the transform translates the origin to (400,300), the unrotated rectangle starts at
        /// (150,175).
        /// </summary>
        private RectangleGeometry GetAreaScreenRectangle(System.Windows.Media.Transform transform)
        {
            var scaledAreaSize = (Vector) AreaSize * (1d/MetresPerPixel);
            var topLeftCorner = (Point) ((GeneralTransform) transform).Transform(-scaledAreaSize/2d);
            // The pivot is the screen position of the area centre, which MapAreaRotator reads back
            // from this transform.
            var rotateTransform = new RotateTransform(AreaRotation, (Double) (transform.Transform(default(Point))).X, (Double) (transform.Transform(default(Point))).Y);
            var rectangle = new RectangleGeometry(new Rect(topLeftCorner, scaledAreaSize)){Transform = rotateTransform};
            return rectangle;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!TryGetRenderTransform(AreaCentre, out var transform))
            {
                return;
            }

            var areaScreenRectangle = GetAreaScreenRectangle(transform);
            var renderRectangle = new RectangleGeometry(new Rect(0, 0, RenderSize.Width, RenderSize.Height));

            // The area is cut out of the full render rectangle, so Background shades only outside
            // it.
            drawingContext.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude, renderRectangle, areaScreenRectangle));
            drawingContext.DrawGeometry(Background, null, renderRectangle);
            drawingContext.Pop();

            var edgeRotation = new RotateTransform(AreaRotation);

            // Scales unit edge vectors to half the rectangle's pixel width and height, turning
            // them into offsets from the centre to each edge midpoint.
            var centreTransform = new ScaleTransform(areaScreenRectangle.Rect.Width/2d, areaScreenRectangle.Rect.Height/2d);

            // Rotates each edge vector and keeps the two pointing most toward +Y (down on screen),
            // with ties broken toward +X. At rotation 0 these are Top, then Right, whose labels
            // land below and to the right of the area.
            foreach (var (direction, unitVector) in EdgeVectors.Select(kvp => (kvp.Key, kvp.Value.Transform(edgeRotation))).OrderBy(a => a.Item2 * EdgeVectors[ResizeGripDirection.Bottom]).ThenByDescending(a => a.Item2 * EdgeVectors[ResizeGripDirection.Right]).Take(2))
            {
                var centredUnitVector = EdgeVectors[direction].Transform(centreTransform, edgeRotation, transform);

                // Horizontal edges show the width and vertical edges the height, in metres.
                var size = direction switch
                {
                    ResizeGripDirection.Top => AreaSize.Width,
                    ResizeGripDirection.Bottom => AreaSize.Width,
                    ResizeGripDirection.Right => AreaSize.Height,
                    ResizeGripDirection.Left => AreaSize.Height,

                    _ => throw new NotSupportedException()
                };

                // Interpolation formats with the thread's current culture, while the layout uses
                // the element's Language culture.
                var formattedText = GetFormattedText($"{size:N0} m");
                var textSize = new Vector(formattedText.Width, formattedText.Height) / 2d;

                // DrawText takes a top-left corner. Subtracting half the text size centres the box
                // on the edge midpoint, adding the unit vector times half the size pushes it fully
                // outside, and TextOffset adds a gap. Right edge at rotation 0 with 60×20 text:
                // (30,0) − (30,10) + (8,0) = (8,−10).
                var textCentre = centredUnitVector + unitVector.MultiplyComponents(textSize) - textSize + unitVector * TextOffset;
                drawingContext.DrawText(formattedText, (Point) textCentre.RoundScreenPoint());
            }
        }

        private FormattedText GetFormattedText(String str)
        {
            // Font values come from the inherited TextBlock attached properties, so an ancestor or
            // style can set them.
            var typeFace = new Typeface(TextBlock.GetFontFamily(this), TextBlock.GetFontStyle(this), TextBlock.GetFontWeight(this), TextBlock.GetFontStretch(this));
            var equivalentCulture = Language.GetEquivalentCulture();
            return new FormattedText(str, equivalentCulture, FlowDirection, typeFace, TextBlock.GetFontSize(this), TextBlock.GetForeground(this));
        }

        #endregion Rendering logic

        #region Hit testing and visibility

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // The control reports no hit on its own content, so the shading never takes pointer
            // input; the adorner children are hit-tested separately and still catch drags.
            return null;
        }

        #endregion Hit testing and visibility
    }
}
