using System;
using System.Globalization;

namespace Eltador.Gui.ValueConverter
{
    /// <summary>
    /// Reads a number given as any numeric type or as text in the given culture.
    /// </summary>
    public static class NumericTypeConverter
    {
        /// <summary>
        /// Throws for null, for text that is no number and for values that are not numeric.
        /// </summary>
        public static double GetDoubleFromNumeric(object value, CultureInfo culture)
        {
            switch (value)
            {
                case null:
                    throw new ArgumentNullException(nameof(value));
                case string text:
                    return double.Parse(text, NumberStyles.Float | NumberStyles.AllowThousands, culture ?? CultureInfo.CurrentCulture);
                case IConvertible convertible when !(value is bool) && !(value is char) && !(value is DateTime):
                    return convertible.ToDouble(culture ?? CultureInfo.CurrentCulture);
                default:
                    throw new ArgumentException($"{value.GetType()} is not a numeric type.", nameof(value));
            }
        }
    }
}
