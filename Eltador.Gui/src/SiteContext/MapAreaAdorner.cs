/*
 * Base for adorners that sit on one resize grip of a MapAreaSelect. The grip direction is fixed at
 * construction and exposed as a read-only dependency property. CreateCursor draws CursorDrawing
 * turned toward that grip and keeps it turned with the area through a binding.
 * GetAreaLocalRectangle gives subclasses a geometry that covers the area's screen rectangle. Its
 * local origin and X axis are moved to the grip's side, so subclasses can measure from that side.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shell;
using Eltador.Gui.Api.Renderer;

namespace Eltador.Gui.SiteContext
{
    public abstract class MapAreaAdorner : MapElementAdorner
    {
        /// <summary>
        /// Registered read-only so that only this class, through the key, can set it. The
        /// constructor sets it once. The default is None.
        /// </summary>
        private static readonly DependencyPropertyKey DirectionPropertyKey = DependencyProperty.RegisterReadOnly(
            "Direction",
            typeof(ResizeGripDirection),
            typeof(MapAreaAdorner),
            new PropertyMetadata(ResizeGripDirection.None));

        public static readonly DependencyProperty DirectionProperty = DirectionPropertyKey.DependencyProperty;

        public MapAreaSelect AdornedElement { get; }

        public ResizeGripDirection Direction
        {
            get => (ResizeGripDirection)GetValue(DirectionProperty);
            private set => SetValue(DirectionPropertyKey, value);
        }

        protected MapAreaAdorner(MapAreaSelect adornedElement, ResizeGripDirection gripDirection)
            : base(adornedElement)
        {
            AdornedElement = adornedElement;
            Direction      = gripDirection;
        }

        /// <summary>
        /// The fixed grip angle goes clockwise in 45-degree steps, with Right at 0, and turns about
        /// the image centre. None falls to 0.
        /// </summary>
        protected override DynamicCursor CreateCursor()
        {
            var drawingImage = new DrawingImage(CursorDrawing);

            var rotateTransform = new RotateTransform(Direction switch
                                                      {
                                                          ResizeGripDirection.Right       => 0.0,
                                                          ResizeGripDirection.BottomRight => 45.0,
                                                          ResizeGripDirection.Bottom      => 90.0,
                                                          ResizeGripDirection.BottomLeft  => 135.0,
                                                          ResizeGripDirection.Left        => 180.0,
                                                          ResizeGripDirection.TopLeft     => 225.0,
                                                          ResizeGripDirection.Top         => 270.0,
                                                          ResizeGripDirection.TopRight    => 315.0,
                                                          _                               => 0.0
                                                      },
                                                      drawingImage.Width / 2,
                                                      drawingImage.Height / 2);

            // The clone keeps the same centre, and the binding replaces only its angle with the
            // area's AreaRotation. The fixed grip angle stays on the original. Binding the
            // original instead would lose the grip angle. Example: Top (270) on an area rotated by
            // 30 gives a combined 300 degrees.
            var areaRotationTransform = rotateTransform.Clone();
            BindingOperations.SetBinding(areaRotationTransform,
                                         RotateTransform.AngleProperty,
                                         new Binding
                                         {
                                             Path   = new PropertyPath(MapAreaSelect.AreaRotationProperty),
                                             Source = AdornedElement
                                         });

            // A LayoutTransform is applied before layout, so the image's layout box grows to fit
            // the rotated drawing and is not clipped.
            var dynamicCursor = new DynamicCursor
                                {
                                    Content = new Image
                                              {
                                                  Source          = drawingImage,
                                                  Width           = drawingImage.Width,
                                                  Height          = drawingImage.Height,
                                                  LayoutTransform = new TransformGroup
                                                                    {
                                                                        Children =
                                                                        {
                                                                            rotateTransform,
                                                                            areaRotationTransform
                                                                        }
                                                                    }
                                              }
                                };

            return dynamicCursor;
        }

        /// <summary>
        /// Returns null when the area has no screen rectangle. Otherwise the geometry lands exactly
        /// on the area but starts at a different corner.
        /// </summary>
        protected RectangleGeometry GetAreaLocalRectangle()
        {
            var areaScreenRectangle = AdornedElement.GetAreaScreenRectangle();

            if (areaScreenRectangle == null)
            {
                return null;
            }

            // For the right and left sides, the width and height are swapped and the origin moves
            // to a corner. After the rotation below, the rect's X axis then runs along that edge.
            // Example: area at (0,0), 100 wide and 40 tall, with Right. The rect becomes (100,0)
            // with size 40x100. Turning it 90 degrees about (100,0) maps it back onto
            // (0,0)–(100,40). For Bottom, the rect at (100,40) turned 180 degrees about that
            // corner also maps back onto (0,0)–(100,40).
            var rect = Direction switch
                       {
                           ResizeGripDirection.TopRight or ResizeGripDirection.Right => new Rect(areaScreenRectangle.Rect.TopRight, new Size(areaScreenRectangle.Rect.Height, areaScreenRectangle.Rect.Width)),
                           ResizeGripDirection.BottomRight or ResizeGripDirection.Bottom => new Rect(areaScreenRectangle.Rect.BottomRight, areaScreenRectangle.Rect.Size),
                           ResizeGripDirection.BottomLeft or ResizeGripDirection.Left => new Rect(areaScreenRectangle.Rect.BottomLeft, new Size(areaScreenRectangle.Rect.Height, areaScreenRectangle.Rect.Width)),
                           _                                                          => areaScreenRectangle.Rect
                       };

            var transformGroup = new TransformGroup();
            // The rotation pivots on the new rect's own origin, which is the grip-side corner
            // chosen above. The top and top-left cases, and any other value, keep the plain rect
            // and 0 degrees.
            transformGroup.Children.Add(new RotateTransform(Direction switch
                                                            {
                                                                ResizeGripDirection.TopRight or ResizeGripDirection.Right       => 90.0,
                                                                ResizeGripDirection.BottomRight or ResizeGripDirection.Bottom   => 180.0,
                                                                ResizeGripDirection.BottomLeft or ResizeGripDirection.Left      => 270.0,
                                                                _                                                               => 0.0
                                                            },
                                                            rect.X,
                                                            rect.Y));
            // TransformGroup applies its children in order, so the area's own screen transform
            // acts after the grip rotation, on the already realigned rectangle.
            transformGroup.Children.Add(areaScreenRectangle.Transform);

            var rectangleGeometry = new RectangleGeometry(rect) { Transform = transformGroup };

            return rectangleGeometry;
        }
    }
}
