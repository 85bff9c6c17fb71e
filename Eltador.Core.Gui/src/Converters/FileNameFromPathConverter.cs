/*
 * Shows only the last segment of a bound path string, as one-way display text, and maps a null or
 * blank value to null in both directions. Convert first tries Path.GetFileName. If that throws
 * ArgumentException, it cuts after the last directory or volume separator instead. Values that are
 * not strings, or a target type other than string, return UnsetValue so the binding uses its
 * fallback.
 */
using System;
using System.Globalization;
using System.IO;

namespace Eltador.Core.Gui.Converters
{
	public class FileNameFromPathConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			if ((value is null) || ((value is string s) && string.IsNullOrWhiteSpace(s)))
			{
				return null;
			}

			if (!(value is string path && targetType == typeof(string)))
			{
				return System.Windows.DependencyProperty.UnsetValue;
			}

			try
			{
				return Path.GetFileName(path);
			}
			catch (ArgumentException)
			{
				// Example: for "dir\a|b" the last separator is at index 3, so "a|b" is returned;
				// with no separator the whole string is returned.
				int lastIndex = path.LastIndexOfAny(new char[]
				{
						Path.DirectorySeparatorChar,
						Path.AltDirectorySeparatorChar,
						Path.VolumeSeparatorChar
				});

				if (lastIndex >= 0)
				{
					return path.Substring(lastIndex + 1);
				}
				return path;
			}
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
		{
			if ((value is null) || ((value is string s) && string.IsNullOrWhiteSpace(s)))
			{
				return null;
			}
			return System.Windows.DependencyProperty.UnsetValue;
		}
	}
}
