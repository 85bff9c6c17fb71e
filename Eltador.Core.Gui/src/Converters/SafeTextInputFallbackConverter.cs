/*
 * Passes values to the target unchanged. On the way back it replaces a null, empty or
 * whitespace-only string with the ConverterParameter, so clearing a text box stores that fallback.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Eltador.Core.Gui.Converters
{
	public class SafeTextInputFallbackConverter : IValueConverter
	{
		public static SafeTextInputFallbackConverter Instance { get; } = new SafeTextInputFallbackConverter();
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The cast throws InvalidCastException for a non-string value, while null passes and
			// yields the parameter.
			return string.IsNullOrWhiteSpace((string)value) ? parameter : value;
		}
	}
}
