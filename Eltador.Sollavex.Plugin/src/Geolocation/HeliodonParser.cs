/*
 * Turns a RawHeliodon into a Heliodon. The time text, month, day and time zone become a
 * DateTimeOffset in the current year, latitude and longitude are signed by their hemisphere flags
 * before conversion, and the north angle is read from the heliodon's matrix. If either the time or
 * the zone cannot be read, Parse returns null instead of a Heliodon.
 */
using System.Globalization;
using System.Text.RegularExpressions;

using Eltador.Sollavex.Plugin.Models;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Geolocation;

public static class HeliodonParser
{
    /// <summary>
    /// Not anchored, so the offset may sit inside other text: "UTC-03:30" gives sign "-", hours 3
    /// and minutes 30.
    /// </summary>
    private static readonly Regex TimeZoneRegex = new(@"(?<sign>(\+|\-))?(?<hours>\d{1,2})\:(?<minutes>\d{2})");

    private static readonly string[] ValidTimeFormats = ["hh\\:mm", "h\\:mm"];

    public static Heliodon? Parse(RawHeliodon raw)
    {
        var time = TryGetLocalTime(raw);

        if (!time.HasValue)
        {
            return null;
        }
        
        var id = raw.Id;
        var name = raw.Name;
        var isActive = raw.IsActive;
        var timestamp = time.Value;
        var latitude = GetLatitude(raw);
        var longitude = GetLongitude(raw);
        var northAngle = GetNorthAngle(raw.NorthAngle);

        // Heliodon takes longitude before latitude.
        return new Heliodon(id, name, isActive, timestamp, longitude, latitude, northAngle);
    }

    private static DateTimeOffset? TryGetLocalTime(RawHeliodon raw)
    {
        var tmsp = TryGetTimeStamp(raw);
        var time = TryGetTimeZone(raw.TimeZone);

        if (tmsp is null || time is null)
        {
            return null;
        }
        
        return new DateTimeOffset(tmsp.Value, TimeSpan.FromHours(time.Value));
    }

    internal static double? TryGetTimeZone(string? value)
    {
        if (value is null)
        {
            return null;
        }

        var match = TimeZoneRegex.Match(value);

        if (!match.Success)
        {
            // A zone string with no hh:mm part is read as offset 0, not as a failure.
            return 0d;
        }

        var signGroup = match.Groups["sign"];
        var hoursGroup = match.Groups["hours"];
        var minutesGroup = match.Groups["minutes"];

        var hours = int.Parse(hoursGroup.Value);
        var minutes = int.Parse(minutesGroup.Value);
        var result = hours + minutes / 60d;

        // The sign applies to the whole value: -03:30 gives 3.5, which then becomes -3.5.
        return signGroup.Value == "-" ? result * -1 : result;
    }

    internal static double GetNorthAngle(dmat4 mat)
    {
        // Angle of the vector (m00, m10) in radians, between -π and π; for example m00 = 0 and m10
        // = 1 give π/2.
        return Math.Atan2(mat.m10, mat.m00);
    }

    internal static double GetLatitude(RawHeliodon raw)
    {
        // A southern latitude of 45 is negated to -45 before conversion; longitude below does the
        // same with IsEast.
        return Calculator.DegreeToRadian(raw.IsNorth ? raw.Latitude : raw.Latitude * -1);
    }

    internal static double GetLongitude(RawHeliodon raw)
    {
        return Calculator.DegreeToRadian(raw.IsEast ? raw.Longitude : raw.Longitude * -1);
    }

    internal static DateTime? TryGetTimeStamp(RawHeliodon raw)
    {
        if (string.IsNullOrEmpty(raw.Time))
        {
            return null;
        }

        if (!TimeSpan.TryParseExact(SanitizeTime(raw), ValidTimeFormats, CultureInfo.InvariantCulture,
                out var time))
        {
            return null;
        }

        try
        {
            // Uses the current year, so a day such as 29 February only parses in leap years; the
            // catch turns any out-of-range month, day or hour into null.
            return GetTimeStamp(DateTime.Now.Year, raw.Month, raw.Day, time, GetTimeMode(raw),
                raw.IsDaylightSavings);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static DateTime GetTimeStamp(int year, int month, int day, TimeSpan time, TimeMode timeMode,
        bool dayLightSavings)
    {
        return AdjustForDaylightSavings(new DateTime(year, month, day,
                GetHour(time.Hours, timeMode), time.Minutes, 0),
            dayLightSavings);
    }

    private static DateTime AdjustForDaylightSavings(DateTime dateTime, bool dayLightSavings)
    {
        if (!dayLightSavings)
        {
            return dateTime;
        }

        // Moves the clock back one hour and can cross midnight: 00:30 on 5 March becomes 23:30 on
        // 4 March.
        return dateTime.Subtract(TimeSpan.FromHours(1));
    }

    private static int GetHour(int hours, TimeMode timeMode)
    {
        switch (timeMode)
        {
            case TimeMode.AM when hours == 12:
                return 0;
            // 7 PM becomes 19 and 12 AM becomes 0; 12 PM and 24-hour times pass through unchanged.
            case TimeMode.PM when hours != 12:
                return hours + 12;
            default:
                return hours;
        }
    }

    private static string SanitizeTime(RawHeliodon raw)
    {
        // For example "7.30 pm" becomes "7:30", which the h\:mm format accepts.
        return raw.Time.ToUpperInvariant()
            .Replace('.', ':')
            .Replace("AM", string.Empty)
            .Replace("PM", string.Empty)
            .Trim();
    }

    private static TimeMode GetTimeMode(RawHeliodon raw)
    {
        var timeOfDay = raw.Time.ToUpperInvariant();

        if (timeOfDay.Contains(TimeMode.AM.ToString()))
        {
            return TimeMode.AM;
        }

        return timeOfDay.Contains(TimeMode.PM.ToString()) ? TimeMode.PM : TimeMode.TWENTY_FOUR;
    }

    private enum TimeMode
    {
        TWENTY_FOUR,

        AM,

        PM
    }
}
