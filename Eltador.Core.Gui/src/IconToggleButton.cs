/*
 * Works like IconButton but on a ToggleButton. Its content may only be an Icon, its default style
 * is keyed by this type, and its Role property is the one registered on ButtonThemes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Eltador.Core.Gui
{
    public class IconToggleButton : ToggleButton
    {
        public static readonly DependencyProperty RoleProperty = ButtonThemes.RoleProperty.AddOwner(typeof(IconToggleButton));

        static IconToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IconToggleButton),
                                                     new FrameworkPropertyMetadata(typeof(IconToggleButton)));
            ContentProperty.OverrideMetadata(typeof(IconToggleButton), new FrameworkPropertyMetadata(null, CoerceContent));
        }

        private static object CoerceContent(DependencyObject d, object baseValue)
        {
            // Null passes so the content can be cleared. Any non-Icon value, such as a plain
            // string, throws when assigned.
            if (baseValue == null || baseValue is Icon) return baseValue;

            throw new InvalidOperationException("IconToggleButton only supports Icon objects as its content.");
        }

        public ButtonRole Role
        {
            get { return (ButtonRole)GetValue(RoleProperty); }
            set { SetValue(RoleProperty, value); }
        }
    }
}
