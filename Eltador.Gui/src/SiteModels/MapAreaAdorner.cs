/*
 * Base adorner for one resize grip of a MapAreaSelect, fixed at construction to a single
 * ResizeGripDirection. CreateCursor builds an arrow cursor whose total rotation is the grip's own
 * angle plus the element's live AreaRotation. GetAreaLocalRectangle returns the area's screen
 * rectangle re-framed so that the grip's edge lies along the local top edge and its corner at the
 * local top-left, followed by the area's own screen transform. Derived classes can then draw every
 * grip as if it were the top or top-left one.
 */
using System.Windows;
using Eltador.Core.Gui.ClickTracking;
using System.Windows.Shell;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;

namespace Eltador.Gui.SiteModels
{
	/// <summary>
	/// Adorner for <see cref="MapAreaSelect"/> elements.
	/// </summary>
	/// <param name="adornedElement">Element being adorned.</param>
	/// <param name="gripDirection">The location of this grip element within the adorned map element.</param>
	/// <seealso cref="MapElementAdorner"/>
	public abstract class MapAreaAdorner : MapElementAdorner
	{
		/// <summary>
		/// The key stays private, so only this class can set Direction, while the public
		/// DirectionProperty still allows reads and bindings; the default is None.
		/// </summary>
		private static readonly DependencyPropertyKey DirectionPropertyKey = DependencyProperty.RegisterReadOnly(nameof(Direction), typeof(ResizeGripDirection), typeof(MapAreaAdorner), new PropertyMetadata(ResizeGripDirection.None));
		public static readonly DependencyProperty DirectionProperty = DirectionPropertyKey.DependencyProperty;


		protected MapAreaAdorner(MapAreaSelect adornedElement, ResizeGripDirection gripDirection) : base(adornedElement)
		{
			AdornedElement = adornedElement;
			Direction = gripDirection;
		}


		/// <summary>
		/// Typed reference to the adorned element, used here for its AreaRotation and screen
		/// rectangle.
		/// </summary>
		public MapAreaSelect AdornedElement { get; }

		
		public ResizeGripDirection Direction
		{
			get => (ResizeGripDirection)GetValue(DirectionProperty);
			private set => SetValue(DirectionPropertyKey, value);
		}


		protected override DynamicCursor CreateCursor()
		{
			DrawingImage cursorImage = new(CursorDrawing);

			// Rotate the cursor based on the grip direction.
			var arrowCursorRotation = new RotateTransform(Direction switch
			{
				ResizeGripDirection.Right => 0,
				ResizeGripDirection.BottomRight => 45,
				ResizeGripDirection.Bottom => 90,
				ResizeGripDirection.BottomLeft => 135,
				ResizeGripDirection.Left => 180,
				ResizeGripDirection.TopLeft => 225,
				ResizeGripDirection.Top => 270,
				ResizeGripDirection.TopRight => 315,
				_ => 0
			}, cursorImage.Width / 2, cursorImage.Height / 2);

			// Rotate the cursor based on the deployable area rotation, as well as the grip direction.
			var rectangleRotation = arrowCursorRotation.Clone();
			// The clone keeps the image-centre pivot, but its Angle is then driven by
			// AreaRotation, so the cursor follows later area rotations without being rebuilt; e.g.
			// a BottomRight grip on an area rotated 30 degrees shows the arrow at 45 + 30 = 75
			// degrees.
			_ = BindingOperations.SetBinding(rectangleRotation, RotateTransform.AngleProperty, new Binding
			{
				Path = new PropertyPath(MapAreaSelect.AreaRotationProperty),
				Source = AdornedElement
			});

			return new DynamicCursor
			{
				Content = new Image
				{
					Source = cursorImage,
					Width = cursorImage.Width,
					Height = cursorImage.Height,
					LayoutTransform = new TransformGroup
					{
						Children = new()
						{
							arrowCursorRotation,
							rectangleRotation
						}
					}
				}
			};
		}
		
		
		protected RectangleGeometry? GetAreaLocalRectangle()
		{
			// Without a rectangular screen geometry there is nothing to frame, so callers get null
			// and skip drawing.
			if (AdornedElement.GetAreaScreenRectangle() is not RectangleGeometry screenRect)
				return null;

			// For Right the rectangle is anchored at the original top-right with width and height
			// swapped; rotating it 90 degrees about that anchor lays it back over the original
			// area, with its local top edge running down the right side. Bottom (180) and Left
			// (270) work the same way from the bottom-right and bottom-left corners.
			Rect rotatedRect = Direction switch
			{
				ResizeGripDirection.TopRight or ResizeGripDirection.Right => new Rect(screenRect.Rect.TopRight, new Size(screenRect.Rect.Height, screenRect.Rect.Width)),
				ResizeGripDirection.BottomRight or ResizeGripDirection.Bottom => new Rect(screenRect.Rect.BottomRight, screenRect.Rect.Size),
				ResizeGripDirection.BottomLeft or ResizeGripDirection.Left => new Rect(screenRect.Rect.BottomLeft, new Size(screenRect.Rect.Height, screenRect.Rect.Width)),
				_ => screenRect.Rect
			};
			
			TransformGroup transform = new();
			transform.Children.Add(Direction switch
			{
				ResizeGripDirection.TopRight or ResizeGripDirection.Right => new RotateTransform(90, rotatedRect.X, rotatedRect.Y),
				ResizeGripDirection.BottomRight or ResizeGripDirection.Bottom => new RotateTransform(180, rotatedRect.X, rotatedRect.Y),
				ResizeGripDirection.BottomLeft or ResizeGripDirection.Left => new RotateTransform(270, rotatedRect.X, rotatedRect.Y),
				_ => new RotateTransform(0, rotatedRect.X, rotatedRect.Y)
			});
			// Added after the grip rotation so that rotation happens in the area's unrotated frame
			// before the area's own placement and rotation apply.
			transform.Children.Add(screenRect.Transform);

			return new RectangleGeometry(rotatedRect)
			{
				Transform = transform
			};
		}
	}
}
