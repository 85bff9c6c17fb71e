/*
 * A grip that draws one edge bar or corner bracket on the selected map area and, while it holds
 * mouse capture, turns pointer movement into a size change. On capture it records the pointer
 * position and the area's centre and size. Each mouse move, and each Shift press or release,
 * passes the total pixel offset from that start to AdornedElement.AdjustAreaScreenSize, so the
 * change is always computed from the captured state and never added up move by move. Holding Shift
 * selects symmetric resizing. A beep sounds only when the state goes from valid to out of bounds
 * or to rejected.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Eltador.Core.Gui.ClickTracking;
using Eltador.SiteContext.Geocoding;

namespace Eltador.Gui.SiteContext
{
	public class MapAreaResizer : MapAreaAdorner
	{
		public MapAreaResizer(MapAreaSelect adornedElement, System.Windows.Shell.ResizeGripDirection gripDirection) : base(adornedElement, gripDirection)
		{}

		/// <summary>
		/// Brush and Pen reuse GeometryDrawing's properties with new defaults of a black fill and
		/// no stroke. AffectsRender redraws the grip when they change.
		/// </summary>
		public static readonly DependencyProperty BrushProperty = GeometryDrawing.BrushProperty.AddOwner(typeof(MapAreaResizer), new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty PenProperty = GeometryDrawing.PenProperty.AddOwner(typeof(MapAreaResizer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(nameof(Thickness), typeof(double), typeof(MapAreaResizer), new FrameworkPropertyMetadata(2.0, FrameworkPropertyMetadataOptions.AffectsRender));
		/// <summary>
		/// Sets the height of the transparent hit strip and the length of the corner bracket arms.
		/// </summary>
		public static readonly DependencyProperty HitZoneThicknessProperty = DependencyProperty.Register(nameof(HitZoneThickness), typeof(double), typeof(MapAreaResizer), new FrameworkPropertyMetadata(24.0, FrameworkPropertyMetadataOptions.AffectsRender));
		/// <summary>
		/// Sets the extra gap between a corner's zone and the ends of the edge bar.
		/// </summary>
		public static readonly DependencyProperty CornerSpacingProperty = DependencyProperty.Register(nameof(CornerSpacing), typeof(double), typeof(MapAreaResizer), new FrameworkPropertyMetadata(20.0, FrameworkPropertyMetadataOptions.AffectsRender));

		[AllowNull]
		public Brush Brush
		{
			get => (Brush)GetValue(BrushProperty);
			set => SetValue(BrushProperty, value);
		}

		[AllowNull]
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

		static MapAreaResizer()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MapAreaResizer), new FrameworkPropertyMetadata(typeof(MapAreaResizer)));
			Eltador.Core.Gui.ClickTracking.ClickTracking.RegisterTerminalElementForClickTracking<MapAreaResizer>(UIElement.PreviewMouseLeftButtonDownEvent);
			// The click-tracking id is the grip direction's name, for example "TopLeft".
			EventManager.RegisterClassHandler(typeof(MapAreaResizer), Eltador.Core.Gui.ClickTracking.ClickTracking.GenerateIdEvent, new GenerateIdEventHandler(OnGenerateId));
		}

		private static void OnGenerateId(object sender, GenerateIdEventArgs e)
		{
			MapAreaResizer rotator = (MapAreaResizer)sender;
			e.Id = rotator.Direction.ToString();
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			RectangleGeometry? drawRect = this.GetAreaLocalRectangle();
			// There is no area to frame, so nothing is drawn and the grip has no hit area.
			if (drawRect == null)
			{
				return;
			}

			Rect rect = drawRect.Rect;
			// The area's transform is pushed so the shapes follow its orientation. The final Pop
			// removes it.
			drawingContext.PushTransform(drawRect.Transform);

			double penThickness = this.Pen?.Thickness ?? 0;
			// The pen's thickness is added so that the stroke does not eat into the visible bar.
			double thickness = this.Thickness + penThickness;

			switch (this.Direction)
			{
				// All four edges draw the same bar along the top of rect. The rectangle and
				// transform from the base class decide which side it lands on.
				case System.Windows.Shell.ResizeGripDirection.Top:
				case System.Windows.Shell.ResizeGripDirection.Bottom:
				case System.Windows.Shell.ResizeGripDirection.Left:
				case System.Windows.Shell.ResizeGripDirection.Right:
					// With the defaults and no pen, the inset is 24 + 20 = 44. A 200-wide area
					// then gets a bar 112 wide starting at x = 44. Widths of 88 or less draw
					// nothing, not even a hit zone.
					double lineInset = this.HitZoneThickness + this.CornerSpacing + penThickness;
					Point areaPoint = rect.TopLeft + new Vector(lineInset, 0);
					double lineWidth = rect.Width - lineInset * 2;
					if (lineWidth > 0)
					{
						drawingContext.DrawRectangle(this.Brush, this.Pen, new Rect(areaPoint + new Vector(0, penThickness), new Size(lineWidth, thickness)));
						// A transparent brush, unlike a null one, is hit-testable. This invisible
						// strip, centred on the top edge, is what takes the clicks.
						drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(areaPoint + new Vector(0, -this.HitZoneThickness / 2), new Size(lineWidth, this.HitZoneThickness)));
					}

					break;
				case System.Windows.Shell.ResizeGripDirection.TopLeft:
				case System.Windows.Shell.ResizeGripDirection.TopRight:
				case System.Windows.Shell.ResizeGripDirection.BottomRight:
				case System.Windows.Shell.ResizeGripDirection.BottomLeft:
					// The clip to the top-left quarter stops the bracket from spreading over the
					// rest of the area.
					drawingContext.PushClip(new RectangleGeometry(new Rect(rect.TopLeft, (Vector)rect.Size / 2)));
					Point cornerOuterPoint = rect.TopLeft + new Vector(penThickness, penThickness);
					// The union of a horizontal arm and a vertical arm forms an L-shaped bracket.
					drawingContext.DrawGeometry(this.Brush, this.Pen, new CombinedGeometry(
						new RectangleGeometry(new Rect(cornerOuterPoint, new Size(this.HitZoneThickness, thickness))),
						new RectangleGeometry(new Rect(cornerOuterPoint, new Size(thickness, this.HitZoneThickness)))));
					drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(rect.TopLeft, new Size(this.HitZoneThickness, this.HitZoneThickness)));
					drawingContext.Pop();
					break;
			}

			drawingContext.Pop();
		}

		protected override void OnGotMouseCapture(MouseEventArgs e)
		{
			base.OnGotMouseCapture(e);

			// This snapshot is the fixed reference for every later update in the drag.
			this._dragStart = (e.GetPosition(this), this.AdornedElement.AreaCentre, this.AdornedElement.AreaSize);
			this._withinBounds = true;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			this.UpdateDrag(e.GetPosition(this));
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			this.OnKeyChanged(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			this.OnKeyChanged(e);
		}

		private void OnKeyChanged(KeyEventArgs e)
		{
			if (e.Key is Key.LeftShift or Key.RightShift)
			{
				this.UpdateDrag(Mouse.GetPosition(this));
			}
		}

		private void UpdateDrag(Point mousePoint)
		{
			if (!this.IsMouseCaptured)
			{
				return;
			}

			// Bounds are the grip's own render area. When the pointer is outside it, the area
			// keeps its last size.
			bool withinBounds = new Rect(this.RenderSize).Contains(mousePoint);
			// ResizeValid still reflects the previous update, so the beep plays once when the
			// pointer crosses out of bounds.
			if (!withinBounds && this.ResizeValid)
			{
				SystemSounds.Beep.Play();
			}

			this._withinBounds = withinBounds;
			if (this._withinBounds)
			{
				this.UpdateAreaSize(mousePoint - this._dragStart.point);
			}
		}

		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
			base.OnLostMouseCapture(e);

			this._dragStart = default;
			this._withinBounds = false;
		}

		protected override void OnCancelDrag()
		{
			// A zero offset applied to the captured centre and size undoes the drag.
			this.UpdateAreaSize(default);
		}

		private bool _clamped;
		/// <summary>
		/// Beeps fire only when leaving this state, so repeated moves while clamped or outside stay
		/// silent.
		/// </summary>
		private bool ResizeValid => !this._clamped && this._withinBounds;
		private bool _withinBounds;
		/// <summary>
		/// The modifier is read on every update, which is why Shift key events re-run UpdateDrag.
		/// </summary>
		private MapAreaResizeBehavior ResizeBehavior => Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? MapAreaResizeBehavior.Symmetric : MapAreaResizeBehavior.Standard;
		private void UpdateAreaSize(Vector pixelDelta)
		{
			bool success = this.AdornedElement.AdjustAreaScreenSize(this._dragStart.centre, this._dragStart.size, pixelDelta, this.Direction, this.ResizeBehavior);

			if (!success && this.ResizeValid)
			{
				SystemSounds.Beep.Play();
			}

			// The failure is remembered so that a later failed update does not beep again.
			this._clamped = !success;
		}

		/// <summary>
		/// This holds the pointer position, area centre and area size at capture. It is reset to
		/// default when capture is lost.
		/// </summary>
		private (Point point, GeocodingPoint centre, Size size) _dragStart;
	}
}
