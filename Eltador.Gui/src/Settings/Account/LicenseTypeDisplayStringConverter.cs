/*
 * Maps a LicenseType to a localized display name for WPF bindings. Offline and GracePeriod share
 * one name, Undefined shows its enum name, and values outside these cases throw.
 */
using Eltador.License.Dto;
using Eltador.Localization;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Eltador.Gui.Settings.Account
{
	using Licensing = Eltador.Localization.Licensing;

	/// <summary>Converts the license type into a  display string.</summary>
	public class LicenseTypeDisplayStringConverter : IValueConverter
	{
		/// <summary>
		/// One shared instance, so XAML can use it without declaring a resource.
		/// </summary>
		public static LicenseTypeDisplayStringConverter Instance { get; } = new LicenseTypeDisplayStringConverter();

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null or any non-LicenseType value converts to null instead of throwing.
			if (value is not LicenseType licenseType)
			{
				return null;
			}

			return Convert(licenseType);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		public static string Convert(LicenseType licenseType)
		{
			// For example, GracePeriod maps to the same offline name as Offline.
			return licenseType switch
			{
				LicenseType.Fixed => Licensing.LicenseStatus_FixedType_Name,
				LicenseType.Floating => Licensing.LicenseStatus_FloatingType_Name,
				LicenseType.Trial => Licensing.LicenseStatus_TrialType_Name,
				LicenseType.Offline or LicenseType.GracePeriod => Licensing.LicenseStatus_OfflineType_Name,
				LicenseType.Undefined => LicenseType.Undefined.ToString(),
				_ => throw new NotImplementedException(),
			};
		}
	}
}
