/*
 * Defines a labeled setting control with three object-typed dependency properties, Label,
 * RightLabel and LabeledContent, all defaulting to null. The ContentProperty attribute sends
 * anything nested inside the element in XAML into LabeledContent, so markup can set the labels as
 * attributes and the wrapped setting as the element's body. The constructor only loads the XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Eltador.Gui.Settings
{
    /// <summary>
    ///     Interaction logic for LabeledSetting.xaml
    /// </summary>
    [ContentProperty("LabeledContent")]
    public partial class LabeledSetting
    {
        public LabeledSetting()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label",
            typeof(object), typeof(LabeledSetting), new PropertyMetadata(null));

        public object Label
        {
            get => GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        /// <summary>
        /// Separate from Label, so the control can carry a second, independent label value.
        /// </summary>
        public static readonly DependencyProperty RightLabelProperty = DependencyProperty.Register("RightLabel",
            typeof(object), typeof(LabeledSetting), new PropertyMetadata(null));

        public object RightLabel
        {
            get => GetValue(RightLabelProperty);
            set => SetValue(RightLabelProperty, value);
        }

        /// <summary>
        /// Target of the ContentProperty attribute; children written between the control's tags are
        /// assigned here.
        /// </summary>
        public static readonly DependencyProperty LabeledContentProperty = DependencyProperty.Register(
            "LabeledContent",
            typeof(object), typeof(LabeledSetting), new PropertyMetadata(null));

        public object LabeledContent
        {
            get => GetValue(LabeledContentProperty);
            set => SetValue(LabeledContentProperty, value);
        }
    }
}
