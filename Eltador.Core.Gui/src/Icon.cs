/*
 * Renders a Geometry as an Image by building, once per instance, a DrawingImage whose drawing is
 * bound back to the control's own dependency properties. The constructor wires IconGeometry,
 * Foreground and Stroke into one GeometryDrawing, and wires IconSize through SizeToRectConverter
 * into a transparent rectangle behind it. Later property changes therefore update the picture
 * without rebuilding it. The Source assigned there is the only one allowed, because coercion
 * rejects any further Source value. IconExtension lets markup create an Icon styled from a Style
 * resource.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Eltador.Core.Gui
{
    /// <summary>
    ///     A vector image from a <see cref="Geometry" />.
    /// </summary>
    public class Icon : Image
    {
        /// <summary>
        ///     Provides the <see cref="Geometry" /> to use.
        /// </summary>
        public static readonly DependencyProperty IconGeometryProperty = DependencyProperty.Register(
            nameof(IconGeometry), typeof(Geometry), typeof(Icon), new PropertyMetadata(null));

        /// <summary>
        ///     Determines the vector size to use for rendering.
        /// </summary>
        public static readonly DependencyProperty IconSizeProperty = DependencyProperty.Register(
            nameof(IconSize), typeof(Size), typeof(Icon), new PropertyMetadata(new Size(32, 32)));

        /// <summary>
        ///     Determines the fill color of the vector image.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty = Control.ForegroundProperty.AddOwner(typeof(Icon));

        /// <summary>
        ///     Determines the stroke pen of the vector image.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.RegisterAttached(nameof(Stroke),
            typeof(Pen), typeof(Icon), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        static Icon()
        {
            // Coercion runs on every Source change. The constructor's assignment passes because
            // Source is still null at that point.
            SourceProperty.OverrideMetadata(typeof(Icon),
                new FrameworkPropertyMetadata(null, CoerceImageSource));
        }

        /// <summary>
        ///     Initialize a new instance of the <see cref="Icon" /> class.
        /// </summary>
        public Icon()
        {
            // Brush, Pen and Geometry are bound rather than assigned once, so the drawing follows
            // later changes to Foreground, Stroke and IconGeometry.
            var geometryDrawing = new GeometryDrawing();

            BindingOperations.SetBinding(geometryDrawing, GeometryDrawing.BrushProperty,
                                         new Binding { Source = this, Path = new PropertyPath(ForegroundProperty) });
            BindingOperations.SetBinding(geometryDrawing, GeometryDrawing.PenProperty,
                                         new Binding { Source = this, Path = new PropertyPath(StrokeProperty) });
            BindingOperations.SetBinding(geometryDrawing, GeometryDrawing.GeometryProperty,
                                         new Binding { Source = this, Path = new PropertyPath(IconGeometryProperty) });

            // The rectangle spans from the origin to IconSize, so the default 32x32 gives
            // Rect(0,0,32,32).
            var rectangleGeometry = new RectangleGeometry();

            BindingOperations.SetBinding(rectangleGeometry, RectangleGeometry.RectProperty,
                                         new Binding
                                         {
                                             Source    = this,
                                             Path      = new PropertyPath(IconSizeProperty),
                                             Converter = SizeToRectConverter.Instance
                                         });

            var drawingGroup = new DrawingGroup();

            drawingGroup.Children.Add(geometryDrawing);

            // The transparent fill keeps the rectangle invisible while its extent still counts
            // toward the group's bounds. The image therefore covers at least the IconSize box, not
            // only the geometry's own bounds.
            drawingGroup.Children.Add(new GeometryDrawing
            {
                Brush    = Brushes.Transparent,
                Geometry = rectangleGeometry
            });

            Source = new DrawingImage(drawingGroup);
        }

        /// <summary>
        ///     Gets or sets the <see cref="Geometry" />.
        /// </summary>
        public Geometry IconGeometry
        {
            get { return (Geometry)GetValue(IconGeometryProperty); }
            set { SetValue(IconGeometryProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the <see cref="Size" /> of the vector to rasterize.
        /// </summary>
        public Size IconSize
        {
            get { return (Size)GetValue(IconSizeProperty); }
            set { SetValue(IconSizeProperty, value); }
        }

        /// <summary>
        ///     Gets or sets <see cref="Brush" /> of the vector image.
        /// </summary>
        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        /// <summary>
        ///     Gets or sets the default <see cref="Pen" /> inherited by the vector image.
        /// </summary>
        public Pen Stroke
        {
            get { return (Pen)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        /// <summary>
        /// These attached accessors let a Pen be set on any element, and the Inherits flag carries
        /// it down to Icons placed below that element.
        /// </summary>
        public static Pen GetStroke(DependencyObject obj)
        {
            return (Pen)obj.GetValue(StrokeProperty);
        }

        public static void SetStroke(DependencyObject obj, Pen value)
        {
            obj.SetValue(StrokeProperty, value);
        }

        /// <summary>
        /// This reads the current Source before the new value takes effect. Once a Source is
        /// present, every further change throws.
        /// </summary>
        private static object CoerceImageSource(DependencyObject d, object baseValue)
        {
            if (d.GetValue(SourceProperty) != null)
            {
                throw new InvalidOperationException("Use the IconGeometry property instead.");
            }

            return baseValue;
        }

        #region Nested type: SizeToRectConverter

        /// <summary>
        /// Turns the IconSize value into the Rect used by the transparent sizing rectangle.
        /// </summary>
        public class SizeToRectConverter : IValueConverter
        {
            public static readonly SizeToRectConverter Instance = new SizeToRectConverter();

            #region IValueConverter Members

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A value that is not a Size, such as null, becomes a 0x0 Size and so a zero-sized
                // Rect at the origin.
                return new Rect((value as Size?).GetValueOrDefault());
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The binding only flows from IconSize to the rectangle, so the reverse direction
                // is never requested.
                throw new NotSupportedException();
            }

            #endregion
        }

        #endregion
    }


    /// <summary>
    /// Looks up a Style by resource key and returns a new Icon that uses it, so each use in markup
    /// yields a separate Icon instance.
    /// </summary>
    public class IconExtension : System.Windows.Markup.MarkupExtension
    {
        [System.Windows.Markup.ConstructorArgument("resourceKey")]
        public object ResourceKey { get; set; }

        public IconExtension(object resourceKey)
        {
            this.ResourceKey = resourceKey;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The static resource must be a Style, and any other resource type fails this cast.
            var baseStyle = (Style)new System.Windows.StaticResourceExtension(ResourceKey)
                .ProvideValue(serviceProvider);

            return new Icon
            {
                Style = baseStyle,
            };
        }
    }
}
