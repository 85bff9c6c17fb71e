/*
 * Turns one BIM attribute value and unit into display strings. The short value rounds doubles to
 * at most two decimals and shows small positives as "< 0.01", while a long value with full
 * precision plus the unit is kept only when it differs from the short one.
 */
using Eltador.Cad.Bim;
using System.Linq;

namespace Eltador.Gui.Bim
{
    public class BimProperty : IBimDetail
    {
        public string DisplayName { get; }
        public string DisplayValue { get; }
        public string LongDisplayValue { get; }
        public string DisplayUnit { get; }

        public BimProperty(string displayName, object value, BimInfoUnit unit)
        {
            string displayUnit = BimInfoUnitConverter.ConvertToDisplayUnit(unit);

            DisplayName = displayName;
            DisplayValue = FormatDisplayValue(value);

            // Compares against the unitless long form. E.g. 3.14159 with unit "mm": short "3.14"
            // differs from "3.14159", so LongDisplayValue is "3.14159 mm"; for 2.5 both are "2.5"
            // and it stays null; for null, "" differs from null, so it is just the unit, or null
            // if the unit is blank.
            if (DisplayValue != FormatLongDisplayValue(value))
                LongDisplayValue = FormatLongDisplayValue(value, displayUnit);

            DisplayUnit = displayUnit;
        }

        private string FormatDisplayValue(object value)
        {
            if (value == null)
                return string.Empty;

            if (value is double valueAsDouble)
            {
                // E.g. 0.004 gives "< 0.01", while 0 gives "0".
                if (valueAsDouble > 0 && valueAsDouble < .01)
                    return "< 0.01";

                return valueAsDouble.ToString("0.##");
            }

            return value.ToString();
        }

        private string FormatLongDisplayValue(object value, string displayUnit)
        {
            // Drops blank parts so a missing value or unit leaves no stray space; null when both
            // are blank.
            var components = new string[] { FormatLongDisplayValue(value), displayUnit }.Where(s => !string.IsNullOrWhiteSpace(s));
            string result = string.Join(" ", components);
            return string.IsNullOrEmpty(result) ? null : result;
        }

        private string FormatLongDisplayValue(object value)
        {
            if (value is double valueAsDouble)
            {
                // Each '#' is an optional decimal place, so the long form keeps the digits the
                // short format rounds off.
                int VISA_EXCEL_MAX_DECIMAL_DISPLAY = 339; 
                return valueAsDouble.ToString($"0.{new string('#', VISA_EXCEL_MAX_DECIMAL_DISPLAY)}"); 
            }

            if (value == null)
            {
                return null;
            }

            return value.ToString();
        }
    }
}
