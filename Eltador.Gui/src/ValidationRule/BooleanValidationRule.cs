/*
 * Validation rule that passes only when the value is a bool equal to ValidValue.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Eltador.Gui.ValidationRule
{
    public class BooleanValidationRule : System.Windows.Controls.ValidationRule
    {
        public bool? ValidValue { get; set; }
        public object ErrorContent { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Non-bool values fail, and a null ValidValue never matches, because comparing a bool
            // with a null bool? yields false.
            if (value is bool val && (val == ValidValue))
            {
                return ValidationResult.ValidResult;
            }

            return new ValidationResult(false, this.ErrorContent);
        }
    }
}
