/*
 * Defines a group box control with two object-typed dependency properties, Header and
 * AdditionalContent, both defaulting to null. The ContentProperty attribute sends anything nested
 * inside the element in XAML into AdditionalContent, while the header is set as an attribute. The
 * constructor only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Eltador.Gui.Settings
{
    /// <summary>
    ///     Interaction logic for SettingsGroupBox.xaml
    /// </summary>
    [ContentProperty("AdditionalContent")]
    public partial class SettingsGroupBox
    {
        public SettingsGroupBox()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header",
            typeof(object), typeof(SettingsGroupBox), new PropertyMetadata(null));

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>
        /// Target of the ContentProperty attribute, so the group's nested settings are assigned
        /// here.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register(
            "AdditionalContent", typeof(object), typeof(SettingsGroupBox), new PropertyMetadata(null));

        public object AdditionalContent
        {
            get => GetValue(AdditionalContentProperty);
            set => SetValue(AdditionalContentProperty, value);
        }
    }
}
