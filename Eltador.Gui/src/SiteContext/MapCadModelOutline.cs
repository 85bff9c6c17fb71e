/*
 * Draws CAD model outlines, given in metres, as one cached bitmap placed on a MapNavigator map at
 * ModelCenter and turned by ModelRotation. It hosts a MapCadModelRotator as its only visual child
 * so the user can drag that rotation. A change to ModelCenter or ModelOutlines, or each new zoom
 * level from 15 up, rebuilds the bitmap: every outline is scaled by the map's pixels per metre,
 * drawn as a filled and stroked polygon, and rasterised at 96 DPI. OnRender then only centres,
 * rotates and places that bitmap. Dragging changes ModelRotation through SetCurrentValue, and a
 * bound source receives the angle only when a ConfirmMapTransformEvent reaches the element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Eltador.Common.Gui;
using Eltador.SiteContext;
using Eltador.SiteContext.Geocoding;
using Eltador.SiteContext.Maps;

namespace Eltador.Gui.SiteContext
{
    public class MapCadModelOutline : MapElement
    {
        /// <summary>
        /// The centre's latitude sets metres per pixel, so a change here rebuilds the bitmap
        /// through OnOutlinesChanged rather than only redrawing it.
        /// </summary>
        public static readonly DependencyProperty ModelCenterProperty = DependencyProperty.Register(
            nameof(ModelCenter),
            typeof(GeocodingPoint),
            typeof(MapCadModelOutline),
            new FrameworkPropertyMetadata(default(GeocodingPoint), FrameworkPropertyMetadataOptions.AffectsRender, OnOutlinesChanged));

        /// <summary>
        /// Point sequences in metres, one per outline; null or an empty collection leaves no
        /// bitmap, so nothing is drawn.
        /// </summary>
        public static readonly DependencyProperty ModelOutlinesProperty = DependencyProperty.Register(
            nameof(ModelOutlines),
            typeof(ICadModelOutlines),
            typeof(MapCadModelOutline),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnOutlinesChanged));

        /// <summary>
        /// Fill and Stroke are baked into the bitmap, so a change to either only shows after the
        /// next rebuild from new outlines, a new centre or a new zoom level; AffectsRender alone
        /// redraws the old bitmap.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            nameof(Fill),
            typeof(Brush),
            typeof(MapCadModelOutline),
            new FrameworkPropertyMetadata(Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Its Thickness also sets the transparent margin and the shift applied in
        /// CreateModelOutlineDrawing.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke),
            typeof(Pen),
            typeof(MapCadModelOutline),
            new FrameworkPropertyMetadata(
                new Pen(Brushes.Black, 1),
                FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Painted under the bitmap across its whole rectangle, so it shows through the transparent
        /// areas and turns with the model.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            Panel
                .BackgroundProperty
                .AddOwner(
                    typeof(MapCadModelOutline),
                    new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Angle in degrees about the bitmap's centre. It binds two-way with an Explicit trigger:
        /// the rotator sets it with SetCurrentValue, which keeps the binding, and the source only
        /// gets the angle when OnConfirmMapTransform calls UpdateSource.
        /// </summary>
        public static readonly DependencyProperty ModelRotationProperty = DependencyProperty.Register(
            nameof(ModelRotation),
            typeof(double),
            typeof(MapCadModelOutline),
            new FrameworkPropertyMetadata(
                0d,
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions
                    .BindsTwoWayByDefault,
                default,
                default,
                false,
                UpdateSourceTrigger.Explicit));

        /// <summary>
        /// Below this level nothing is drawn; the rotation handle needs one level more.
        /// </summary>
        const int MinimumZoomLevel = 15;
        /// <summary>
        /// Rasterised outlines for the current zoom; null when there are no outlines or before the
        /// first build.
        /// </summary>
        BitmapSource? _modelOutlineImage;
        /// <summary>
        /// Zoom level seen by the last OnMapStatusChanged, so panning without a zoom change does
        /// not rebuild the bitmap.
        /// </summary>
        int? _lastZoomLevel;
        readonly MapCadModelRotator _rotationAdorner;

        protected override int VisualChildrenCount => 1;

        public GeocodingPoint ModelCenter
        {
            get => (GeocodingPoint)GetValue(ModelCenterProperty);
            set => SetValue(ModelCenterProperty, value);
        }

        public ICadModelOutlines? ModelOutlines
        {
            get => (ICadModelOutlines?)GetValue(ModelOutlinesProperty);
            set => SetValue(ModelOutlinesProperty, value);
        }

        /// <summary>
        /// Bitmap rectangle centred on the origin, matching the centring translate in OnRender; for
        /// a 200 by 100 bitmap it is (-100, -50, 200, 100), so Right is the distance from
        /// ModelCenter to the unrotated right edge that the rotator uses.
        /// </summary>
        public Rect OutlinePixelBounds
        {
            get
            {
                if (_modelOutlineImage == null) return Rect.Empty;

                var outlinesBounds =
                    new Rect(new Size(_modelOutlineImage.PixelWidth, _modelOutlineImage.PixelHeight));

                return Rect.Offset(outlinesBounds, -(Vector)outlinesBounds.Size / 2);
            }
        }

        public Brush? Fill
        {
            get => (Brush?)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        public Pen? Stroke
        {
            get => (Pen?)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        public Brush? Background
        {
            get => (Brush?)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        public double ModelRotation
        {
            get => (double)GetValue(ModelRotationProperty);
            set => SetValue(ModelRotationProperty, value);
        }

        /// <summary>
        /// The rotator is created once and added as a visual child, so it lives in this element's
        /// visual tree.
        /// </summary>
        public MapCadModelOutline()
        {
            _rotationAdorner = new MapCadModelRotator(this);

            AddVisualChild(_rotationAdorner);
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException(nameof(index));

            return _rotationAdorner;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _rotationAdorner.Measure(availableSize);

            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Arranging the rotator over the whole element at the origin gives it the same
            // coordinate space, so transforms from TryGetModelCenterTransform hold inside the
            // rotator as well.
            _rotationAdorner.Arrange(new Rect(finalSize));

            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// The outline itself never reports a hit; the rotator child does its own hit testing.
        /// </summary>
        protected override HitTestResult? HitTestCore(PointHitTestParameters hitTestParameters) => null;

        static MapCadModelOutline()
        {
            // Lets a theme style keyed by this type apply.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MapCadModelOutline),
                new FrameworkPropertyMetadata(typeof(MapCadModelOutline)));
            
            // One class handler serves every instance, so no per-instance subscription is needed.
            EventManager.RegisterClassHandler(
                typeof(MapCadModelOutline), 
                MapElementAdorner.ConfirmMapTransformEvent,
                new RoutedEventHandler(OnConfirmMapTransform));
        }

        static void OnConfirmMapTransform(object sender, RoutedEventArgs e)
        {
            var outline = (MapCadModelOutline)sender;

            // Without a binding on ModelRotation the expression is null and confirming does
            // nothing; with one, UpdateSource pushes the dragged angle that the Explicit trigger
            // had held back.
            var rotationBindingExpression = outline.GetBindingExpression(ModelRotationProperty);
            
            rotationBindingExpression?.UpdateSource();
        }

        /// <summary>
        /// Gives the rotator the protected TryGetRenderTransform for the model centre; it fails
        /// while there is no arranged MapNavigator owner.
        /// </summary>
        public bool TryGetModelCenterTransform(out System.Windows.Media.Transform? transform) =>
            TryGetRenderTransform(ModelCenter, out transform);

        static void OnOutlinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var outline = (MapCadModelOutline)d;

            // The AffectsRender flag schedules OnRender for later, so the render after this change
            // already sees the rebuilt bitmap.
            outline.UpdateOutlineGeometries();
        }

        protected override void OnMapStatusChanged()
        {
            // The bitmap is rebuilt only at zoom 15 and above, and once per new zoom level, not
            // when only the centre or bounds move. The handle shows from zoom 16; levels of 14 and
            // below collapse it and keep the bitmap of the last level above 14.
            if (ZoomLevel <= 14)
            {
                // Recording the low level makes any later return to 15 or above count as a change,
                // so 16, then 14, then 16 rebuilds again at 16.
                _lastZoomLevel = ZoomLevel;
                _rotationAdorner.Visibility = Visibility.Collapsed;
            }
            else if (_lastZoomLevel != ZoomLevel)
            {
                _lastZoomLevel = ZoomLevel;
                // Zoom 15 rebuilds the bitmap but keeps the handle collapsed; zoom 16 rebuilds it
                // and shows the handle.
                UpdateOutlineGeometries();
                _rotationAdorner.Visibility = ZoomLevel > MinimumZoomLevel ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            //Don't draw if below minimum zoom level
            if (ZoomLevel < MinimumZoomLevel ||
                !TryGetRenderTransform(ModelCenter, out var transform) ||
                _modelOutlineImage == null)
                return;

            // Each outline redraw also invalidates the rotator, so the handle follows the latest
            // position and rotation.
            _rotationAdorner.InvalidateVisual();

            // Order matters: the translate moves the bitmap's centre to the origin, the rotate
            // turns it about that centre, and the map transform moves the origin to ModelCenter;
            // for a 200 by 100 bitmap the first step is (-100, -50).
            var transformGroup = new TransformGroup();
            transformGroup.Children.Add(
                new TranslateTransform(-_modelOutlineImage.Width / 2, -_modelOutlineImage.Height / 2));
            transformGroup.Children.Add(new RotateTransform(ModelRotation));
            transformGroup.Children.Add(transform!);
            drawingContext.PushTransform(transformGroup);

            // The bitmap is made at 96 DPI, so Width and Height in device-independent units equal
            // the pixel size used by OutlinePixelBounds.
            var outlineBounds = new Rect(0, 0, _modelOutlineImage.Width, _modelOutlineImage.Height);
            drawingContext.DrawRectangle(Background, null, outlineBounds);
            drawingContext.DrawImage(_modelOutlineImage, outlineBounds);

            drawingContext.Pop();
        }

        void UpdateOutlineGeometries()
        {
            // Null or empty input clears the bitmap, so OnRender draws nothing.
            if (ModelOutlines is not { } outlines || !outlines.Any())
            {
                _modelOutlineImage = null;
                return;
            }

            // Each outline is scaled from metres to pixels for the current zoom and the centre's
            // latitude before it is drawn.
            var visual = CreateModelOutlineDrawing(ModelOutlines.Select(o => GetScaledOutlinePoints(o)));
            
            _modelOutlineImage = GetImageFromDrawing(visual);
        }

        BitmapSource? GetImageFromDrawing(DrawingVisual visual)
        {
            // The size of ContentBounds, rounded up, sets the bitmap size in whole pixels; for
            // example 100.3 by 50.2 becomes 101 by 51. At 96 DPI one unit is one pixel.
            var outlineBounds = visual.ContentBounds;
            var bitmapImage =
                new RenderTargetBitmap(
                    (int)Math.Ceiling(outlineBounds.Width),
                    (int)Math.Ceiling(outlineBounds.Height),
                    96,
                    96,
                    PixelFormats.Pbgra32);

            bitmapImage.Render(visual);

            var outlineBitmap = BitmapFrame.Create(bitmapImage);
            // Freezing makes the frame read-only, so it can be kept as the cache and drawn again
            // on later renders.
            outlineBitmap.Freeze();

            return outlineBitmap;
        }

        DrawingVisual CreateModelOutlineDrawing(IEnumerable<IEnumerable<Point>> outlines)
        {
            // The background rectangle runs from the origin to the largest scaled X and Y over all
            // outlines.
            var points = outlines.SelectMany(p => p);
            var bgSize = new Size(points.Max(p => p.X), points.Max(p => p.Y));

            //The original ContentBounds don't include the outline, so we make it bigger to contain the centre of it on each edge.
            //The translation is also applied next to make that happen
            var backgroundGeometry = new RectangleGeometry(new Rect(new Point(), bgSize));
            // The background has no brush, only a transparent pen one unit thicker than Stroke, so
            // it adds no visible pixels but widens ContentBounds. With the default thickness 1 the
            // pen is 2 wide and reaches 1 unit past the rectangle; after the shift by 1 below,
            // content spans from 0 to the largest X plus 2.
            var backgroundGroup = new DrawingGroup();
            backgroundGroup.Children.Add(
                new GeometryDrawing
                {
                    Geometry = backgroundGeometry,
                    Pen = new Pen(Brushes.Transparent, Stroke.Thickness + 1)
                });

            foreach (var outline in outlines)
            {
                var outlineGeometry = new StreamGeometry();
                
                using (var outlineContext = outlineGeometry.Open())
                {
                    // Each outline becomes one closed, filled figure starting at its first point;
                    // the other points are joined by stroked straight lines and the figure closes
                    // back to the start.
                    outlineContext.BeginFigure(outline.First(), true, true);
                    foreach (var point in outline.Skip(1))
                        outlineContext.LineTo(point, true, false);
                }
                
                // Outlines are added after the background in input order, so later outlines paint
                // over earlier ones where they overlap.
                backgroundGroup.Children.Add(
                    new GeometryDrawing
                    {
                        Geometry = outlineGeometry,
                        Brush = Fill,
                        Pen = Stroke
                    });
            }

            // Freezing makes the group immutable before it is drawn into the visual.
            backgroundGroup.Freeze();

            var backgroundVisual = new DrawingVisual();
            // The using declaration closes the context when the method returns, which commits the
            // drawing before GetImageFromDrawing reads ContentBounds.
            using var backgroundContext = backgroundVisual.RenderOpen();

            // Shifting everything by the stroke thickness keeps strokes that straddle the origin
            // edges inside the bitmap, which RenderTargetBitmap fills from (0, 0).
            backgroundContext.PushTransform(
                new TranslateTransform(Stroke.Thickness, Stroke.Thickness));
            backgroundContext.DrawDrawing(backgroundGroup);

            return backgroundVisual;
        }

        IEnumerable<Point> GetScaledOutlinePoints(IEnumerable<Point> points)
        {
            // One factor, taken once from the centre's latitude and the zoom, scales the whole
            // outline; at 0.5 metres per pixel a point at (10, 4) metres becomes (20, 8) pixels.
            var metresPerPixel = GeographicTileSpaceConverter.MetresPerPixel((double)ModelCenter.Latitude, ZoomLevel);
            var pixelsPerMetre = 1 / metresPerPixel;

            // The Select is deferred, so points are scaled when enumerated, but the factor is
            // fixed when this method is called.
            return points.Select(p => new Point(p.X * pixelsPerMetre, p.Y * pixelsPerMetre));
        }
    }
}
