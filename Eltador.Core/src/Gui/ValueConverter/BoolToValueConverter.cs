using System;
using System.Globalization;
using System.Windows.Data;

namespace Eltador.Gui.ValueConverter
{
	/// <summary>
	///		Converts a boolean into TrueValue or FalseValue, and one of those values back into the boolean.
	/// </summary>
	public class BoolToValueConverter<T> : IValueConverter
	{
		public T TrueValue { get; set; }

		public T FalseValue { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is true ? TrueValue : FalseValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Equals(value, TrueValue);
		}
	}
}
