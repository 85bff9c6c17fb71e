using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Eltador.SiteModels.CadModels;
using Eltador.SiteModels.Geocoding;
using Eltador.SiteModels.Maps;

namespace Eltador.Gui.SiteModels
{
    /// <summary>
    /// Represents the outline of a CAD model on a map.
    /// </summary>
    public class MapCadModelOutline : MapElement
    {
        /// <summary>
        /// The minimum zoom level at which the CAD model outline is visible.
        /// </summary>
        private const int MinimumZoomLevel = 15;

        /// <summary>
        /// The model outline image representing the CAD model's footprint.
        /// </summary>
        private BitmapSource _modelOutlineImage;

        /// <summary>
        /// The last known zoom level of the map.
        /// </summary>
        private int _lastZoomLevel;

        /// <summary>
        /// The adorner used to rotate the CAD model outline on the map.
        /// </summary>
        private readonly MapCadModelRotator _rotationAdorner;

        /// <summary>
        /// Gets or sets the geographic center of the CAD model.
        /// </summary>
        public GeocodingPoint ModelCenter
        {
            get => (GeocodingPoint)GetValue(ModelCenterProperty);

            set => SetValue(ModelCenterProperty, value);
        }

        /// <summary>
        /// Gets or sets the outlines of the CAD model, which are the coordinates of the footprint.
        /// </summary>
        public IModelOutlineFootprint ModelOutlines
        {
            get => (IModelOutlineFootprint)GetValue(ModelOutlinesProperty);

            set => SetValue(ModelOutlinesProperty, value);
        }

        /// <summary>
        /// Gets the pixel bounds of the model outline image, centered at (0, 0).
        /// </summary>
        public Rect OutlinePixelBounds
        {
            get
            {
                if (_modelOutlineImage is null)
                {
                    // There is no image to calculate bounds from.
                    return Rect.Empty;
                }

                Rect bounds = new Rect(new Size(_modelOutlineImage.PixelWidth, (double)_modelOutlineImage.PixelHeight));

                // The bitmap is rendered at 96 DPI, so its pixel size equals the size in
                // device-independent units that OnRender uses. For a 200 × 100 image the result is
                // (-100, -50, 200, 100). Its Right of 100 is the distance from the model centre to
                // the right edge before rotation.
                return Rect.Offset(bounds, -(Vector)bounds.Size / 2);
            }
        }

        /// <summary>
        /// The geographic center of the CAD model.
        /// </summary>
        public static readonly DependencyProperty ModelCenterProperty = DependencyProperty.Register(
            nameof(ModelCenter),
            typeof(GeocodingPoint),
            typeof(MapCadModelOutline),
            new FrameworkPropertyMetadata(default(GeocodingPoint), FrameworkPropertyMetadataOptions.AffectsRender, OnOutlinesChanged));

        /// <summary>
        /// The outlines of the CAD model, represented as an enumeration of point sets.
        /// </summary>
        public static readonly DependencyProperty ModelOutlinesProperty = DependencyProperty.Register(
            nameof(ModelOutlines),
            typeof(IModelOutlineFootprint),
            typeof(MapCadModelOutline),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnOutlinesChanged));

        /// <summary>
        /// Changing Fill or Stroke only re-renders. The cached bitmap keeps the brush and pen it
        /// was built with until the outlines or the zoom level change.
        /// </summary>
        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        /// <summary>
        /// The fill brush used to render the interior of the CAD model outline.
        /// </summary>
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register(
                nameof(Fill),
                typeof(Brush),
                typeof(MapCadModelOutline),
                new FrameworkPropertyMetadata(Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender));

        public Pen Stroke
        {
            get => (Pen)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        /// <summary>
        /// The stroke pen used to render the outline of the CAD model.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register(
                nameof(Stroke),
                typeof(Pen),
                typeof(MapCadModelOutline),
                new FrameworkPropertyMetadata(
                    new Pen(Brushes.Black, 1.0),
                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Gets or sets the background brush used to render the background of the CAD model outline.
        /// </summary>
        public Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);

            set => SetValue(BackgroundProperty, value);
        }

        /// <summary>
        /// Angle in degrees, positive is clockwise on screen, applied about the model centre.
        /// </summary>
        public double ModelRotation
        {
            get => (double)GetValue(ModelRotationProperty);
            set => SetValue(ModelRotationProperty, value);
        }

        public static readonly DependencyProperty BackgroundProperty = Panel.BackgroundProperty.AddOwner(
            typeof(MapCadModelOutline),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The binding is two-way by default and its source update is explicit. A drag therefore
        /// changes only this element's value. The binding source sees it only when
        /// OnConfirmMapTransform calls UpdateSource.
        /// </summary>
        public static readonly DependencyProperty ModelRotationProperty = DependencyProperty.Register(
            nameof(ModelRotation),
            typeof(double),
            typeof(MapCadModelOutline),
            new FrameworkPropertyMetadata(
                0.0,
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                null,
                null,
                false,
                UpdateSourceTrigger.Explicit));

        /// <summary>
        /// Initializes a new instance of the <see cref="MapCadModelOutline"/> class.
        /// </summary>
        public MapCadModelOutline()
        {
            // Adding the rotator as a visual child is what lets it render and take hit tests.
            // VisualChildrenCount and GetVisualChild must stay in step with this single child.
            _rotationAdorner = new MapCadModelRotator(this);
            AddVisualChild(_rotationAdorner);
        }

        static MapCadModelOutline()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(MapCadModelOutline),
                new FrameworkPropertyMetadata(typeof(MapCadModelOutline)));
            // The class handler runs for every instance. It commits the rotation whenever a
            // confirm-transform event is routed through this element, and does nothing if
            // ModelRotation has no binding.
            EventManager.RegisterClassHandler(
                typeof(MapCadModelOutline),
                MapElementAdorner.ConfirmMapTransformEvent,
                new RoutedEventHandler(OnConfirmMapTransform));
        }

        /// <inheritdoc />
        protected override int VisualChildrenCount => 1;

        /// <inheritdoc />
        protected override Visual GetVisualChild(int index)
        {
            // There's only one child: The rotation adorner.
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            // The rotation adorner's visual.
            return _rotationAdorner;
        }

        /// <inheritdoc />
        protected override Size MeasureOverride(Size availableSize)
        {
            // Strictly speaking there's no need to measure this. It will just use as much space as it's given.
            _rotationAdorner.Measure(availableSize);

            return base.MeasureOverride(availableSize);
        }

        /// <inheritdoc />
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Likewise there's no need to arrange this. This visual will always stay at its relative position to the map.
            _rotationAdorner.Arrange(new Rect(finalSize));

            return base.ArrangeOverride(finalSize);
        }

        /// <inheritdoc />
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // The model should not be interactible on its own.
            return null;
        }

        /// <summary>
        /// Handles the <see cref="MapElementAdorner.ConfirmMapTransformEvent"/> event by confirming the rotation value.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnConfirmMapTransform(object sender, RoutedEventArgs e)
        {
            ((MapCadModelOutline)sender).GetBindingExpression(ModelRotationProperty)?.UpdateSource();
        }

        /// <summary>
        /// Tries to get the render transform for the model's center point.
        /// </summary>
        /// <param name="transform">The resulting transform if the operation was successful.</param>
        /// <returns>True if the transform was obtained successfully, otherwise false.</returns>
        public bool TryGetModelCenterTransform(out Transform transform) => TryGetRenderTransform(ModelCenter, out transform);

        /// <summary>
        /// Called when the model outlines change. Updates the outline geometries.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The event arguments.</param>
        private static void OnOutlinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapCadModelOutline)d).UpdateOutlineGeometries();
        }

        /// <summary>
        /// Handles changes in the map status. Updates the outline geometries if the zoom level changes.
        /// </summary>
        protected override void OnMapStatusChanged()
        {
            // _lastZoomLevel starts at 0, so the first status change at a level above 14 always
            // rebuilds the bitmap. Pans and resizes at the same level leave the bitmap as it is.
            if (_lastZoomLevel == ZoomLevel)
            {
                return;
            }

            // Levels of 14 and below collapse the rotator. The bitmap stays as the last level
            // above 14 set it.
            if (ZoomLevel <= 14)
            {
                _lastZoomLevel = ZoomLevel;
                _rotationAdorner.Visibility = Visibility.Collapsed;
                return;
            }

            _lastZoomLevel = ZoomLevel;
            UpdateOutlineGeometries();
            // The handle shows only above MinimumZoomLevel. At exactly 15 the outline is drawn but
            // the handle is collapsed.
            _rotationAdorner.Visibility = ZoomLevel > MinimumZoomLevel ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Handles rendering of the model outline at each frame.
        /// </summary>
        /// <param name="drawingContext">The drawing context to use for rendering.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn below level 15, before the navigator has been arranged, or when
            // there is no bitmap.
            if (ZoomLevel < MinimumZoomLevel || !TryGetRenderTransform(ModelCenter, out Transform tileTransform) ||
                _modelOutlineImage is null)
            {
                return;
            }

            // Ensure the rotator is updated (inefficient)
            _rotationAdorner.InvalidateVisual();

            // Children apply in order: centre the image on the origin, rotate it about that
            // centre, then move the origin to the model centre on the map. For example, a 200 ×
            // 100 image is shifted by (-100, -50) so the rotation pivots on its middle.
            TransformGroup transform = new TransformGroup();
            transform.Children.Add(new TranslateTransform(-_modelOutlineImage.Width / 2, -_modelOutlineImage.Height / 2));
            transform.Children.Add(new RotateTransform(ModelRotation));
            transform.Children.Add(tileTransform);
            drawingContext.PushTransform(transform);

            // The background fills the whole bitmap rectangle, not just the footprint.
            Rect image = new Rect(0, 0, _modelOutlineImage.Width, _modelOutlineImage.Height);
            drawingContext.DrawRectangle(Background, null, image);
            drawingContext.DrawImage(_modelOutlineImage, image);

            drawingContext.Pop();
        }

        /// <summary>
        /// Updates the model outline geometries when the outlines change.
        /// </summary>
        private void UpdateOutlineGeometries()
        {
            // With no outlines the bitmap is dropped. OnRender then draws nothing and
            // OutlinePixelBounds is empty.
            if (ModelOutlines is null || !ModelOutlines.Any())
            {
                _modelOutlineImage = null;
                return;
            }

            // The scale depends on the current zoom level and on ModelCenter's latitude, so this
            // reruns on each zoom change.
            DrawingVisual drawing = CreateModelOutlineDrawing(
                ModelOutlines.Select(o => GetScaledOutlinePoints(o)));

            _modelOutlineImage = GetImageFromDrawing(drawing);
        }

        /// <summary>
        /// Gets a bitmap source image from the drawing visual.
        /// </summary>
        /// <param name="visual">The drawing visual containing the model outline drawing.</param>
        /// <returns>A <see cref="BitmapSource"/> image representing the model outline.</returns>
        private BitmapSource GetImageFromDrawing(DrawingVisual visual)
        {
            Rect bounds = visual.ContentBounds;
            // Ceiling keeps fractional content: a width of 120.3 gives 121 pixels. At 96 DPI one
            // pixel is one device-independent unit.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(
                (int)Math.Ceiling(bounds.Width),
                (int)Math.Ceiling(bounds.Height),
                96,
                96,
                PixelFormats.Pbgra32);
            bitmap.Render(visual);
            BitmapFrame frame = BitmapFrame.Create(bitmap);
            // Freezing makes the frame immutable and usable from any thread.
            frame.Freeze();
            return frame;
        }

        /// <summary>
        /// Creates a drawing visual for the model outlines.
        /// </summary>
        /// <param name="outlines">The model outlines.</param>
        /// <returns>A drawing visual containing the model outlines.</returns>
        private DrawingVisual CreateModelOutlineDrawing(IEnumerable<IEnumerable<Point>> outlines)
        {
            // outlines is lazy. The two Max calls and the loop below each re-run the scaling over
            // ModelOutlines, which must therefore be enumerable more than once.
            IEnumerable<Point> allOutlinePoints = outlines.SelectMany(p => p);

            // This box runs from the origin to the largest scaled X and Y. It is drawn with a
            // transparent pen, so it sets the content bounds, and with them the bitmap size,
            // without showing. Its pen is one unit wider than Stroke, leaving room for the
            // footprint's own strokes.
            RectangleGeometry clipGeometry = new RectangleGeometry(
                new Rect(0, 0, allOutlinePoints.Max(p => p.X), allOutlinePoints.Max(p => p.Y)));

            DrawingGroup drawingGeometry = new DrawingGroup();
            drawingGeometry.Children.Add(
                new GeometryDrawing(null,
                    new Pen(Brushes.Transparent, Stroke.Thickness + 1),
                    clipGeometry));
            foreach (IEnumerable<Point> outline in outlines)
            {
                StreamGeometry streamGeometry = new StreamGeometry();
                using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
                {
                    // Each outline needs at least one point, because First throws on an empty one.
                    // The figure is filled and closed, so the last point joins back to the first.
                    streamGeometryContext.BeginFigure(outline.First(), true, true);

                    foreach (Point point in outline.Skip(1))
                    {
                        streamGeometryContext.LineTo(point, true, false);
                    }
                }

                drawingGeometry.Children.Add(new GeometryDrawing(Fill, Stroke, streamGeometry));
            }

            // Freeze throws if Fill or Stroke cannot be frozen.
            drawingGeometry.Freeze();

            DrawingVisual visual = new DrawingVisual();
            using DrawingContext drawingContext = visual.RenderOpen();
            // RenderTargetBitmap renders from the visual's origin. Shifting by the stroke
            // thickness keeps strokes on edges at X or Y of 0 from being cut at the bitmap's top
            // and left.
            drawingContext.PushTransform(new TranslateTransform(Stroke.Thickness, Stroke.Thickness));
            drawingContext.DrawDrawing(drawingGeometry);
            return visual;
        }

        /// <summary>
        /// Scales the outline points based on the current zoom level and center coordinates.
        /// </summary>
        /// <param name="points">The points to scale.</param>
        /// <returns>An enumerable of scaled points.</returns>
        private IEnumerable<Point> GetScaledOutlinePoints(IEnumerable<Point> points)
        {
            // Footprint points are taken as metres. At 0.5 metres per pixel this is 2, so a 30 m
            // wall becomes 60 px.
            double pixelsPerMetre =
                1 / GeographicTileSpaceConverter.MetresPerPixel(ModelCenter.Latitude, ZoomLevel);
            return points.Select(p => new Point(p.X * pixelsPerMetre, p.Y * pixelsPerMetre));
        }
    }
}
