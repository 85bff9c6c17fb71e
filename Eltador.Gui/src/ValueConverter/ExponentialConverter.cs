/*
 * Maps a value through the exponent-th root while keeping its sign, and ConvertBack raises it to
 * the exponent again. The binding parameter supplies the exponent and defaults to 1, which leaves
 * values unchanged. Both directions read the parameter and the value through
 * NumericTypeConverter.GetDoubleFromNumeric with the binding culture.
 */
using System;
using System.Windows.Data;

namespace Eltador.Gui.ValueConverter
{
    public class ExponentialConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only double targets are accepted in this direction.
            if (targetType != typeof(double))
            {
                throw new NotSupportedException();
            }

            if (parameter == null)
            {
                parameter = 1.0;
            }

            double exponent = NumericTypeConverter.GetDoubleFromNumeric(parameter, culture);
            double dValue = NumericTypeConverter.GetDoubleFromNumeric(value, culture);
            // The root is taken of the absolute value and the sign is then restored, which keeps
            // negative inputs from giving NaN. For example, with exponent 2, -9 becomes -3.
            double result = Math.Pow(Math.Abs(dValue), 1.0 / exponent) * Math.Sign(dValue);
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Inverse of Convert, raising to the exponent; with exponent 2, 3 becomes 9. A null
            // parameter is defaulted to 1 here, as in Convert.
            if (parameter == null)
            {
                parameter = 1.0;
            }

            double exponent = NumericTypeConverter.GetDoubleFromNumeric(parameter, culture);
            double dValue = NumericTypeConverter.GetDoubleFromNumeric(value, culture);
            double result = Math.Pow(Math.Abs(dValue), exponent) * Math.Sign(dValue);

            // Only float and double targets are accepted, and float results are narrowed from the
            // double.
            if (targetType == typeof(float))
            {
                return (float)result;
            }
            else if (targetType == typeof(double))
            {
                return result;
            }

            throw new NotSupportedException();
        }
    }
}
