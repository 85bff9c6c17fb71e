using System;
using System.Text.RegularExpressions;
using GlmSharp;

namespace MaterialConversion
{
	internal static class SolarClock
	{

		#region Supporting Definitions

		/// <summary>
		/// Regular expression to extract the timezone offset from the sun info text.
		/// </summary>
		static readonly Regex TIMEZONE_REGEX = new Regex("([\\-+])([0-9]{2}):([0-9]{2})");

		/// <summary>
		/// Formats used for parsing the time from the sun-info text.
		/// </summary>
		static readonly string[] TIME_FORMATS = { @"hh\:mm", @"%h\:mm" };

		#endregion

		#region Public Methods

		/// <summary>
		/// Retrieve a sun position from the location data.
		/// </summary>
		/// <param name="remote">Location data.</param>
		/// <returns>Sun position, or null if the time is not valid.</returns>
		public static Location CreateSunPosition(LocationData remote)
		{
			// use the time of day as the broad filter for valid heliodon data

			DateTimeOffset? dateTime = GetDateTimeOffset(remote);
			// A null value means the time text or the time zone could not be read, and then no
			// location is built.
			if(dateTime.HasValue)
			{
				return CreateLocation(remote, dateTime.Value);
			}

			return null; // fail!
		}

		/// <summary>
		/// Retrieve a timezone offset in hours from sun info. This method is supposed to be robust against cases where the sun info is invalid or has
		/// no timezone information, returning something sane in those cases.
		/// </summary>
		/// <param name="timeZoneText">Timezone text.</param>
		/// <returns>Parsed timezone offset in hours.</returns>
		internal static double? ParseUtcOffsetHours(string timeZoneText)
		{
			if(timeZoneText == null)
			{
				return null;
			}

			Match match = TIMEZONE_REGEX.Match(timeZoneText);
			if(!match.Success)
			{
				// Text that is present but has no ±hh:mm offset falls back to UTC, while null text
				// gives null and fails the whole conversion.
				return 0; // actually invalid data; but default to GMT and thus this value
			}

			Group groupSign = match.Groups[1];
			Group groupHours = match.Groups[2];
			Group groupMinutes = match.Groups[3];

			int hours = int.Parse(groupHours.Value);
			int minutes = int.Parse(groupMinutes.Value);

			// Minutes are added before the sign is applied, so "-05:30" gives -5.5 and not -4.5.
			double hoursSigned = hours + minutes / 60.0;
			return groupSign.Value == "-" ? hoursSigned * -1.0 : hoursSigned;
		}

		/// <summary>
		/// Calculate the heading of a transform.
		/// </summary>
		/// <param name="rotation">Rotation.</param>
		/// <returns>Heading angle.</returns>
		internal static double ComputeHeading(mat4x3 rotation)
		{
			// Uses only the first column of the matrix, as atan2(m10, m00), which gives the
			// rotation angle around the up axis in radians within [-π, π].
			return Math.Atan2(rotation.m10, rotation.m00);
		}

		#endregion

		#region Implementation

		static DateTimeOffset? GetDateTimeOffset(LocationData remote)
		{
			DateTime? date = ParseTime(remote);
			double? offset = ParseUtcOffsetHours(remote.TimeZone);
			if(!date.HasValue || !offset.HasValue)
			{
				return null;
			}

			return new DateTimeOffset(date.Value, TimeSpan.FromHours(offset.Value));
		}

		static Location CreateLocation(LocationData remote, DateTimeOffset dateTime)
		{
			// get our data
			return new Location(remote.Latitude, remote.Longitude, dateTime, GetSignedLatitude(remote), GetSignedLongitude(remote), ComputeHeading(remote.Transform));
		}

		internal static double GetSignedLatitude(LocationData remote)
		{
			if(remote.NorthMappingString == "-")
			{
				return remote.NorthValue * -1.0;
			}

			return remote.NorthValue;
		}

		internal static double GetSignedLongitude(LocationData remote)
		{
			if(remote.AzimuthMappingString == "-")
			{
				return remote.AzimuthValue * -1.0;
			}

			return remote.AzimuthValue;
		}

		internal static DateTime? ParseTime(LocationData remote)
		{
			if(remote.SunInfoTime == null)
			{
				return null;
			}

			TimeSpan parsedDate;
			// Both formats have minutes and no seconds, so "9:30" and "09:30" parse but "9" does
			// not.
			if(!TimeSpan.TryParseExact(TextConverter(remote), TIME_FORMATS, System.Globalization.CultureInfo.InvariantCulture, out parsedDate)) //rule out garbage input
			{
				return null;
			}

			try
			{
				// The current year is used, because the location data holds only the month and
				// day. An invalid day, such as 31 in a 30-day month, makes DateTime throw, and
				// that becomes null here.
				return ModifyHourAndGetDate(DateTime.Now.Year, remote.SunInfoMonth, remote.SunInfoDay, parsedDate, MeridiemModifier(remote), remote.DaylightSavings);
			}
			catch(Exception)
			{
				return null;
			}
		}

		private static DateTime ModifyHourAndGetDate(int year, int month, int day, TimeSpan time, Meridiem modifier, bool subtract)
		{
			return TimeFromAMPMDaylight(new DateTime(year, month, day, ModifyHour(time.Hours, modifier), time.Minutes, 0), subtract);
		}

		private static DateTime TimeFromAMPMDaylight(DateTime date, bool subtract)
		{
			if(!subtract)
			{
				return date;
			}
			// When the flag is set, one hour is taken off the local time before it is paired with
			// the offset. At midnight this moves the date back to the previous day.
			return date.Subtract(TimeSpan.FromHours(1));
		}

		private static int ModifyHour(int time, Meridiem modifier)
		{
			switch(modifier)
			{
				case Meridiem.Am:
					// 12 AM becomes hour 0. Other AM hours are kept, so 9 AM stays 9.
					return time == 12 ? 0 : time;
				case Meridiem.Pm:
					// 12 PM stays 12, and 1 to 11 PM become 13 to 23. Text such as "13:00 PM"
					// would give 25, and the DateTime constructor then throws.
					return time == 12 ? time : time + 12;
				default:
					return time;
			}
		}

		private static string TextConverter(LocationData remote)
		{
			// Accepts "9.30 pm" as well as "9:30 PM", since the dots become colons and the marker
			// is removed before parsing.
			return remote.SunInfoTime.ToUpperInvariant().Replace('.', ':').Replace("AM", string.Empty).Replace("PM", string.Empty).Trim();
		}

		private static Meridiem MeridiemModifier(LocationData remote)
		{
			// AM is checked first, so text containing both markers is treated as AM.
			string time = remote.SunInfoTime.ToUpperInvariant();
			if(time.Contains("AM"))
			{
				return Meridiem.Am;
			}
			if(time.Contains("PM"))
			{
				return Meridiem.Pm;
			}
			return Meridiem.None;
		}
		#endregion

		#region - Enums
		/// <summary>
		/// Modifier to convert string to time.
		/// </summary>
		private enum Meridiem
		{
			None = 0,
			Am = 1,
			Pm = 2
		}
		#endregion

	}
}
