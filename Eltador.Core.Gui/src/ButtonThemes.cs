using System.Windows;
using System.Windows.Media;
using WpfPrimitives = System.Windows.Controls.Primitives;

namespace Eltador.Core.Gui
{
    /// <summary>
    /// Provides attached properties for controlling the button theme.
    /// </summary>
    public static class ButtonThemes
    {
        /// <summary>
        /// Identifies the Role attached property
        /// </summary>
        public static readonly DependencyProperty RoleProperty =
            DependencyProperty.RegisterAttached(
                "Role",
                typeof(ButtonRole),
                typeof(ButtonThemes),
                new PropertyMetadata(ButtonRole.Secondary));

        /// <summary>
        /// Retrives the value of the Role property.
        /// </summary>
        /// <param name="obj">The button to retrive the value from.</param>
        /// <returns>The property value.</returns>
        public static ButtonRole GetRole(WpfPrimitives.ButtonBase obj) =>
            (ButtonRole) obj.GetValue(RoleProperty);

        /// <summary>
        /// Sets the value of the Role property.
        /// </summary>
        /// <param name="obj">The button to set the value on.</param>
        /// <param name="value">The value to set.</param>
        public static void SetRole(WpfPrimitives.ButtonBase obj, ButtonRole value) =>
            obj.SetValue(RoleProperty, value);

        /// <summary>
        /// Identifies the Highlight attached property
        /// </summary>
        public static readonly DependencyProperty HighlightProperty =
            DependencyProperty.RegisterAttached(
                "Highlight",
                typeof(Brush),
                typeof(ButtonThemes));

        /// <summary>
        /// Retrives the value of the Highlight property
        /// </summary>
        /// <param name="obj">The button to retrive the value from.</param>
        /// <returns>The value of the highlight property.</returns>
        public static Brush? GetHighlight(WpfPrimitives.ButtonBase obj) =>
            (Brush?) obj.GetValue(HighlightProperty);

        /// <summary>
        /// Sets the value of the Highlight property.
        /// </summary>
        /// <param name="obj">The button to set the value on.</param>
        /// <param name="value">The value to set.</param>
        public static void SetHighlight(WpfPrimitives.ButtonBase obj, Brush? value) =>
            obj.SetValue(HighlightProperty, value);
    }
}
