/*
 * Gives a control's height minus its top and bottom padding, so the binding source must be the
 * Control itself. As a MarkupExtension that returns itself, it can be created inline in XAML.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Eltador.Core.Gui.Converters
{
	public sealed class SquareCheckBoxConverter : MarkupExtension, IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var checkBox = (Control)value;
			// Example: Height 20 with padding 2 and 2 gives 16. An unset Height is NaN, so the
			// result is NaN.
			return checkBox.Height - (checkBox.Padding.Top + checkBox.Padding.Bottom);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return this;
		}
	}
}
