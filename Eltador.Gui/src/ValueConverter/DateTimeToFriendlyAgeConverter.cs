/*
 * Formats a past time as a localized relative age: just now, minutes, hours, one or two days, or a
 * number of days. From 30 days on it shows the short date instead. Both DateTimeOffset and
 * DateTime are accepted and moved to local time. Any other input returns UnsetValue, so the
 * binding falls back to its own default.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Eltador.Localization;

namespace Eltador.Gui.ValueConverter
{
    public class DateTimeToFriendlyAgeConverter : IValueConverter
    {
        public static DateTimeToFriendlyAgeConverter Instance { get; } = new DateTimeToFriendlyAgeConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // DateTime.ToLocalTime treats a value of Unspecified kind as UTC.
            DateTime? ageTime = value is DateTimeOffset dateTime ? dateTime.LocalDateTime : (value is DateTime localDateTime ? localDateTime.ToLocalTime() : null);

            if (!ageTime.HasValue)
            {
                return DependencyProperty.UnsetValue;
            }

            // A time in the future gives a negative span, which falls into the "just now" branch.
            TimeSpan span = DateTime.Now - ageTime.Value;

            // These are half-open ranges. For example, 90 minutes gives the minutes form with 90,
            // 5 hours gives the hours form, and 30 hours (1.25 days) gives the one-day text.
            if (span.TotalMinutes < 2)
            {
                return Miscellaneous.Age_JustNow_Name;
            }
            else if (span.TotalMinutes < 120)
            {
                return string.Format(Miscellaneous.Age_MinutesAgo_Name, Math.Round(span.TotalMinutes, 0));
            }
            else if (span.TotalHours < 24)
            {
                return string.Format(Miscellaneous.Age_HoursAgo_Name, Math.Round(span.TotalHours, 0));
            }
            else if (span.TotalDays < 2)
            {
                return Miscellaneous.Age_1DaysAgo_Name;
            }
            else if (span.TotalDays < 3)
            {
                return Miscellaneous.Age_2DaysAgo_Name;
            }
            else if (span.TotalDays < 30)
            {
                return string.Format(Miscellaneous.Age_DaysAgo_Name, Math.Round(span.TotalDays, 0));
            }
            else
            {
                // The "d" short-date pattern uses the current thread culture, not the culture
                // parameter.
                return ageTime.Value.ToString("d");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
