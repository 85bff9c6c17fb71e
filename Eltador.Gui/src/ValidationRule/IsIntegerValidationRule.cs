/*
 * Validation rule that accepts empty input or text that int.Parse accepts, and otherwise reports
 * IsNotIntegerMessage, or the exception's message when that is unset.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Eltador.Gui.ValidationRule
{
    internal class IsIntegerValidationRule : System.Windows.Controls.ValidationRule
    {
        public string IsNotIntegerMessage { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var stringValue = value?.ToString();

            // Null and empty text pass, so a blank field is not flagged.
            if (string.IsNullOrEmpty(stringValue))
            {
                return ValidationResult.ValidResult;
            }

            try
            {
                // Parsing uses the current culture rather than cultureInfo; out-of-range text such
                // as "3000000000" throws OverflowException and fails like non-numeric text.
                int.Parse(stringValue);
                return ValidationResult.ValidResult;
            }

            catch (System.Exception e)
            {
                return new ValidationResult(false, this.IsNotIntegerMessage ?? e.Message);
            }
        }

        /// <summary>
        /// The binding-aware overload lets DependencyProperty.UnsetValue pass instead of validating
        /// its ToString text.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo, BindingExpressionBase owner)
        {
            if (value != DependencyProperty.UnsetValue)
            {
                return this.Validate(value, cultureInfo);
            }

            return ValidationResult.ValidResult;
        }
    }
}
