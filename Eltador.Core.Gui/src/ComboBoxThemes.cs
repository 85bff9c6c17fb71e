using System.Windows;
using WpfControls = System.Windows.Controls;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// Provides attached properties for controlling combo box visual styling.
    /// </summary>
    public static class ComboBoxThemes
    {
        /// <summary>
        /// Identifies the HideDropDownArrow attached property
        /// </summary>
        public static readonly DependencyProperty HideDropDownArrowProperty =
            DependencyProperty.RegisterAttached(
                "HideDropDownArrow",
                typeof(bool),
                typeof(ComboBoxThemes),
                new PropertyMetadata(false));

        /// <summary>
        /// Retrieves the value of the HideDropDownArrow property.
        /// </summary>
        /// <param name="comboBox">The combobox to retrieve the value from.</param>
        /// <returns>True if the drop down arrow is supposed to be hidden, false otherwise.</returns>
        public static bool GetHideDropDownArrow(WpfControls.ComboBox comboBox) =>
            (bool)comboBox.GetValue(HideDropDownArrowProperty);

        /// <summary>
        /// Sets the value of the HideDropDownArrow property.
        /// </summary>
        /// <param name="comboBox">The combobox to set the value on.</param>
        /// <param name="value">The value to set.</param>
        public static void SetHideDropDownArrow(WpfControls.ComboBox comboBox, bool value) =>
            comboBox.SetValue(HideDropDownArrowProperty, value);
    }
}
