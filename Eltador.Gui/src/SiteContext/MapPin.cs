using Eltador.Core.Gui;
using Eltador.SiteContext;
using Eltador.SiteContext.Geocoding;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Eltador.Gui.SiteContext
{
	[TemplateVisualState(Name = MouseOverState)]
	[TemplateVisualState(Name = DistantState)]
	[TemplateVisualState(Name = CloseState)]
	[TemplateVisualState(Name = DraggingState)]
	public class MapPin : MapElement
	{
		public const string DistantState = "Distant";
		public const string CloseState = "Close";
		public const string MouseOverState = "MouseOver";
		public const string DraggingState = "Dragging";

		/// <summary>
		/// Point binds two-way but with an Explicit trigger, so dragging changes only the pin's own
		/// value; the source sees it only when a drop calls UpdateSource.
		/// </summary>
		public static readonly DependencyProperty PointProperty = DependencyProperty.Register(nameof(Point), typeof(GeocodingPoint), typeof(MapPin),
		                                                                                      new FrameworkPropertyMetadata(default(GeocodingPoint),
		                                                                                                                    FrameworkPropertyMetadataOptions.AffectsRender |
		                                                                                                                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
		                                                                                                                    null,
		                                                                                                                    null,
		                                                                                                                    false,
		                                                                                                                    UpdateSourceTrigger.Explicit));

		public static readonly DependencyProperty IconGeometryProperty = Icon.IconGeometryProperty.AddOwner(typeof(MapPin), new FrameworkPropertyMetadata(new EllipseGeometry(default(Point), 5, 5), FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty DragGeometryProperty = DependencyProperty.Register(nameof(DragGeometry), typeof(Geometry), typeof(MapPin), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange));

		public static readonly DependencyProperty ForegroundProperty = Icon.ForegroundProperty.AddOwner(typeof(MapPin), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty StrokeProperty = Icon.StrokeProperty.AddOwner(typeof(MapPin), new FrameworkPropertyMetadata(new Pen(Brushes.White, 1), FrameworkPropertyMetadataOptions.AffectsRender));

		private Point _dragStart;
		private GeocodingPoint _dragStartLocation;
		private bool _dragIsWithinBounds;

		static MapPin()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MapPin), new FrameworkPropertyMetadata(typeof(MapPin)));
			Eltador.Core.Gui.ClickTracking.ClickTracking.RegisterTerminalElementForClickTracking<MapPin>(PreviewMouseLeftButtonDownEvent, null);
		}

		public GeocodingPoint Point
		{
			get { return (GeocodingPoint) GetValue(PointProperty); }
			set { SetValue(PointProperty, value); }
		}

		public Geometry IconGeometry
		{
			get { return (Geometry) GetValue(IconGeometryProperty); }
			set { SetValue(IconGeometryProperty, value); }
		}

		public Geometry DragGeometry
		{
			get { return (Geometry) GetValue(DragGeometryProperty); }
			set { SetValue(DragGeometryProperty, value); }
		}

		public Brush Foreground
		{
			get { return (Brush) GetValue(ForegroundProperty); }
			set { SetValue(ForegroundProperty, value); }
		}

		public Pen Stroke
		{
			get { return (Pen) GetValue(StrokeProperty); }
			set { SetValue(StrokeProperty, value); }
		}

		protected override void OnMapStatusChanged()
		{
			UpdateVisualState();
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			if (!TryGetRenderTransform(Point, out var renderTransform)) return;

			drawingContext.PushTransform(renderTransform);
			drawingContext.DrawGeometry(Foreground, Stroke, IconGeometry);
			drawingContext.Pop();
		}

		protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
		{
			if (DragGeometry == null) return base.HitTestCore(hitTestParameters);

			if (!TryGetRenderTransform(Point, out var renderTransform)) return null;

			// The drag geometry is cloned before setting its Transform, so the shared geometry
			// value keeps its own transform.
			var geometry = DragGeometry.Clone();
			geometry.Transform = renderTransform;

			// Only points inside the transformed drag shape count as hits, so clicks on the rest
			// of the element pass through to what lies beneath.
			if (!geometry.FillContains(hitTestParameters.HitPoint)) return null;

			return new PointHitTestResult(this, hitTestParameters.HitPoint);
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Handled) return;

			if (e.LeftButton != MouseButtonState.Pressed) return;

			// The start position and start location are kept so each move is measured from the
			// press, not from the last move, and rounding does not build up.
			_dragStart = e.GetPosition(this);
			_dragStartLocation = Point;
			_dragIsWithinBounds = true;

			bool captured = CaptureMouse();
			// Focusable is set only for the drag so the pin can take keyboard focus and see
			// Escape; EndDrag clears it again.
			SetCurrentValue(FocusableProperty, true);
			Keyboard.Focus(this);
			UpdateVisualState();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (IsMouseCaptured)
			{
				InvalidateVisual();

				Point dropTilePoint = GetDropTilePoint(e);

				// A move counts as within bounds only while the cursor stays inside the control
				// and the tile Y lies between 0 and one past the max tile index.
				bool isWithinBounds = new Rect(RenderSize).Contains(e.GetPosition(this));
				if (isWithinBounds)
				{
					isWithinBounds = (dropTilePoint.Y >= 0) && (dropTilePoint.Y <= GeographicTileSpaceConverter.GetMaxTileIndex(ZoomLevel) + 1);
				}
				
				// Beeps once when the drag leaves the bounds, not on every move while outside.
				if (!isWithinBounds && _dragIsWithinBounds)
				{
					System.Media.SystemSounds.Beep.Play();
				}

				// Outside the bounds the pin keeps its last valid location rather than following
				// the cursor.
				if (isWithinBounds)
				{
					var longLat = GeographicTileSpaceConverter.GetLongLat(dropTilePoint.ToDvec2(), ZoomLevel);
					SetCurrentValue(PointProperty, new GeocodingPoint(longLat));
				}
				_dragIsWithinBounds = isWithinBounds;

				return;
			}

			base.OnMouseMove(e);
			UpdateVisualState();
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Released && IsMouseCaptured)
			{
				// Dropping out of bounds re-reads the source value, which discards the whole drag.
				if (_dragIsWithinBounds)
				{
					// Apply the changes
					GetBindingExpression(PointProperty)?.UpdateSource();
				}
				else
				{
					// Reset the location
					GetBindingExpression(PointProperty)?.UpdateTarget();
				}
				EndDrag();

				return;
			}

			base.OnMouseUp(e);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			UpdateVisualState();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (IsMouseCaptured)
			{
				// Escape during a drag restores the source value and ends the drag, as an
				// out-of-bounds drop does.
				if (e.Key == Key.Escape)
				{
					// Reset the location
					GetBindingExpression(PointProperty)?.UpdateTarget();
					EndDrag();
					e.Handled = true;
					return;
				}
			}

			base.OnKeyDown(e);
		}

		void EndDrag()
		{
			// Clears the drag state before releasing capture, so no leftover drag values survive
			// into the next drag.
			_dragStart = new Point();
			_dragStartLocation = default(GeocodingPoint);
			_dragIsWithinBounds = false;
			ReleaseMouseCapture();
			
			ClearValue(FocusableProperty);
			InvalidateVisual();
			UpdateVisualState();
		}

		void UpdateVisualState()
		{
			string stateName;
			if (IsMouseCaptured)
			{
				stateName = DraggingState;
			}
			else if (IsMouseOver)
			{
				stateName = MouseOverState;
			}
			else
			{
				// Zoom levels above 16 use the Close state; 16 and below use Distant.
				stateName = ZoomLevel > 16 ? CloseState : DistantState;
			}

			// Transitions are used only once loaded, so the first state is applied without
			// animation.
			VisualStateManager.GoToElementState(this, stateName, IsLoaded);
		}

		Point GetDropTilePoint(MouseEventArgs e)
		{
			Vector mouseDelta = e.GetPosition(this) - _dragStart;
			// Mouse pixels become tile units by dividing by 256, so a 128 px move shifts the pin
			// half a tile at the current zoom.
			Point dropTilePoint = GeographicTileSpaceConverter.GetTileLocation(_dragStartLocation, ZoomLevel).ToPoint() + mouseDelta / 256.0;
			
			// Wrap the horizontal tile position, which is needed when the user
			// is dragging across the antimeridian
			int maxTileIndex = GeographicTileSpaceConverter.GetMaxTileIndex(ZoomLevel) + 1;
			while (dropTilePoint.X > maxTileIndex)
			{
				dropTilePoint.X -= maxTileIndex;
			}
			while (dropTilePoint.X < 0)
			{
				dropTilePoint.X += maxTileIndex;
			}
			
			return dropTilePoint;
		}
	}
}
