/*
 * Restricts Button content to an Icon and reuses ButtonThemes' Role property. The static
 * constructor keys the default style lookup to this type and installs a coercion that rejects
 * other content.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Core.Gui
{
    public class IconButton : Button
    {
        public static readonly DependencyProperty RoleProperty = ButtonThemes.RoleProperty.AddOwner(typeof(IconButton));

        static IconButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IconButton), new FrameworkPropertyMetadata(typeof(IconButton)));
            ContentProperty.OverrideMetadata(typeof(IconButton), new FrameworkPropertyMetadata(null, CoerceContent));
        }

        private static object CoerceContent(DependencyObject d, object baseValue)
        {
            // Null passes so the content can be cleared. Anything that is not an Icon throws when
            // assigned.
            if (baseValue == null || baseValue is Icon) return baseValue;

            throw new InvalidOperationException("IconButton only supports Icon objects as its content.");
        }

        public ButtonRole Role
        {
            get { return (ButtonRole)GetValue(RoleProperty); }
            set { SetValue(RoleProperty, value); }
        }
    }
}
