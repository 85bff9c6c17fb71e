using System;

namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// Bundles the raw data obtained for a single Heliodon since the Sollavex API
    /// requires several calls to gather all the required data individually.
    /// </summary>
    /// <param name="Id">
    /// The index/ID of this Heliodon that can be used in API calls.
    /// </param>
    /// <param name="Name">
    /// The name of this heliodon as seen / to be entered in Sollavex.
    /// </param>
    /// <param name="IsActive">
    /// Indicates whether this Heliodon is active in the current document.
    /// </param>
    /// <param name="Month">
    /// The sun's current month of the year.
    /// </param>
    /// <param name="Day">
    /// The sun's current day of the month.
    /// </param>
    /// <param name="Time">
    /// The sun's current time of day in hh:mm format.
    /// </param>
    /// <param name="IsDaylightSavings">
    /// Indicates whether daylight savings are enabled for this Heliodon.
    /// </param>
    /// <param name="Longitude">
    /// The longitude as set in the Heliodon Control Panel.
    /// </param>
    /// <param name="IsNorth">
    /// Indicates whether the Latitude as set in the Heliodon Control Panel
    /// is positive or negative (i.e. N or S).
    /// </param>
    /// <param name="Latitude">
    /// The latitude as set in the Heliodon Control Panel.
    /// </param>
    /// <param name="IsEast">
    /// Indicates whether the Longitude as set in the Heliodon Control Panel
    /// is positive or negative (i.e. E or W).
    /// </param>
    /// <param name="NorthAngle">
    /// The North Angle as set in the Heliodon Control Panel.
    /// </param>
    /// <param name="TimeZone">
    /// The timezone as Sollavex interprets from longitude and latitude.
    /// </param>
    public record RawHeliodon(int Id,
        string Name,
        bool IsActive,
        int Month,
        int Day,
        string Time,
        bool IsDaylightSavings,
        double Latitude,
        bool IsNorth,
        double Longitude,
        bool IsEast,
        GlmSharp.dmat4 NorthAngle,
        string TimeZone);

    /// <summary>
    /// Bundles the evaluated heliodon data by providing properties that hold
    /// already converted data such as timezoned <see cref="DateTimeOffset"/>
    /// as opposed to basic type month/day/time values and signed longitude/latitude
    /// against cardinal direction booleans.
    /// </summary>
    /// <param name="Id">
    /// The index/ID of this Heliodon that can be used in API calls.
    /// </param>
    /// <param name="Name">
    /// The name of this heliodon as seen / to be entered in Sollavex.
    /// </param>
    /// <param name="IsActive">
    /// Indicates whether this Heliodon is active in the current document.
    /// </param>
    /// <param name="LocalTime">
    /// The local time this Heliodon is set to.
    /// </param>
    /// <param name="Longitude">
    /// The longitude of this Heliodon in degrees with + for east and - for west.
    /// </param>
    /// <param name="Latitude">
    /// The latitude of this Heliodon in degrees with + for north and - for south.
    /// </param>
    /// <param name="NorthAngle">
    /// The angle in degrees to align the conceptual north in SollaVex with
    /// true geographic north.
    /// </param>
    public record Heliodon(int Id,
        string Name,
        bool IsActive,
        DateTimeOffset LocalTime,
        double Longitude,
        double Latitude,
        double NorthAngle);
}
