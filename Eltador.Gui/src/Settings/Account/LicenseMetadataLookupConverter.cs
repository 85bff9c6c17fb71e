using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Eltador.Gui.Settings.Account
{
	/// <summary>Converts a collection of <see cref="KeyValuePair{TKey, TValue}"/>s to the value belonging to the specified key.</summary>
	public class LicenseMetadataLookupConverter : IValueConverter
	{
		public static LicenseMetadataLookupConverter Instance { get; } = new LicenseMetadataLookupConverter();

		/// <param name="parameter">The key of the value to return as the converted license property.</param>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Without a string key the target keeps its fallback or default value.
			if (parameter is not string key)
			{
				return DependencyProperty.UnsetValue;
			}

			// A missing key, or a non-collection value, gives UnsetValue; a present key with a
			// null value gives UnsetValue too.
			var result = (value as IEnumerable<KeyValuePair<string, string>>)?.FirstOrDefault(kvp => kvp.Key == key).Value
				?? DependencyProperty.UnsetValue;

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
