/*
 * A Button that accepts only an Image as content, which includes Icon since Icon derives from
 * Image. Overridden alignment metadata centers that content by default, and its default style is
 * keyed by this type.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Core.Gui
{
    public class ImageButton : Button
    {
        static ImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(typeof(ImageButton)));
            ContentProperty.OverrideMetadata(typeof(ImageButton), new FrameworkPropertyMetadata(null, OnCoerceContent));
            HorizontalContentAlignmentProperty.OverrideMetadata(typeof(ImageButton),
                                                         new FrameworkPropertyMetadata(HorizontalAlignment.Center));
            VerticalContentAlignmentProperty.OverrideMetadata(typeof(ImageButton),
                                                         new FrameworkPropertyMetadata(VerticalAlignment.Center));
        }

        private static object OnCoerceContent(DependencyObject d, object baseValue)
        {
            // Null passes, so the button can be left empty. A string or any other non-Image
            // content throws ArgumentException when assigned.
            if (baseValue != null && !(baseValue is Image))
                throw new ArgumentException("Content must be an image");

            return baseValue;
        }
    }
}
