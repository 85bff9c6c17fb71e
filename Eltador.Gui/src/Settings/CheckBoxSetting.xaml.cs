/*
 * Declares two object-typed dependency properties, Setting and CheckboxContent, both defaulting to
 * null, for the control's XAML markup to bind to; the constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Eltador.Gui.Settings
{
    public partial class CheckBoxSetting
    {
        public CheckBoxSetting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Typed as object, so the property system accepts any value here, not just a bool.
        /// </summary>
        public static readonly DependencyProperty SettingProperty = DependencyProperty.Register("Setting",
            typeof(object), typeof(CheckBoxSetting), new PropertyMetadata(null));

        public object Setting
        {
            get => GetValue(SettingProperty);
            set => SetValue(SettingProperty, value);
        }

        public static readonly DependencyProperty CheckboxContentProperty = DependencyProperty.Register(
            "CheckboxContent",
            typeof(object), typeof(CheckBoxSetting), new PropertyMetadata(null));

        public object CheckboxContent
        {
            get => GetValue(CheckboxContentProperty);
            set => SetValue(CheckboxContentProperty, value);
        }
    }
}
