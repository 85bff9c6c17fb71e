/*
 * Renders map tiles around a geographic centre point at a whole-number zoom level, and lets the
 * user pan by left-dragging and zoom with the mouse wheel or the navigation zoom commands. Panning
 * and zooming only change CentrePoint and ZoomLevel through SetCurrentValue. Both properties
 * affect arrange and render, so ArrangeOverride recomputes Bounds and then OnRender draws the
 * tiles that cover those bounds. Each tile is requested once, kept in _knownTiles, redrawn when
 * its image task completes and retried after a delay if the task faults. All tile geometry assumes
 * 256-pixel square tiles.
 */
using Eltador.ExtensionMethods;
using Eltador.Gui.Bootstrapping;
using Eltador.SiteContext;
using Eltador.SiteContext.Geocoding;
using Eltador.SiteContext.Maps;
using Unity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Eltador.Gui.SiteContext
{
	/// <summary>
	/// Provides map navigation behaviours.
	/// </summary>
	public class MapNavigator : Decorator
	{
		/// <summary>
		/// Design-mode provider that returns the same pre-rendered placeholder image for every key,
		/// so the designer needs no injected provider.
		/// </summary>
		internal class BlankTileProvider : MapTileProvider
		{
			public static BlankTileProvider Instance { get; } = new BlankTileProvider();

			/// <summary>
			/// A single completed task holds the frozen bitmap, so every tile shares one image and
			/// never waits.
			/// </summary>
			private readonly Task<BitmapSource> _tileTask;

			public BlankTileProvider()
				: base(null)
			{
				// The 256-pixel size matches the tile size that the navigator divides and
				// multiplies by elsewhere.
				Rect rect = new Rect(0, 0, 256, 256);
				DrawingVisual visual = new DrawingVisual();

				using (DrawingContext dc = visual.RenderOpen())
				{
					dc.DrawRectangle(Brushes.WhiteSmoke, new Pen(Brushes.Gray, 1), rect);
				}

				// At 96 DPI, one device-independent unit maps to one pixel, so the bitmap covers
				// exactly the 256×256 rectangle.
				RenderTargetBitmap bitmap = new RenderTargetBitmap((int)rect.Width, (int)rect.Height,
					96, 96, default);
				bitmap.Render(visual);
				bitmap.Freeze();

				_tileTask = Task.FromResult((BitmapSource)bitmap);
			}

			protected override Task<BitmapSource> DownloadTileImageAsync(MapTileKey key)
			{
				return _tileTask;
			}
		}

		/// <summary>
		/// The minimum allowable value of the <see cref="ZoomLevel"/> dependency property.
		/// </summary>
		public const int MinZoom = 0;

		/// <summary>
		/// The maximum allowable value of the <see cref="ZoomLevel"/> dependency property.
		/// </summary>
		public const int MaxZoom = 19;

		/// <summary>
		/// The retry loop pre-increments, so retries run at counts 1 and 2 and stop at 3. That
		/// gives at most two retries after the first failure.
		/// </summary>
		private const int MaxTileRetries = 3;

		/// <summary>
		/// Set by SetupDependencies through injection, or to the blank provider in design mode.
		/// </summary>
		private IMapTileProvider _mapTileProvider;

		/// <summary>
		/// The point of origin of the dragging action.
		/// </summary>
		/// <remarks>
		/// The first point refers to the mouse position within the control.
		/// The second point is the centre tile location when the drag began.
		/// </remarks>
		private (Point, Point) _dragStart;

		/// <summary>
		/// Identifies the <see cref="CentrePoint"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CentrePointProperty =
			DependencyProperty.Register(nameof(CentrePoint), typeof(GeocodingPoint), typeof(MapNavigator),
			new FrameworkPropertyMetadata(default(GeocodingPoint), FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// Identifies the <see cref="ZoomLevel"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ZoomLevelProperty =
			DependencyProperty.Register(nameof(ZoomLevel), typeof(int), typeof(MapNavigator),
			new FrameworkPropertyMetadata(15,
				FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender, OnZoomChanged, CoerceZoom));

		/// <summary>
		/// Only this class can set Bounds, which ArrangeOverride does on every arrange pass.
		/// </summary>
		private static readonly DependencyPropertyKey BoundsPropertyKey =
			DependencyProperty.RegisterReadOnly(nameof(Bounds), typeof(GeocodingBounds), typeof(MapNavigator),
			new PropertyMetadata(default(GeocodingBounds)));

		/// <summary>
		/// Identifies the <see cref="Bounds"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty BoundsProperty = BoundsPropertyKey.DependencyProperty;

		/// <summary>
		/// Compared by tile key, so each key is held once and is not requested again on later
		/// renders. Remove and Add also match by key.
		/// </summary>
		private readonly HashSet<MapTile> _knownTiles =
			new HashSet<MapTile>(MapTile.KeyComparer.Instance);

		/// <summary>
		/// The geographic coordinate of the centre of the control.
		/// </summary>
		public GeocodingPoint CentrePoint
		{
			get => (GeocodingPoint)GetValue(CentrePointProperty);
			set => SetValue(CentrePointProperty, value);
		}

		/// <summary>
		/// The level of zoom when displaying the contextual map.
		/// </summary>
		/// <remarks>
		/// Larger values indicate a greater level of zoom.
		/// </remarks>
		public int ZoomLevel
		{
			get => (int)GetValue(ZoomLevelProperty);
			set => SetValue(ZoomLevelProperty, value);
		}

		/// <summary>
		/// Drops failed or cancelled tiles so that the next render requests them again. Completed
		/// and pending tiles are kept.
		/// </summary>
		private static void OnZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			MapNavigator navigator = (MapNavigator)d;
			navigator._knownTiles.RemoveWhere(static t =>
				t.Image.IsFaulted || t.Image.IsCanceled);
		}

		/// <summary>
		/// Coercion clamps to the range 0 to 19, so setting 25 stores 19 and setting -2 stores 0.
		/// </summary>
		private static object CoerceZoom(DependencyObject d, object baseValue)
		{
			return ((int)baseValue).Clamp(MinZoom, MaxZoom);
		}

		/// <summary>
		/// The geographic coordinates of the edges of the bounds of the control.
		/// </summary>
		public GeocodingBounds Bounds
		{
			get => (GeocodingBounds)GetValue(BoundsProperty);
			private set => SetValue(BoundsPropertyKey, value);
		}

		/// <summary>
		/// Retrieves the number of tiles from the origin of the centre tile to the graphical centre.
		/// </summary>
		public Vector GetTilesToGraphicalCentre(Size? size = null)
		{
			// ArrangeOverride passes its arrange size because ActualWidth may not yet reflect the
			// new size. For an 800×600 size, the result is (1.5625, 1.171875) tiles.
			Point centre = new Point((size?.Width ?? ActualWidth) / 2, (size?.Height ?? ActualHeight) / 2);
			double nbTilesX = centre.X / 256;
			double nbTilesY = centre.Y / 256;
			return new Vector(nbTilesX, nbTilesY);
		}

		/// <summary>
		/// Fractional tile coordinates of CentrePoint at the current zoom, recomputed on each
		/// access.
		/// </summary>
		private Point CentreTilePoint =>
			GeographicTileSpaceConverter.GetTileLocation(CentrePoint, ZoomLevel).ToPoint();

		/// <summary>
		/// Unity calls this method during DependencyInjector.InjectDependencies because of the
		/// InjectionMethod attribute.
		/// </summary>
		[InjectionMethod]
		public void SetupDependencies(IMapTileProvider mapTileProvider)
		{
			_mapTileProvider = mapTileProvider;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MapNavigator"/> class.
		/// </summary>
		public MapNavigator()
		{
			if (!DesignerProperties.GetIsInDesignMode(this))
				DependencyInjector.InjectDependencies(this);
			else
				_mapTileProvider = BlankTileProvider.Instance;
		}

		static MapNavigator()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MapNavigator),
				new FrameworkPropertyMetadata(typeof(MapNavigator)));

			// Clipping keeps tiles that extend past the edges from drawing outside the control.
			ClipToBoundsProperty.OverrideMetadata(typeof(MapNavigator),
				new PropertyMetadata(true));
			UseLayoutRoundingProperty.OverrideMetadata(typeof(MapNavigator),
				new FrameworkPropertyMetadata(true));

			// Wheel scrolling goes through the zoom commands, so the CanZoomIn and CanZoomOut
			// limits apply to it too.
			EventManager.RegisterClassHandler(typeof(MapNavigator),
				MouseWheelEvent, new MouseWheelEventHandler(OnMouseWheelScrolled));

			CommandManager.RegisterClassCommandBinding(typeof(MapNavigator), new CommandBinding
				(NavigationCommands.IncreaseZoom, OnZoomIn, CanZoomIn));
			CommandManager.RegisterClassCommandBinding(typeof(MapNavigator), new CommandBinding
				(NavigationCommands.DecreaseZoom, OnZoomOut, CanZoomOut));
		}

		private static void OnMouseWheelScrolled(object sender, MouseWheelEventArgs e)
		{
			// A positive delta zooms in. The event args become the command parameter, so
			// InterpolatedZoom can zoom about the mouse position.
			RoutedUICommand command = e.Delta > 0 ?
				NavigationCommands.IncreaseZoom : NavigationCommands.DecreaseZoom;
			MapNavigator navigator = (MapNavigator)sender;

			if (command.CanExecute(e, navigator))
			{
				command.Execute(e, navigator);
				e.Handled = true;
			}
		}

		private static void CanZoomIn(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ((MapNavigator)sender).ZoomLevel < MaxZoom;
		}

		private static void OnZoomIn(object sender, ExecutedRoutedEventArgs e)
		{
			((MapNavigator)sender).InterpolatedZoom(e, 1);
		}

		private static void CanZoomOut(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ((MapNavigator)sender).ZoomLevel > MinZoom;
		}

		private static void OnZoomOut(object sender, ExecutedRoutedEventArgs e)
		{
			((MapNavigator)sender).InterpolatedZoom(e, -1);
		}

		/// <summary>
		/// The zoom level changes first, so CentreTilePoint and the mouse tile point are both taken
		/// at the new zoom. With a screen offset o in tiles from the centre, the new centre is c +
		/// o·(2^d − 1), which keeps the same geographic point under the cursor. For example,
		/// zooming in with the mouse 256 px right of centre moves the centre one tile right, and
		/// the doubled coordinate of the point then lands back under the cursor.
		/// </summary>
		private void InterpolatedZoom(ExecutedRoutedEventArgs e, int zoomDelta)
		{
			SetCurrentValue(ZoomLevelProperty, ZoomLevel + zoomDelta);

			// Any other parameter, such as one from a keyboard shortcut, zooms about the current
			// centre with no re-centring.
			Point? mouseTilePoint = e.Parameter switch
			{
				MouseEventArgs mouse => GetTilePoint(mouse),
				GeocodingPoint gps => GeographicTileSpaceConverter.GetTileLocation(gps, ZoomLevel).ToPoint(),
				_ => null
			};

			if (!mouseTilePoint.HasValue)
				return;

			Vector mouseToCentreTileVector = (mouseTilePoint.Value - CentreTilePoint) *
				(Math.Pow(2, zoomDelta) - 1);

			// Wraps the longitude axis and clamps the latitude axis so that the new centre stays
			// inside the tile grid.
			Point newCentrePoint = ClampMouseTilePoint(CentreTilePoint + mouseToCentreTileVector, ZoomLevel);

			SetCurrentValue(CentrePointProperty, new GeocodingPoint
				(GeographicTileSpaceConverter.GetLongLat(newCentrePoint.ToDvec2(), ZoomLevel)));
			// Makes bound controls re-query CanZoomIn and CanZoomOut after a limit has been
			// reached.
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Gets the geocoding point corresponding to the provided mouse event.
		/// </summary>
		public GeocodingPoint GetGeocodingPoint(MouseEventArgs mouseEvent)
		{
			return new GeocodingPoint(GeographicTileSpaceConverter.GetLongLat(GetTilePoint(mouseEvent).ToDvec2(), ZoomLevel));
		}

		/// <summary>
		/// Gets the map tile coordinates corresponding to the provided mouse event.
		/// </summary>
		public Point GetTilePoint(MouseEventArgs mouseEvent)
		{
			Point windowCentre = new Point(ActualWidth / 2, ActualHeight / 2);
			// Pixel offset from the mouse to the centre. With a width of 800 and the mouse at
			// x=928, the offset is -128 px, which becomes -0.5 tiles, so the result is the centre
			// X plus 0.5.
			Vector offsetVec = windowCentre - mouseEvent.GetPosition(this);

			offsetVec /= 256;

			return CentreTilePoint - offsetVec;
		}

		/// <inheritdoc />
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);

			// Panning starts only when the press lands on the navigator itself and not on its
			// child.
			if (e.ChangedButton == MouseButton.Left && IsMouseDirectlyOver)
			{
				// Later moves are measured from these two stored points, not from the previous
				// move, so rounding errors don't build up during a drag.
				_dragStart = (e.GetPosition(this), CentreTilePoint);
				CaptureMouse();
				e.Handled = true;
			}
		}

		/// <inheritdoc />
		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);

			if (e.ChangedButton == MouseButton.Left)
			{
				_dragStart = default;
				ReleaseMouseCapture();
				e.Handled = true;
			}
		}

		/// <inheritdoc />
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (!IsMouseCaptured)
				return;

			// Dragging 128 px to the right gives a delta of -128, which moves the centre 0.5 tiles
			// left so the map follows the cursor.
			Vector deltaMouse = _dragStart.Item1 - e.GetPosition(this);
			Point newTilePoint = ClampMouseTilePoint(_dragStart.Item2 + (deltaMouse / 256), ZoomLevel);
			var gps = GeographicTileSpaceConverter.GetLongLat(newTilePoint.ToDvec2(), ZoomLevel);

			SetCurrentValue(CentrePointProperty, new GeocodingPoint(gps));
		}

		/// <summary>
		/// Wraps X into the range [0, width] and clamps Y to the same span. With a width of 4, an X
		/// of 5.5 becomes 1.5 and an X of -0.25 becomes 3.75.
		/// </summary>
		public static Point ClampMouseTilePoint(Point tilePoint, int zoomLevel)
		{
			int width = GeographicTileSpaceConverter.GetMaxTileIndex(zoomLevel) + 1;

			while (tilePoint.X > width)
				tilePoint.X -= width;

			while (tilePoint.X < 0)
				tilePoint.X += width;

			tilePoint.Y = tilePoint.Y.Clamp(0, width);
			return tilePoint;
		}

		/// <inheritdoc />
		protected override Size ArrangeOverride(Size arrangeSize)
		{
			Size arrange = base.ArrangeOverride(arrangeSize);

			Vector tilesToCentre = GetTilesToGraphicalCentre(arrange);
			Point centreTile = CentreTilePoint;

			var northWest = GeographicTileSpaceConverter.GetLongLat((centreTile
				- tilesToCentre).ToDvec2(), ZoomLevel);
			var southEast = GeographicTileSpaceConverter.GetLongLat((centreTile
				+ tilesToCentre).ToDvec2(), ZoomLevel);
			// Corner coordinates are clamped to valid geographic ranges because the corner tiles
			// may fall outside the grid.
			Bounds = new GeocodingBounds(GeocodingPoint.Clamp(northWest), GeocodingPoint.Clamp(southEast));

			return arrange;
		}

		/// <inheritdoc />
		protected override void OnRender(DrawingContext drawingContext)
		{
			// A transparent fill makes the whole area hit-testable, so drags and wheel events work
			// where no tile has been drawn.
			drawingContext.DrawRectangle(Brushes.Transparent, null,
				new Rect(0.0, 0.0, ActualWidth, ActualHeight));

			DrawMapTiles(drawingContext);
		}

		private void DrawMapTiles(DrawingContext drawingContext)
		{
			// Tile coordinates of the top-left corner of the control. Tile positions are drawn
			// relative to this point.
			Point originTile = CentreTilePoint - GetTilesToGraphicalCentre();

			// Relies on Bounds from the arrange pass that runs before render.
			HashSet<MapTileKey> visibleTileKeys =
				new HashSet<MapTileKey>(_mapTileProvider.GetMapTileKeys(Bounds, ZoomLevel));

			// Evaluated lazily inside UnionWith, so GetMapTile runs only for keys that are not yet
			// known.
			IEnumerable<MapTile> pendingTiles = visibleTileKeys
				.Except(_knownTiles.Select(mt => mt.Key))
				.Select(GetMapTile);

			_knownTiles.UnionWith(pendingTiles);

			List<Rect> errorTiles = new List<Rect>();
			// Statuses from RanToCompletion upward include Canceled and Faulted. Pending tiles are
			// skipped until their completion continuation triggers another redraw.
			foreach (MapTile tile in _knownTiles
				.Where(t => t.Image.Status >= TaskStatus.RanToCompletion &&
					visibleTileKeys.Contains(t.Key)))
			{
				Vector vector = (new Point(tile.Key.X, tile.Key.Y) - originTile) *
					256;

				// The small nudge keeps values such as 255.9999 from flooring to 255, which would
				// leave one-pixel gaps between tiles.
				vector += new Vector(0.001, 0.001);
				Rect rect = new Rect(Math.Floor(vector.X), Math.Floor(vector.Y), 256, 256);

				if (tile.Image.Status == TaskStatus.RanToCompletion)
					drawingContext.DrawImage(tile.Image.Result, rect);
				else
					errorTiles.Add(rect);
			}

			// Error outlines are drawn last so that adjacent tile images cannot cover them.
			foreach (Rect dest in errorTiles)
				drawingContext.DrawRectangle(null, new Pen(Brushes.Red, 1), dest);
		}

		/// <summary>
		/// Retrieves the map tile for the given key.
		/// </summary>
		/// <param name="key">Key to retrieve tile for.</param>
		/// <returns>Map tile.</returns>
		private MapTile GetMapTile(MapTileKey key)
		{
			MapTile tile = _mapTileProvider.GetMapTile(key);
			// GetMapTile runs during render on the UI thread, so the continuations also run there,
			// where InvalidateVisual and _knownTiles belong.
			TaskScheduler scheduler = TaskScheduler.FromCurrentSynchronizationContext();

			// Redraws on any outcome, so failed tiles also get their red outline.
			_ = tile.Image.ContinueWith(_ => InvalidateVisual(), scheduler);
			_ = tile.Image.ContinueWith(_ => RetryTileAsync(tile),
				default, TaskContinuationOptions.OnlyOnFaulted, scheduler);

			return tile;
		}

		/// <summary>
		/// Stops retrying once the control is unloaded. If every retry fails, the faulted tile
		/// stays in the set and is drawn as an error until a zoom change removes it.
		/// </summary>
		private async Task RetryTileAsync(MapTile tile)
		{
			int retries = 0;
			while (IsLoaded && ++retries < MaxTileRetries)
			{
				try
				{
					// Delay briefly to prevent spamming the tile API.
					await Task.Delay(500);

					MapTile newTile = _mapTileProvider.GetMapTile(tile.Key);
					await newTile.Image;
					// Removal must come first because the set matches by key, so adding the new
					// tile first would be ignored as a duplicate.
					_knownTiles.Remove(tile);
					_knownTiles.Add(newTile);
					InvalidateVisual();
					return;
				}
				catch
				{
					// Swallow any exception and retry.
				}
			}
		}
	}
}
