/*
 * An invisible corner grip that rotates the selected map area by the angle the pointer sweeps
 * around the area's centre. It renders only for corner directions, as a transparent L-shaped hit
 * zone just outside the corner. On capture it stores the vector from the area's pixel centre to
 * the pointer and the area's current rotation. Each move while captured passes that start rotation
 * and the signed angle from the start vector to the current vector to
 * AdornedElement.AdjustAreaRotation.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Eltador.Core.Gui.ClickTracking;

namespace Eltador.Gui.SiteContext
{
	public class MapAreaRotator : MapAreaAdorner
    {
		public MapAreaRotator(MapAreaSelect adornedElement, System.Windows.Shell.ResizeGripDirection gripDirection) : base(adornedElement, gripDirection)
		{}

		/// <summary>
		/// This shares the resizer's property and metadata, so both grip types default to a
		/// 24-pixel zone.
		/// </summary>
		public static readonly DependencyProperty HitZoneThicknessProperty = MapAreaResizer.HitZoneThicknessProperty.AddOwner(typeof(MapAreaRotator));

		public double HitZoneThickness
		{
			get => (double)GetValue(HitZoneThicknessProperty);
			set => SetValue(HitZoneThicknessProperty, value);
		}

		static MapAreaRotator()
        {
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MapAreaRotator), new FrameworkPropertyMetadata(typeof(MapAreaRotator)));
			Eltador.Core.Gui.ClickTracking.ClickTracking.RegisterTerminalElementForClickTracking<MapAreaRotator>(UIElement.PreviewMouseLeftButtonDownEvent);
			EventManager.RegisterClassHandler(typeof(MapAreaRotator), Eltador.Core.Gui.ClickTracking.ClickTracking.GenerateIdEvent, new GenerateIdEventHandler(OnGenerateId));
		}

		private static void OnGenerateId(object sender, GenerateIdEventArgs e)
		{
			MapAreaRotator rotator = (MapAreaRotator)sender;
			e.Id = rotator.Direction.ToString();
		}

		/// <summary>
		/// The rotation centre of the area's screen rectangle transform is used as the pivot. It is
		/// null when there is no rectangle or no transform.
		/// </summary>
		private Point? AreaPixelCenter => ((RotateTransform?)this.AdornedElement.GetAreaScreenRectangle()?.Transform) is { } rotateTransform
			? new Point(rotateTransform.CenterX, rotateTransform.CenterY)
			: null;

		protected override void OnRender(DrawingContext drawingContext)
		{
			switch (this.Direction)
			{
				case System.Windows.Shell.ResizeGripDirection.TopLeft:
				case System.Windows.Shell.ResizeGripDirection.TopRight:
				case System.Windows.Shell.ResizeGripDirection.BottomRight:
				case System.Windows.Shell.ResizeGripDirection.BottomLeft:
					break;
				// Edge directions draw nothing and so cannot be hit, which leaves only the corners
				// able to rotate.
				default:
					return;
			}

			RectangleGeometry? drawRect = this.GetAreaLocalRectangle();
			if (drawRect == null)
			{
				return;
			}

			Rect rect = drawRect.Rect;
			Vector sizeOffset = new Vector(this.HitZoneThickness, this.HitZoneThickness);
			// The zone starts one thickness outside the corner. For example, with a thickness of
			// 24 and a corner at (0,0), it starts at (-24,-24).
			Point outerRectPoint = rect.TopLeft - sizeOffset;
			drawingContext.PushTransform(drawRect.Transform);
			drawingContext.PushClip(new RectangleGeometry(new Rect(outerRectPoint, sizeOffset + (Vector)rect.Size / 2)));
			// With a thickness of 24, the zone is a transparent L made of 48×24 and 24×48 arms. It
			// is invisible but hit-testable.
			drawingContext.DrawGeometry(Brushes.Transparent, null, new CombinedGeometry(
				new RectangleGeometry(new Rect(outerRectPoint, new Size(this.HitZoneThickness * 2, this.HitZoneThickness))),
				new RectangleGeometry(new Rect(outerRectPoint, new Size(this.HitZoneThickness, this.HitZoneThickness * 2)))));
			drawingContext.Pop();
			drawingContext.Pop();
		}

		protected override void OnGotMouseCapture(MouseEventArgs e)
		{
			base.OnGotMouseCapture(e);
			// Value expects the area to have a rotation centre at capture time.
			this._dragStart = (e.GetPosition(this) - this.AreaPixelCenter.Value, this.AdornedElement.AreaRotation);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (this.IsMouseCaptured)
			{
				this.UpdateAreaRotation(e.GetPosition(this) - this.AreaPixelCenter.Value);
			}
		}

		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
			base.OnLostMouseCapture(e);
			this._dragStart = default;
		}

		protected override void OnCancelDrag()
		{
			// The angle between the start vector and itself is 0, so cancelling restores the
			// rotation from capture.
			this.UpdateAreaRotation(this._dragStart.startVector);
		}

		private void UpdateAreaRotation(Vector toMousePosition)
		{
			// Vector.AngleBetween returns signed degrees. For example, a start of (1,0) and a
			// current vector of (0,1) give 90.
			this.AdornedElement.AdjustAreaRotation(this._dragStart.startAngle, Vector.AngleBetween(this._dragStart.startVector, toMousePosition));
		}

		private (Vector startVector, double startAngle) _dragStart;
    }
}
