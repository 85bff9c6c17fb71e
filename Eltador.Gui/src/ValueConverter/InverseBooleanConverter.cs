/*
 * Negates a bound bool in both directions; a null or non-bool value throws because of the cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Eltador.Gui.ValueConverter
{
    /// <summary>
    /// Negates a bool, both ways.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
    }
}
