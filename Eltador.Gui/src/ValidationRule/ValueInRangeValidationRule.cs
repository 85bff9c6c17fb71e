/*
 * Validation rule that converts Minimum, Maximum and the value to double and passes when the value
 * lies inside the inclusive range, otherwise returning a localized error that names both bounds
 * with UnitSymbol.
 */
using System.Globalization;
using System.Windows.Controls;
using Eltador.Gui.ValueConverter;
using Eltador.Localization;
using Eltador.ExtensionMethods;
using System;

namespace Eltador.Gui.ValidationRule
{
    public class ValueInRangeValidationRule : System.Windows.Controls.ValidationRule
    {
        public object? Minimum { get; set; }
        public object? Maximum { get; set; }
        public string? UnitSymbol { get; set; }

        public override ValidationResult Validate(object? value, CultureInfo cultureInfo)
        {
            double min;
            double max;

            try
            {
				min = NumericTypeConverter.GetDoubleFromNumeric(this.Minimum, cultureInfo);
                max = NumericTypeConverter.GetDoubleFromNumeric(this.Maximum, cultureInfo);
            }
            catch 
            {
                // Bounds that cannot be converted fail validation with no error content, before
                // the value is examined.
                return new ValidationResult(false, null);
            }
            
            // Each bound is formatted with the unit symbol appended, e.g. 0, 100 and "%" give "0%"
            // and "100%".
            string error = string.Format(Miscellaneous.Generic_ValueNotInRange_Error, $"{min}{UnitSymbol}", $"{max}{UnitSymbol}");
            double numeric;

            try
            {
                numeric = NumericTypeConverter.GetDoubleFromNumeric(value, cultureInfo);
            }
            catch
            {
                // A value that cannot be converted gets the same range error as one that is out of
                // range.
                return new ValidationResult(false, error);
            }

            // The value is in range when clamping leaves it unchanged, e.g. 150 with bounds 0 and
            // 100 clamps to 100, which differs, so it fails.
            var isInRange = numeric.Clamp(min, max).Equals(numeric);

            if (!isInRange)
            {
                return new ValidationResult(false, error);
            }

            return ValidationResult.ValidResult;
        }
    }
}
