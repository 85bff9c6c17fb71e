using System;
using System.Globalization;
using System.Windows.Data;

namespace Eltador.Gui.ValueConverter
{
    /// <summary>
    /// Maps an enumeration to a slider's position (the member's number) and back, rounding to the nearest member;
    /// asked for any other target type, it gives the member's name as the tick label.
    /// </summary>
    public class DefaultEnumConverter<T> : IValueConverter where T : struct, Enum
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(double))
            {
                return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Enum.ToObject(typeof(T), (int)Math.Round(System.Convert.ToDouble(value, CultureInfo.InvariantCulture)));
        }
    }
}
