/*
 * Resize grip adorner: each instance draws either an edge bar or an L-shaped corner on the area
 * outline, with a wider transparent hit zone around it. When the mouse is captured it records the
 * pointer position and the area's initial centre and size. Every mouse move, and every Shift press
 * or release, passes the total pixel offset from that start to AdjustAreaScreenSize, which resizes
 * from the recorded initial values; Shift selects symmetric resizing. A beep sounds when a valid
 * resize first leaves the grip's bounds or is first refused.
 */
using System.Windows;
using System.Windows.Media;
using System.Media;
using System.Windows.Input;
using System.Windows.Shell;
using Eltador.Core.Gui.ClickTracking;
using Eltador.SiteModels.Geocoding;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Eltador.Gui.SiteModels
{
	/// <summary>
	/// <see cref="MapAreaAdorner"/> for resizing a map area.
	/// </summary>
	/// <param name="adornedElement">Element being adorned.</param>
	/// <param name="gripDirection">The location of this grip element within the adorned map element.</param>
	/// <seealso cref="MapAreaAdorner"/>
	public class MapAreaResizer : MapAreaAdorner
	{
		/// <summary>
		/// Set on capture and reset on release; each update is computed from these initial values,
		/// so the size reflects the total offset rather than a sum of per-move steps.
		/// </summary>
		private (Point dragStart, GeocodingPoint initialCentre, Size initialSize) _dragStart;
		private bool _withinBounds;
		/// <summary>
		/// True when the last AdjustAreaScreenSize call refused the change.
		/// </summary>
		private bool _clamped;


		static MapAreaResizer()
		{
			// Defaults: black brush, no pen, thickness 2, hit zone 24, corner spacing 20; all use
			// AffectsRender, so changing any of them triggers OnRender again.
			BrushProperty = GeometryDrawing.BrushProperty.AddOwner(typeof(MapAreaResizer), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));
			PenProperty = GeometryDrawing.PenProperty.AddOwner(typeof(MapAreaResizer), new FrameworkPropertyMetadata(null!, FrameworkPropertyMetadataOptions.AffectsRender));
			ThicknessProperty = DependencyProperty.Register(nameof(Thickness), typeof(double), typeof(MapAreaResizer), new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.AffectsRender));
			HitZoneThicknessProperty = DependencyProperty.Register(nameof(HitZoneThickness), typeof(double), typeof(MapAreaResizer), new FrameworkPropertyMetadata(24.0, FrameworkPropertyMetadataOptions.AffectsRender));
			CornerSpacingProperty = DependencyProperty.Register(nameof(CornerSpacing), typeof(double), typeof(MapAreaResizer), new FrameworkPropertyMetadata(20.0, FrameworkPropertyMetadataOptions.AffectsRender));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(MapAreaResizer), new FrameworkPropertyMetadata(typeof(MapAreaResizer)));

			ClickTracking.RegisterTerminalElementForClickTracking<MapAreaResizer>(PreviewMouseLeftButtonDownEvent);
			// Gives each grip a click-tracking id that names its direction.
			EventManager.RegisterClassHandler(typeof(MapAreaResizer), ClickTracking.GenerateIdEvent, new GenerateIdEventHandler(OnGenerateId));
		}
		
		
		public MapAreaResizer(MapAreaSelect adornedElement, ResizeGripDirection gripDirection) : base(adornedElement, gripDirection) { }


		/// <summary>
		/// Beeps are played only while this is still true, so they sound once on entering an
		/// invalid state rather than on every move.
		/// </summary>
		private bool ResizeValid => !_clamped && _withinBounds;


		/// <summary>
		/// Read at call time, which is why Shift key changes re-run UpdateDrag.
		/// </summary>
		private MapAreaResizeBehavior ResizeBehavior => Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? MapAreaResizeBehavior.Symmetric : MapAreaResizeBehavior.Standard;
		
		
		#region Dependency properties
		
		public static readonly DependencyProperty BrushProperty;
		public static readonly DependencyProperty PenProperty;
		public static readonly DependencyProperty ThicknessProperty;
		public static readonly DependencyProperty HitZoneThicknessProperty;
		public static readonly DependencyProperty CornerSpacingProperty;
		
		
		public Brush Brush
		{
			get => (Brush)GetValue(BrushProperty);
			set => SetValue(BrushProperty, value);
		}
		
		public Pen Pen
		{
			get => (Pen)GetValue(PenProperty);
			set => SetValue(PenProperty, value);
		}
		
		public double Thickness
		{
			get => (double)GetValue(ThicknessProperty);
			set => SetValue(ThicknessProperty, value);
		}
		
		public double HitZoneThickness
		{
			get => (double)GetValue(HitZoneThicknessProperty);
			set => SetValue(HitZoneThicknessProperty, value);
		}
		
		public double CornerSpacing
		{
			get => (double)GetValue(CornerSpacingProperty);
			set => SetValue(CornerSpacingProperty, value);
		}
		
		#endregion
		
		
		/// <summary>
		/// Ensures uniqueness in generated element Ids.
		/// </summary>
		private static void OnGenerateId(object sender, GenerateIdEventArgs e)
		{
			if (sender is not MapAreaResizer resizer)
				return;

			// For example, a top-right grip yields "TopRight".
			e.Id = resizer.Direction.ToString();
		}

		
		protected override void OnRender(DrawingContext drawingContext)
		{
			// Get the local rectangle (takes into account frame and rotation).
			if (GetAreaLocalRectangle() is not RectangleGeometry areaRect) return;
			Rect rect = areaRect.Rect;
			// Everything after this is drawn in the grip-local frame; the final Pop always runs,
			// including when the length check breaks out early.
			drawingContext.PushTransform(areaRect.Transform);
			
			// The position of the outline is slightly offset (on the inside) to maintain the grip extents as the same as the frame extents.
			// Otherwise we end up with a bulge that either overlaps or gaps with the frame at the corners.
			double penThickness = Pen?.Thickness ?? 0;
			// Example: Thickness 2 with no pen gives an outline of 2.
			double outline = Thickness + penThickness;
			
			switch (Direction)
			{
				case ResizeGripDirection.Top:
				case ResizeGripDirection.Right:
				case ResizeGripDirection.Bottom:
				case ResizeGripDirection.Left:
					
					// Draw a "line" with hit zone reaching into the corners.
					double cornerOffset = HitZoneThickness + CornerSpacing + penThickness;
					Point left = rect.TopLeft + new Vector(cornerOffset, 0);
					double length = rect.Width - cornerOffset * 2;
					
					if (length <= 0) break;
					
					drawingContext.DrawRectangle(Brush, Pen, new Rect(
						left + new Vector(0, penThickness), 
						new Size(length, outline)));
					
					// Hit zone.
					drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(
						left + new Vector(0, -HitZoneThickness / 2), 
						new Size(length, HitZoneThickness)));
					break;
				
				case ResizeGripDirection.TopLeft:
				case ResizeGripDirection.TopRight:
				case ResizeGripDirection.BottomRight:
				case ResizeGripDirection.BottomLeft:
						
						// Draw an inverted-L shape to resize the corners.
						
						// Place a clip since the shape will overlap into the map area.
						drawingContext.PushClip(new RectangleGeometry(new Rect(rect.TopLeft, (Vector)rect.Size / 2)));
						
						Point gripPoint = rect.TopLeft + new Vector(penThickness, penThickness);
						// The union of a horizontal and a vertical bar, each HitZoneThickness long
						// and outline thick, forms the corner L.
						drawingContext.DrawGeometry(Brush, Pen, new CombinedGeometry(
							new RectangleGeometry(new Rect(gripPoint, new Size(HitZoneThickness, outline))),
							new RectangleGeometry(new Rect(gripPoint, new Size(outline, HitZoneThickness)))));
						
						// Hit zone.
						drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(
							rect.TopLeft, 
							new Size(HitZoneThickness, HitZoneThickness)));
					
						// Pops the clip; the transform is popped after the switch.
						drawingContext.Pop();
					break;
			}
			
			drawingContext.Pop();
		}
		
		protected override void OnGotMouseCapture(MouseEventArgs e)
		{
			base.OnGotMouseCapture(e);
			// Positions are relative to this adorner, matching those passed to UpdateDrag.
			_dragStart = (e.GetPosition(this), AdornedElement.AreaCentre, AdornedElement.AreaSize);
			_withinBounds = true;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			UpdateDrag(e.GetPosition(this));
		}
		
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			OnKeyChanged(e);
		}
		
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			OnKeyChanged(e);
		}
		
		private void OnKeyChanged(KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.LeftShift:
				case Key.RightShift:
					// Key events carry no pointer position, so the current mouse position is
					// queried to re-apply the drag with the new Shift state.
					UpdateDrag(Mouse.GetPosition(this));
					break;
			}
		}
		
		private void UpdateDrag(Point mousePoint)
		{
			// Mouse moves and Shift presses outside a drag are ignored.
			if (!IsMouseCaptured)
				return;
			
			// Outside the adorner's own render bounds no resize is applied, so the area keeps the
			// last size that was applied.
			bool withinBounds = new Rect(RenderSize).Contains(mousePoint);
			
			if (!withinBounds)
			{
				// Leaving bounds while currently resizing.
				if (ResizeValid)
				{
					SystemSounds.Beep.Play();
				}
			}

			_withinBounds = withinBounds;

			if (_withinBounds)
			{
				// Example: a drag started at (10,10) with the pointer now at (40,25) gives a delta
				// of (30,15).
				UpdateAreaSize(mousePoint - _dragStart.dragStart);
			}
		}
		
		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
			base.OnLostMouseCapture(e);
			_dragStart = default;
			_withinBounds = false;
		}

		protected override void OnCancelDrag()
		{
			// A zero delta resizes from the recorded initial centre and size with no offset.
			UpdateAreaSize(default);
		}
		
		private void UpdateAreaSize(Vector pixelDelta)
		{
			// A false result, meaning the change was not applied, counts as clamping for the beep
			// logic and for ResizeValid.
			bool updated = AdornedElement.AdjustAreaScreenSize(
				_dragStart.initialCentre, 
				_dragStart.initialSize, 
				pixelDelta, 
				Direction, 
				ResizeBehavior);

			if (!updated)
			{
				// First clamping.
				if (ResizeValid)
				{
					SystemSounds.Beep.Play();
				}
			}
			
			_clamped = !updated;
		}
	}
}
