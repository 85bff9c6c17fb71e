/*
 * A ToggleButton that adds an Orientation property, typed as FlowDirection and left-to-right by
 * default, and overrides its default style key so the theme supplies an InputToggle style rather
 * than the ToggleButton one.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Eltador.Core.Gui
{
    public class InputToggle : ToggleButton
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(FlowDirection), typeof(InputToggle),
                                                                                                    new PropertyMetadata(FlowDirection.LeftToRight));

        public FlowDirection Orientation
        {
            get { return (FlowDirection) GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        static InputToggle()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InputToggle), new FrameworkPropertyMetadata(typeof(InputToggle)));
        }
    }
}
