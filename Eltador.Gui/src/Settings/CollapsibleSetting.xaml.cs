/*
 * Declares the ExpandCondition choices and a collapsible setting control with four dependency
 * properties: Header, Setting, ExpandCondition and AdditionalContent. The ContentProperty
 * attribute sends anything nested inside the element in XAML into AdditionalContent. The code here
 * only stores these values; the constructor loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Eltador.Gui.Settings
{
    /// <summary>
    /// Choices for the CollapsibleSetting.ExpandCondition property; this code only stores the
    /// chosen value and does not act on it.
    /// </summary>
    public enum ExpandCondition
    {
        No,
        WhenChecked,
        Always,
        WhenUnchecked
    }

    /// <summary>
    ///     Interaction logic for CollapsibleSetting.xaml
    /// </summary>
    [ContentProperty("AdditionalContent")]
    public partial class CollapsibleSetting
    {
        public CollapsibleSetting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is the target of the ContentProperty attribute, so child content written between
        /// the control's tags in XAML is assigned here.
        /// </summary>
        public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register(
            "AdditionalContent", typeof(object), typeof(CollapsibleSetting), new PropertyMetadata(null));

        public object AdditionalContent
        {
            get => GetValue(AdditionalContentProperty);
            set => SetValue(AdditionalContentProperty, value);
        }

        public static readonly DependencyProperty SettingProperty = DependencyProperty.Register("Setting",
            typeof(object), typeof(CollapsibleSetting), new PropertyMetadata(null));

        public object Setting
        {
            get => GetValue(SettingProperty);
            set => SetValue(SettingProperty, value);
        }

        /// <summary>
        /// Defaults to WhenChecked, not to the enum's first member No, so a control that never sets
        /// this property reads WhenChecked.
        /// </summary>
        public static readonly DependencyProperty ExpandConditionProperty = DependencyProperty.Register(
            "ExpandCondition",
            typeof(ExpandCondition), typeof(CollapsibleSetting), new PropertyMetadata(ExpandCondition.WhenChecked));

        public ExpandCondition ExpandCondition
        {
            get => (ExpandCondition)GetValue(ExpandConditionProperty);
            set => SetValue(ExpandConditionProperty, value);
        }

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header",
            typeof(object), typeof(CollapsibleSetting), new PropertyMetadata(null));

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }
    }
}
