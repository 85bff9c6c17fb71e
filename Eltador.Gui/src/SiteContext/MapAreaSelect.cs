/*
 * Draws and edits a rotatable rectangular area on a map, with its centre as a geographic point,
 * its size in metres and a rotation angle. Twelve adorner children supply the drag handles: edge
 * and corner resizers plus corner rotators. During a drag they call AdjustAreaScreenSize or
 * AdjustAreaRotation, which set current values. Bound sources are only written back when the
 * confirm routed event reaches OnConfirmMapTransform. Rendering converts metres to screen pixels
 * through MetresPerPixel and the map transform, shades everything outside the area, and labels two
 * edges with their lengths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.ExtensionMethods;
using Eltador.SiteContext;
using Eltador.SiteContext.Geocoding;
using Eltador.SiteContext.Maps;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using Eltador.Common.Gui;

namespace Eltador.Gui.SiteContext
{
    public class MapAreaSelect : MapElement
    {
        /// <summary>
        /// The three area properties use an Explicit update trigger, so two-way bindings do not
        /// push drag-time values to their source; only OnConfirmMapTransform commits them.
        /// </summary>
        public static readonly DependencyProperty AreaCentreProperty = DependencyProperty.Register(
            nameof(AreaCentre),
            typeof(GeocodingPoint),
            typeof(MapAreaSelect),
            new FrameworkPropertyMetadata(default(GeocodingPoint), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAreaChanged, null, false, System.Windows.Data.UpdateSourceTrigger.Explicit));

        public GeocodingPoint AreaCentre
        {
            get { return (GeocodingPoint) GetValue(AreaCentreProperty); }
            set { SetValue(AreaCentreProperty, value); }
        }

        public static readonly DependencyProperty AreaSizeProperty = DependencyProperty.Register(
            nameof(AreaSize),
            typeof(Size),
            typeof(MapAreaSelect),
            new FrameworkPropertyMetadata(new Size(1000.0, 1000.0), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAreaChanged, null, false, System.Windows.Data.UpdateSourceTrigger.Explicit));

        public Size AreaSize
        {
            get { return (Size) GetValue(AreaSizeProperty); }
            set { SetValue(AreaSizeProperty, value); }
        }

        public static readonly DependencyProperty AreaRotationProperty = DependencyProperty.Register(
            nameof(AreaRotation),
            typeof(double),
            typeof(MapAreaSelect),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAreaChanged, null, false, System.Windows.Data.UpdateSourceTrigger.Explicit));

        public double AreaRotation
        {
            get { return (double) GetValue(AreaRotationProperty); }
            set { SetValue(AreaRotationProperty, value); }
        }

        public static readonly DependencyProperty BackgroundProperty = Panel.BackgroundProperty.AddOwner(typeof(MapAreaSelect));

        public Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        /// <summary>
        /// Gap in pixels between an edge and its length label, applied along the edge's outward
        /// direction in OnRender.
        /// </summary>
        public static readonly DependencyProperty TextOffsetProperty = DependencyProperty.Register(
            nameof(TextOffset),
            typeof(double),
            typeof(MapAreaSelect),
            new FrameworkPropertyMetadata(8.0, FrameworkPropertyMetadataOptions.AffectsRender)
        );

        public double TextOffset
        {
            get => (double) GetValue(TextOffsetProperty);
            set => SetValue(TextOffsetProperty, value);
        }

        public static readonly DependencyProperty MinimumAreaSizeProperty = DependencyProperty.Register(
            nameof(MinimumAreaSize),
            typeof(double),
            typeof(MapAreaSelect),
            new PropertyMetadata(100.0,
                propertyChangedCallback: null,
                coerceValueCallback: CoerceMinimunAreaSize)
        );

        /// <summary>
        /// Keeps the minimum between 0 and the current maximum; with the default infinite maximum
        /// only negative values are changed, for example -5 becomes 0.
        /// </summary>
        private static object CoerceMinimunAreaSize(DependencyObject d, object baseValue) =>
            ((double) baseValue).Clamp(0, (double) d.GetValue(MaximumAreaSizeProperty));

        public double MinimumAreaSize
        {
            get => (double) GetValue(MinimumAreaSizeProperty);
            set => SetValue(MinimumAreaSizeProperty, value);
        }

        public static readonly DependencyProperty MaximumAreaSizeProperty = DependencyProperty.Register(
            nameof(MaximumAreaSize),
            typeof(double),
            typeof(MapAreaSelect),
            new PropertyMetadata(double.PositiveInfinity,
                propertyChangedCallback: null,
                coerceValueCallback: CoerceMaximumAreaSize)
        );

        /// <summary>
        /// Raises the maximum to at least the current minimum, so a maximum of 50 with a minimum of
        /// 100 is coerced to 100.
        /// </summary>
        private static object CoerceMaximumAreaSize(DependencyObject d, object baseValue) =>
            Math.Max((double) d.GetValue(MinimumAreaSizeProperty), (double) baseValue);

        public double MaximumAreaSize
        {
            get => (double) GetValue(MaximumAreaSizeProperty);
            set => SetValue(MaximumAreaSizeProperty, value);
        }

        /// <summary>
        /// Ground distance per screen pixel at the area centre's latitude and the current zoom;
        /// every metre-to-pixel conversion in this class goes through it.
        /// </summary>
        private double MetresPerPixel =>
            GeographicTileSpaceConverter.MetresPerPixel((double) AreaCentre.Latitude, ZoomLevel);

        /// <summary>
        /// Twelve adorners, which are also the only visual children, in this order: four edge
        /// resizers, four corner resizers, four corner rotators.
        /// </summary>
        private readonly MapAreaAdorner[] _mapAdorners;

        static MapAreaSelect()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MapAreaSelect), new FrameworkPropertyMetadata(typeof(MapAreaSelect)));
            // Lets any adorner inside this control end a drag by raising the confirm event, which
            // bubbles up to this class handler.
            EventManager.RegisterClassHandler(typeof(MapAreaSelect), MapElementAdorner.ConfirmMapTransformEvent, new RoutedEventHandler(OnConfirmMapTransform));
        }

        private static void OnConfirmMapTransform(object sender, RoutedEventArgs e)
        {
            MapAreaSelect mapAreaSelect = (MapAreaSelect) sender;

            // Properties with no binding return a null expression and are skipped.
            foreach (DependencyProperty property in new[] {AreaSizeProperty, AreaCentreProperty, AreaRotationProperty})
            {
                mapAreaSelect.GetBindingExpression(property)?.UpdateSource();
            }
        }

        public MapAreaSelect()
        {
            // Array order sets the visual child order, so the rotators, added last, render above
            // the corner resizers at the same corners.
            _mapAdorners = EdgeGrips.Concat(CornerGrips).Select(d => new MapAreaResizer(this, d)).Cast<MapAreaAdorner>().Concat(CornerGrips.Select(d => new MapAreaRotator(this, d))).ToArray();
            foreach (var adorner in _mapAdorners)
            {
                AddVisualChild(adorner);
            }
        }

        protected override int VisualChildrenCount => _mapAdorners.Length;

        protected override Visual GetVisualChild(int index) => _mapAdorners[index];

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (var adorner in _mapAdorners)
            {
                adorner.Measure(AreaSize);
            }
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Every adorner gets the full control rectangle, so adorners and this control share
            // one coordinate space.
            Rect rect = new Rect(finalSize);
            foreach (var adorner in _mapAdorners)
            {
                adorner.Arrange(rect);
            }
            return base.ArrangeOverride(finalSize);
        }

        public RectangleGeometry GetAreaScreenRectangle()
        {
            // Returns null when the map supplies no transform for the centre, and callers must
            // handle that.
            if (!TryGetRenderTransform(AreaCentre, out var mapTileTransform))
            {
                return null;
            }
            return GetAreaScreenRectangle(mapTileTransform);
        }

        private RectangleGeometry GetAreaScreenRectangle(Transform transform)
        {
            // Converts metres to pixels, for example 1000 x 500 m at 2 m/px gives 250 x 250...
            // more precisely 500 x 250 px.
            Vector areaScreenSize = (Vector)AreaSize * (1.0 / MetresPerPixel);
            // Offsetting by minus half the size before transforming centres the rectangle on the
            // transformed origin, which is the area centre on screen.
            Point origin = transform.Transform(-areaScreenSize / 2);

            Point rotationCentre = transform.Transform(default(Point));

            // The rotation is kept on the geometry's Transform, so Rect stays the unrotated,
            // axis-aligned rectangle that OnRender reads for label placement.
            RotateTransform rotation = new RotateTransform(AreaRotation, rotationCentre.X, rotationCentre.Y);

            return new RectangleGeometry(new Rect(origin, areaScreenSize))
            {
                Transform = rotation,
            };
        }

        private static readonly ResizeGripDirection[] EdgeGrips = {
            ResizeGripDirection.Top, ResizeGripDirection.Right, ResizeGripDirection.Bottom, ResizeGripDirection.Left,
        };
        private static readonly ResizeGripDirection[] CornerGrips = {
            ResizeGripDirection.TopLeft,
            ResizeGripDirection.TopRight,
            ResizeGripDirection.BottomRight,
            ResizeGripDirection.BottomLeft,
        };
        private static readonly IReadOnlyDictionary<ResizeGripDirection, Vector> EdgeVectors = new Dictionary<ResizeGripDirection, Vector>
        {
            [ResizeGripDirection.Top] = new Vector(0, +1),
            [ResizeGripDirection.Right] = new Vector(+1, 0),
            [ResizeGripDirection.Bottom] = new Vector(0, -1),
            [ResizeGripDirection.Left] = new Vector(-1, 0),
        };

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!TryGetRenderTransform(AreaCentre, out var mapTileTransform))
            {
                return;
            }

            RectangleGeometry area = GetAreaScreenRectangle(mapTileTransform);

            RectangleGeometry outer = new RectangleGeometry(
                new Rect(0, 0, RenderSize.Width, RenderSize.Height)
            );

            // Clipping to the control bounds minus the area paints Background only outside the
            // area, leaving the selection see-through.
            drawingContext.PushClip(new CombinedGeometry(GeometryCombineMode.Exclude, outer, area));
            drawingContext.DrawGeometry(Background, null, outer);
            drawingContext.Pop();

            RotateTransform edgeRotation = new RotateTransform(AreaRotation);
            // Scales the unit edge vectors to half the rectangle's pixel width and height, turning
            // them into offsets from the centre to each edge midpoint.
            ScaleTransform textPlacement = new ScaleTransform(area.Rect.Width / 2, area.Rect.Height / 2);

            // Rotates the four edge vectors, orders them by largest screen Y first, breaks ties by
            // most rightward, and keeps two. At rotation 0 this picks Top (0,+1) then Right (1,0)
            // over Left, so one label shows the width and one the height.
            foreach (var (resizeDirection, placementDirection) in EdgeVectors.Select(kvp => (kvp.Key, kvp.Value.Transform(edgeRotation))).OrderBy(a => a.Item2 * EdgeVectors[ResizeGripDirection.Bottom]).ThenByDescending(a => a.Item2 * EdgeVectors[ResizeGripDirection.Right]).Take(2))
            {
                double areaLength;
                switch (resizeDirection)
                {
                    case ResizeGripDirection.Top:
                    case ResizeGripDirection.Bottom:
                        areaLength = AreaSize.Width;
                        break;
                    case ResizeGripDirection.Left:
                    case ResizeGripDirection.Right:
                        areaLength = AreaSize.Height;
                        break;
                    default:
                        throw new NotSupportedException();
                }
                FormattedText formattedText = GetFormattedText($"{areaLength:N0} m");
                // Half the text extent, used to turn the label's centre point into the top-left
                // corner that DrawText expects.
                Vector textBaseOffset = new Vector(formattedText.Width, formattedText.Height) / 2;
                Vector edgeCentre = EdgeVectors[resizeDirection].Transform(textPlacement, edgeRotation, mapTileTransform);
                // Starts at the edge midpoint, adds a shift along the outward direction based on
                // the text's half extent, subtracts half the text size, and adds TextOffset pixels
                // outward, e.g. 8 px with the default.
                Vector textScreenOffset = edgeCentre + placementDirection.Scale(textBaseOffset) - textBaseOffset + placementDirection * TextOffset;
                drawingContext.DrawText(
                    formattedText,
                    (Point)textScreenOffset.Floor()
                );
            }
        }

        /// <summary>
        /// Rotation is set absolutely from the drag's base value, not accumulated, so repeated
        /// calls during one drag do not add up.
        /// </summary>
        public void AdjustAreaRotation(double baseRotation, double rotationDelta)
        {
            SetCurrentValue(AreaRotationProperty, baseRotation + rotationDelta);
        }

        /// <summary>
        /// baseCentre and baseSize are the values when the drag started, and pixelDelta is the
        /// total pointer movement since then. Returns false when clamping to the minimum or maximum
        /// size stopped the requested size.
        /// </summary>
        public bool AdjustAreaScreenSize(GeocodingPoint baseCentre, Size baseSize, Vector pixelDelta, ResizeGripDirection resizeDirection, MapAreaResizeBehavior behavior)
        {
            // A zero delta restores the starting centre and size exactly and reports no clamping.
            if (pixelDelta == default(Vector))
            {
                SetValue(AreaSizeProperty, baseSize);
                SetValue(AreaCentreProperty, baseCentre);
                return true;
            }

            // rotate the pixel delta to match map bounds
            pixelDelta = pixelDelta.Transform(new RotateTransform(-AreaRotation));
            // pixelDelta stays in pixels for moving the centre, while metresDelta drives the size
            // change.
            Vector metresDelta = pixelDelta * MetresPerPixel;

            Vector sizeOffset = default, centreOffset = default;

            // Each moved edge changes the size in metres, growing when dragged outward: upward for
            // Top, rightward for Right. It also adds the raw pixel movement to the centre offset.
            // Corner grips apply two edges.
            void Apply(ResizeGripDirection[] directions)
            {
                foreach (var corner in directions)
                {
                    switch (corner)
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
                            throw new ArgumentException($"{nameof(ResizeGripDirection)} {corner} cannot be applied to map area.");
                    }
                }
            }

            switch (resizeDirection)
            {
                case ResizeGripDirection.Top:
                    Apply(new[] { ResizeGripDirection.Top });
                    break;
                case ResizeGripDirection.Left:
                    Apply(new[] { ResizeGripDirection.Left });
                    break;
                case ResizeGripDirection.Bottom:
                    Apply(new[] { ResizeGripDirection.Bottom });
                    break;
                case ResizeGripDirection.Right:
                    Apply(new[] { ResizeGripDirection.Right });
                    break;
                case ResizeGripDirection.TopLeft:
                    Apply(new[] { ResizeGripDirection.Top, ResizeGripDirection.Left });
                    break;
                case ResizeGripDirection.TopRight:
                    Apply(new[] { ResizeGripDirection.Top, ResizeGripDirection.Right });
                    break;
                case ResizeGripDirection.BottomLeft:
                    Apply(new[] { ResizeGripDirection.Bottom, ResizeGripDirection.Left });
                    break;
                case ResizeGripDirection.BottomRight:
                    Apply(new[] { ResizeGripDirection.Bottom, ResizeGripDirection.Right });
                    break;
            }

            // Symmetric resizing moves the opposite edge too, so the size changes twice as much
            // and the centre stays at its starting point.
            if (behavior == MapAreaResizeBehavior.Symmetric)
            {
                sizeOffset *= 2;
                SetValue(AreaCentreProperty, baseCentre);
            }

            Vector unclampedAreaSize = (Vector)baseSize + sizeOffset;
            // Each dimension is clamped on its own to the minimum and maximum sizes.
            Size areaSize = new Size(unclampedAreaSize.X.Clamp(MinimumAreaSize, MaximumAreaSize), unclampedAreaSize.Y.Clamp(MinimumAreaSize, MaximumAreaSize));
            // Nonzero only on a clamped axis; it holds the part of the requested size change that
            // was not applied, in metres, with a sign opposite to the overshoot.
            Vector remaining = (Vector)areaSize - unclampedAreaSize;

            // When clamping leaves the size unchanged, nothing is written and only the clamp
            // status is returned.
            if (areaSize == AreaSize)
                return remaining == default(Vector);

            if (behavior == MapAreaResizeBehavior.Standard)
            {
                // Standard mode keeps the opposite edge fixed, so the centre must move only as far
                // as the edge actually moved.
                remaining /= MetresPerPixel;

                // move the preferred center in half
                centreOffset.X -= Math.Abs(remaining.X) * Math.Sign(centreOffset.X);
                centreOffset.Y -= Math.Abs(remaining.Y) * Math.Sign(centreOffset.Y);

                // Rotates the offset from the area's own axes back to screen axes.
                centreOffset = centreOffset.Transform(new RotateTransform(AreaRotation));

                // Half the edge movement, divided by 256, is added to the base centre's tile
                // location and clamped by MapNavigator. It is then converted back to longitude and
                // latitude, so in the example above the centre moves 25 px.
                var centreLongLat = GeographicTileSpaceConverter.GetLongLat(
                    MapNavigator.ClampMouseTilePoint(
                        GeographicTileSpaceConverter.GetTileLocation(
                            baseCentre,
                            ZoomLevel
                        ).ToPoint() + centreOffset / 2 / 256
                        ,
                        ZoomLevel
                    ).ToDvec2(),
                    ZoomLevel
                );

                SetCurrentValue(AreaCentreProperty, new GeocodingPoint(centreLongLat));
            }

            // SetCurrentValue changes the value while keeping any binding; the source is only
            // updated by the confirm event.
            SetCurrentValue(AreaSizeProperty, areaSize);

            return remaining == default(Vector);
        }

        private FormattedText GetFormattedText(string str)
        {
            Typeface typeFace = new Typeface(
                TextBlock.GetFontFamily(this),
                TextBlock.GetFontStyle(this),
                TextBlock.GetFontWeight(this),
                TextBlock.GetFontStretch(this)
            );

            // Font and colour come from the TextBlock attached properties inherited at this
            // element, and the culture comes from its Language, so labels follow the surrounding
            // text style.
            FormattedText formattedText = new FormattedText(
                str,
                Language.GetEquivalentCulture(),
                GetFlowDirection(this),
                typeFace,
                TextBlock.GetFontSize(this),
                TextBlock.GetForeground(this)
            );

            return formattedText;
        }

        /// <summary>
        /// The adorners depend on the area's geometry, so they are repainted whenever the centre,
        /// size or rotation changes.
        /// </summary>
        private static void OnAreaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapAreaSelect) d).InvalidateAdorners();
        }

        /// <summary>
        /// Map changes move the area on screen, so the adorners are repainted too.
        /// </summary>
        protected override void OnMapStatusChanged()
        {
            InvalidateAdorners();
        }

        private void InvalidateAdorners()
        {
            foreach (var adorner in _mapAdorners)
            {
                adorner.InvalidateVisual();
            }
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // make hit testing invisible to the mouse (we use the adorners for that)
            return null;
        }
    }
}
