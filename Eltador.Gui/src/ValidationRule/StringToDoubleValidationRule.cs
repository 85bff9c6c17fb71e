/*
 * Validation rule that passes when the value's text parses as a double, otherwise returning a
 * localized error.
 */
using System.Globalization;
using System.Windows.Controls;
using Eltador.Localization;

namespace Eltador.Gui.ValidationRule
{
    public class StringToDoubleValidationRule : System.Windows.Controls.ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null fails because TryParse of null returns false; parsing ignores cultureInfo and
            // uses the current culture.
            return double.TryParse(value?.ToString(), out _)
                ? new ValidationResult(true, null)
                : new ValidationResult(false, GeneralSettings.Validation_DoubleError_Body);
        }
    }
}
