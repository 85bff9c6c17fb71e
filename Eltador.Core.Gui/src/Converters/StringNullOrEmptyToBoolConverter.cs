/*
 * Yields true for null, for an empty string, and for any value that is not a string, because the
 * as-cast turns it into null. It is one-way, and Instance can be shared through x:Static.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Eltador.Core.Gui.Converters
{
	public class StringNullOrEmptyToBoolConverter : IValueConverter
	{
		public static StringNullOrEmptyToBoolConverter Instance { get; } = new StringNullOrEmptyToBoolConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return string.IsNullOrEmpty(value as string);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
