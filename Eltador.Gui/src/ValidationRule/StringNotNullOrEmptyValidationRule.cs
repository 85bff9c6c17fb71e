using System.Globalization;
using System.Windows.Controls;

namespace Eltador.Gui.ValidationRule
{
    /// <summary>
    /// Fails when the proposed text is null or empty once its outer spaces are trimmed.
    /// </summary>
    public class StringNotNullOrEmptyValidationRule : System.Windows.Controls.ValidationRule
    {
        public string NullOrEmptyMessage { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return string.IsNullOrEmpty(value?.ToString()?.Trim())
                ? new ValidationResult(false, NullOrEmptyMessage)
                : ValidationResult.ValidResult;
        }
    }
}
