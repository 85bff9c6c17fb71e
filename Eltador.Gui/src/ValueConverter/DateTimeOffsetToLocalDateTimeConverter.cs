/*
 * Converts between DateTimeOffset and local DateTime for bindings. Each direction returns a
 * nullable that stays null when the input is of another type.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Eltador.Gui.ValueConverter
{
    public class DateTimeOffsetToLocalDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime? result = default;

            if (value is DateTimeOffset dateTimeOffsetValue)
            {
                result = dateTimeOffsetValue.LocalDateTime;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTimeOffset? result = default;

            if (value is DateTime dateTimeValue)
            {
                // The offset comes from the local zone at that date, so daylight-saving changes
                // apply to each value.
                result = new DateTimeOffset(dateTimeValue, TimeZoneInfo.Local.GetUtcOffset(dateTimeValue));
            }

            return result;
        }
    }
}
