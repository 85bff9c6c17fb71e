/*
 * Displays a pannable, zoomable map built from 256-pixel tiles supplied by an IMapTileProvider,
 * with CentrePoint and ZoomLevel as inputs and Bounds as the derived geographic extent. Arrange
 * recomputes Bounds from the centre tile and the control's size; render then asks the provider for
 * the tile keys covering Bounds, requests any tile not yet in _knownTiles and draws those whose
 * images have finished. Each requested tile schedules a redraw when its image completes and, if it
 * fails, up to three retries. Left-dragging pans by moving CentrePoint, and the mouse wheel zooms
 * while keeping the point under the cursor in place.
 */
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
using Eltador.Gui.Bootstrapping;
using Eltador.Helper;
using Eltador.SiteModels.Geocoding;
using Eltador.SiteModels.Maps;
using Unity;

namespace Eltador.Gui.SiteModels
{
	public class MapNavigator : Decorator
	{
		public const int MinZoom = 0;
		public const int MaxZoom = 19;

		private const int MaxTileRetries = 3;

		/// <summary>
		/// CentrePoint and ZoomLevel both use AffectsArrange so that ArrangeOverride refreshes
		/// Bounds, which DrawMapTiles reads, before the following render.
		/// </summary>
		public static readonly DependencyProperty CentrePointProperty =
			DependencyProperty.Register("CentrePoint",
				typeof(GeocodingPoint), typeof(MapNavigator),
				new FrameworkPropertyMetadata(default(GeocodingPoint),
					FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// Default level is 15; CoerceZoom passes every value through Clamp with MinZoom and
		/// MaxZoom before OnZoomChanged sees it.
		/// </summary>
		public static readonly DependencyProperty ZoomLevelProperty =
			DependencyProperty.Register("ZoomLevel",
				typeof(int), typeof(MapNavigator),
				new FrameworkPropertyMetadata(15,
					FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender,
					OnZoomChanged, CoerceZoom));

		private static readonly DependencyPropertyKey BoundsPropertyKey =
			DependencyProperty.RegisterReadOnly("Bounds",
				typeof(GeocodingBounds), typeof(MapNavigator),
				new PropertyMetadata(default(GeocodingBounds)));

		public static readonly DependencyProperty BoundsProperty = BoundsPropertyKey.DependencyProperty;

		private IMapTileProvider _mapTileProvider;
		/// <summary>
		/// Pixel position of the press and the centre tile point at that moment; panning is
		/// computed from these fixed values rather than step by step.
		/// </summary>
		private (Point start, Point centre) _dragStart;
		/// <summary>
		/// Tiles compare by key only, so the set holds one tile per key and Add will not replace an
		/// existing equal-key tile.
		/// </summary>
		private readonly HashSet<MapTile> _knownTiles;

		public MapNavigator()
		{
			_knownTiles = new HashSet<MapTile>(MapTile.KeyComparer.Instance);

			// Outside the designer the tile provider arrives through SetupDependencies; the
			// designer gets blank placeholder tiles instead.
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				DependencyInjector.InjectDependencies(this);
			}
			else
			{
				_mapTileProvider = BlankTileProvider.Instance;
			}
		}

		static MapNavigator()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MapNavigator),
				new FrameworkPropertyMetadata(typeof(MapNavigator)));
			// Clipping matters because edge tiles are drawn as whole 256-pixel squares that extend
			// past the control.
			ClipToBoundsProperty.OverrideMetadata(typeof(MapNavigator), new PropertyMetadata(true));
			UseLayoutRoundingProperty.OverrideMetadata(typeof(MapNavigator),
				new FrameworkPropertyMetadata(true));
			EventManager.RegisterClassHandler(typeof(MapNavigator), MouseWheelEvent,
				new MouseWheelEventHandler(OnMouseWheelScrolled));
			CommandManager.RegisterClassCommandBinding(typeof(MapNavigator),
				new CommandBinding(NavigationCommands.IncreaseZoom,
					OnZoomIn, CanZoomIn));
			CommandManager.RegisterClassCommandBinding(typeof(MapNavigator),
				new CommandBinding(NavigationCommands.DecreaseZoom,
					OnZoomOut, CanZoomOut));
		}

        public GeocodingPoint CentrePoint
        {
            get => (GeocodingPoint)GetValue(CentrePointProperty);
            set => SetValue(CentrePointProperty, value);
        }

		public int ZoomLevel
		{
			get => (int)GetValue(ZoomLevelProperty);
            set => SetValue(ZoomLevelProperty, value);
        }

		/// <summary>
		/// Drops tiles whose image failed or was cancelled, at every zoom level, so the next render
		/// requests them afresh; loading and loaded tiles stay.
		/// </summary>
		private static void OnZoomChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MapNavigator)d)._knownTiles.RemoveWhere(t =>
				t.Image.IsFaulted || t.Image.IsCanceled);
		}

		private static object CoerceZoom(DependencyObject d, object baseValue)
		{
			return ((int)baseValue).Clamp(MinZoom, MaxZoom);
		}

		public GeocodingBounds Bounds
		{
			get => (GeocodingBounds)GetValue(BoundsProperty);
            private set => SetValue(BoundsPropertyKey, value);
        }

		public Vector GetTilesToGraphicalCentre(Size? size = null)
		{
			// Half the given size, or half of ActualWidth and ActualHeight when none is given. The
			// result is measured in tiles: 512 px gives 1.
			var point = new Point((size?.Width ?? ActualWidth) / 2, (size?.Height ?? ActualHeight) / 2);
			return new Vector(point.X / 256d, point.Y / 256d);
		}

		/// <summary>
		/// Tile-space coordinates of CentrePoint at the current level, where one unit is one tile;
		/// the fraction is the position inside a tile.
		/// </summary>
		private Point CentreTilePoint => GeographicTileSpaceConverter.GetTileLocation(CentrePoint, ZoomLevel);

        [InjectionMethod]
		public void SetupDependencies(IMapTileProvider mapTileProvider)
		{
			_mapTileProvider = mapTileProvider;
		}

		private static void OnMouseWheelScrolled(object sender, MouseWheelEventArgs e)
		{
			// Any upward scroll zooms in one level, whatever the size of Delta. The event args go
			// along as the command parameter so InterpolatedZoom can anchor on the cursor.
			var command = e.Delta > 0 ? NavigationCommands.IncreaseZoom : NavigationCommands.DecreaseZoom;
			var navigator = (MapNavigator)sender;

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

		private void InterpolatedZoom(ExecutedRoutedEventArgs e, int zoomDelta)
		{
			// The zoom is set first so CentreTilePoint and GetTilePoint below already work at the
			// new level.
			SetCurrentValue(ZoomLevelProperty, ZoomLevel + zoomDelta);

            Point? cursorPoint = e.Parameter switch {
                MouseEventArgs mouseEventArgs                   => GetTilePoint(mouseEventArgs),
                GeocodingPoint geocodingPoint                   => GeographicTileSpaceConverter.GetTileLocation(geocodingPoint, ZoomLevel),
                _                                               => null
            };

            if (cursorPoint == null)
			{
				return;
			}

            // With d the cursor's offset from the centre in tiles, the centre moves by d times
            // (2^delta - 1), keeping the geographic point under the cursor still. Example: zooming
            // in with the cursor 128 px right of centre, d = 0.5; at the new level that point lies
            // 1 tile right of the scaled centre, so the centre moves 0.5 right and the point is
            // again 128 px away. Zooming out moves it by -d/2.
            var cursorOffset = (cursorPoint.Value - CentreTilePoint) * (Math.Pow(2, zoomDelta) - 1);
			var centrePoint = ClampMouseTilePoint(CentreTilePoint + cursorOffset, ZoomLevel);

			SetCurrentValue(CentrePointProperty, new GeocodingPoint(
				GeographicTileSpaceConverter.GetLongLat(centrePoint, ZoomLevel)));

			// Refreshes CanExecute of the zoom commands, since reaching MinZoom or MaxZoom
			// disables one of them.
			CommandManager.InvalidateRequerySuggested();
		}

		public GeocodingPoint GetGeocodingPoint(MouseEventArgs mouseEvent)
		{
			return new GeocodingPoint(GeographicTileSpaceConverter.GetLongLat(GetTilePoint(mouseEvent), ZoomLevel));
		}

		public Point GetTilePoint(MouseEventArgs mouseEvent)
		{
			// Example: in an 800 by 600 control with the mouse at (528, 300), offset is (-128, 0)
			// px, i.e. -0.5 tiles, so the result is half a tile right of CentreTilePoint.
			var offset = new Point(ActualWidth / 2, ActualHeight / 2) - mouseEvent.GetPosition(this);
			offset /= 256d;
			return CentreTilePoint - offset;
		}

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // IsMouseDirectlyOver limits panning to presses on the map itself, not on child
            // elements drawn over it.
            if (e.ChangedButton == MouseButton.Left && IsMouseDirectlyOver)
            {
                _dragStart = (e.GetPosition(this), CentreTilePoint);
                bool captured = CaptureMouse();
                e.Handled = true;
            }
        }
        
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.ChangedButton == MouseButton.Left)
            {
                _dragStart = default((Point, Point));
                ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (!IsMouseCaptured)
			{
				return;
			}

			// Dragging right gives a negative offset and moves the centre left, so the map follows
			// the pointer; 256 px of drag is one tile at any zoom.
			var offset = _dragStart.start - e.GetPosition(this);
			var point = GeographicTileSpaceConverter.GetLongLat(
				ClampMouseTilePoint(_dragStart.centre + offset / 256d, ZoomLevel),
				ZoomLevel);

			SetCurrentValue(CentrePointProperty, new GeocodingPoint(point));
		}

		public static Point ClampMouseTilePoint(Point tilePoint, int zoomLevel)
		{
			// maxValue is one past the highest tile index. X wraps around, so with maxValue 4 an X
			// of -0.5 becomes 3.5 and 4.5 becomes 0.5; Y is limited instead of wrapped.
			var maxValue = GeographicTileSpaceConverter.GetMaxTileIndex(zoomLevel) + 1;

			while (tilePoint.X > maxValue)
			{
				tilePoint.X = tilePoint.X - maxValue;
			}

			while (tilePoint.X < 0)
			{
				tilePoint.X = tilePoint.X + maxValue;
			}

			tilePoint.Y = tilePoint.Y.Clamp(0, maxValue);

			return tilePoint;
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			var size = base.ArrangeOverride(arrangeSize);
			var tilesToCentre = GetTilesToGraphicalCentre(size);

			var centreTile = CentreTilePoint;
			// The corners lie half the arranged size, in tiles, either side of the centre tile.
			var upperLeft = GeographicTileSpaceConverter.GetLongLat(centreTile - tilesToCentre, ZoomLevel);
			var lowerRight = GeographicTileSpaceConverter.GetLongLat(centreTile + tilesToCentre, ZoomLevel);

			Bounds = new GeocodingBounds(GeocodingPoint.Clamp(upperLeft), GeocodingPoint.Clamp(lowerRight));

			return size;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			// A transparent fill over the whole area makes empty parts hit-testable, so presses
			// and wheel events there reach this control.
			drawingContext.DrawRectangle(Brushes.Transparent, null,
				new Rect(0, 0, ActualWidth, ActualHeight));
			DrawMapTiles(drawingContext);
		}

		private void DrawMapTiles(DrawingContext drawingContext)
		{
			var centreTile = CentreTilePoint;

			var visibleTileKeys = new HashSet<MapTileKey>(
				_mapTileProvider.GetMapTileKeys(Bounds, ZoomLevel));

			const double pixelOffset = 0.001;
			var visibleTopLeft = centreTile - GetTilesToGraphicalCentre();
			var newTiles = visibleTileKeys.Except(_knownTiles.Select(mt => mt.Key))
				.Select(GetMapTile);

			// Only keys not seen before are requested; keys still loading are not requested twice.
			_knownTiles.UnionWith(newTiles);

			var tilesNotLoaded = new List<Rect>();
			// Tiles still loading are skipped; their completion continuation triggers another
			// render.
			foreach (var tile in _knownTiles.Where(t =>
				t.Image.IsCompleted && visibleTileKeys.Contains(t.Key)))
			{
				var offset = (new Point(tile.Key.X, tile.Key.Y) - visibleTopLeft) * 256d;
				// The small nudge before Math.Floor makes a position like 255.9999 from
				// floating-point error land on 256 instead of 255, keeping neighbouring tiles edge
				// to edge on whole pixels.
				offset += new Vector(pixelOffset, pixelOffset);
				var actualRectangle = new Rect(
					Math.Floor(offset.X), Math.Floor(offset.Y),
					256d, 256d);

				if (tile.Image.Status == TaskStatus.RanToCompletion)
				{
					drawingContext.DrawImage(tile.Image.Result, actualRectangle);
				}
				else
				{
					tilesNotLoaded.Add(actualRectangle);
				}
			}

			// Outlines for faulted or cancelled tiles are drawn after all images, so they sit on
			// top.
			foreach (var tile in tilesNotLoaded)
			{
				drawingContext.DrawRectangle(null, new Pen(Brushes.Red, 1), tile);
			}
		}

		private MapTile GetMapTile(MapTileKey key)
		{
			var tile = _mapTileProvider.GetMapTile(key);
			// Captured during render on the UI thread, so both continuations run there, where
			// InvalidateVisual and _knownTiles may be used. The first runs on any completion to
			// redraw; the second only on a fault.
			var syncContext = TaskScheduler.FromCurrentSynchronizationContext();
			tile.Image.ContinueWith(t => InvalidateVisual(), syncContext);
			// ReSharper disable once AsyncVoidLambda
			tile.Image.ContinueWith(async t => await RetryTileAsync(tile).ConfigureAwaitFalse(), default,
				TaskContinuationOptions.OnlyOnFaulted, syncContext);
			return tile;
		}

		private async Task RetryTileAsync(MapTile tile)
		{
			// Up to MaxTileRetries attempts, 500 ms apart, stopping once the control is unloaded.
			// Failures are swallowed and the next attempt follows; if all fail, the faulted tile
			// stays and is drawn as a red outline.
			for (int numRetries = 0; IsLoaded && numRetries < MaxTileRetries; numRetries++)
			{
				try
				{
					await Task.Delay(500);
					var newTile = _mapTileProvider.GetMapTile(tile.Key);
					await newTile.Image;
					// Removed first because adding an equal-key tile would otherwise be ignored by
					// the set.
					_knownTiles.Remove(tile);
					_knownTiles.Add(newTile);
					InvalidateVisual();
					break;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Designer placeholder: renders one light 256-pixel tile with a grey border once and
		/// returns the same completed task for every key, so nothing is downloaded.
		/// </summary>
		internal class BlankTileProvider : MapTileProvider
		{
			private readonly Task<BitmapSource> _tileTask;

			public BlankTileProvider() : base(null)
			{
				var tileRect = new Rect(0, 0, 256d, 256d);

				var dv = new DrawingVisual();
				using (var dc = dv.RenderOpen())
				{
					dc.DrawRectangle(
						Brushes.WhiteSmoke, new Pen(Brushes.Gray, 1),
						tileRect);
				}

				var bitmap = new RenderTargetBitmap((int)tileRect.Width, (int)tileRect.Height, 96, 96, PixelFormats.Default);
				bitmap.Render(dv);
				// Freezing makes the bitmap immutable and usable from any thread.
				bitmap.Freeze();
				_tileTask = Task.FromResult((BitmapSource)bitmap);
			}

			public static BlankTileProvider Instance { get; } = new BlankTileProvider();

			protected override Task<BitmapSource> DownloadTileImageAsync(MapTileKey key)
			{
				return _tileTask;
			}
		}
	}
}
