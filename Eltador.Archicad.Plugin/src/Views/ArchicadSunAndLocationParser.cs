/*
 * Translates sun settings between the host API's native SunAngleSettings and the Eltador
 * SunPosition types. Going out, ConvertToNativeSunSettings picks a builder by the concrete
 * SunPosition subtype, and UpdateProjectionInfoFromSunPosition copies the result into both
 * projection modes. Coming in, GetCurrentSunPosition reads the host's place and sun settings
 * through IHostApi. It returns either an explicit angle pair or a located, time-zoned instant.
 * Angles are degrees on the native side and radians on the Eltador side, and azimuths are mirrored
 * about π/2 between the two systems.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Archicad.Plugin.SiteLocations;
using Eltador.Cad.Views;

namespace Eltador.Archicad.Plugin.Views;

public class ArchicadSunAndLocationParser
{
    private readonly IHostApi _hostApi;

    public ArchicadSunAndLocationParser(IHostApi hostApi)
    {
        _hostApi = hostApi;
    }

    /// <summary>
    /// The same native settings go into both the perspective and the axonometric data, so the sun
    /// matches whichever projection the caller later applies. The struct is passed by ref, so the
    /// caller's own copy is changed.
    /// </summary>
    public static void UpdateProjectionInfoFromSunPosition(ref ProjectionInfoParams projection3DInfo, SunPosition sunPosition)
    {
        var nativeSunSettings = ConvertToNativeSunSettings(sunPosition);

        projection3DInfo.persp.sunAngSets = nativeSunSettings;
        projection3DInfo.axono.sunAngSets = nativeSunSettings;
    }

    /// <summary>
    /// Any subtype other than the two handled falls to the discard arm and throws
    /// ArgumentOutOfRangeException, and so does a null argument.
    /// </summary>
    public static SunAngleSettings ConvertToNativeSunSettings(SunPosition sunPosition)
    => sunPosition switch
    {
        PlaceAndTimeSunPosition placeAndTimePosition => CreateFrom(placeAndTimePosition),
        ExplicitSunPosition explicitPosition => CreateFrom(explicitPosition),
        _ => throw new ArgumentOutOfRangeException(nameof(sunPosition)),
    };

    private static SunAngleSettings CreateFrom(ExplicitSunPosition explicitPosition)
    => new()
    {
        sunPosOpt = API_SunAngleSettings_SunPositionOption.API_SunExplicitPositionOption,
        sunAzimuth = Calculator.RadianToDegree(
            // Convert back to Archicad's coordinate system, where 0 is "north" instead of Eltador's coordinate system where 0 is "east"
            ConvertToNativeAzimuth(explicitPosition.Azimuth)),
        sunAltitude = Calculator.RadianToDegree(explicitPosition.Altitude)
    };

    /// <summary>
    /// Only the wall-clock fields of LocalTime are copied, and summer time is written as 0; no
    /// place or offset is written here.
    /// </summary>
    private static SunAngleSettings CreateFrom(PlaceAndTimeSunPosition placeAndTimePosition)
    => new()
    {
        sunPosOpt = API_SunAngleSettings_SunPositionOption.API_SunTimeAndPlacePositionOption,
        year = (ushort)placeAndTimePosition.LocalTime.Year,
        month = (ushort)placeAndTimePosition.LocalTime.Month,
        day = (ushort)placeAndTimePosition.LocalTime.Day,
        hour = (ushort)placeAndTimePosition.LocalTime.Hour,
        minute = (ushort)placeAndTimePosition.LocalTime.Minute,
        second = (ushort)placeAndTimePosition.LocalTime.Second,
        summerTime = 0
    };

    /// <summary>
    /// Place settings are read before sun settings. A failing code from either call throws
    /// ArchicadInternalException naming that call.
    /// </summary>
    public SunPosition GetCurrentSunPosition()
    {
        var errCode = _hostApi.ACWAPI_Environment_GetPlaceSets(out var placeInfo);
        if (errCode != HostApiErrCode.NoError)
        {
            throw new ArchicadInternalException(errCode, nameof(IHostApi.ACWAPI_Environment_GetPlaceSets));
        }

        errCode = _hostApi.ACWAPI_Environment_GetSunAngleSets(out var sunAngleSettings);
        if (errCode != HostApiErrCode.NoError)
        {
            throw new ArchicadInternalException(errCode, nameof(IHostApi.ACWAPI_Environment_GetSunAngleSets));
        }

        if (sunAngleSettings.sunPosOpt == API_SunAngleSettings_SunPositionOption.API_SunExplicitPositionOption)
        {
            return new ExplicitSunPosition()
            {
                Altitude = Calculator.DegreeToRadian(sunAngleSettings.sunAltitude),
                Azimuth = ConvertFromNativeAzimuth(
                    Calculator.DegreeToRadian(sunAngleSettings.sunAzimuth)),
            };
        }

        // Example: a place timeZone of 60 minutes with summerTime set gives an offset of +02:00;
        // with summerTime 0 it stays +01:00. DateTimeOffset rejects an offset that isn't whole
        // minutes or exceeds ±14 hours.
        var timeZone = TimeSpan.FromMinutes(placeInfo.timeZone) +
            (sunAngleSettings.summerTime != 0 ? TimeSpan.FromHours(1) : TimeSpan.Zero);

        var localTimeWithoutZone = new DateTime(
            sunAngleSettings.year,
            sunAngleSettings.month,
            sunAngleSettings.day,
            sunAngleSettings.hour,
            sunAngleSettings.minute,
            sunAngleSettings.second);

        return new PlaceAndTimeSunPosition()
        {
            GeoLocation = ArchicadPlaceInfoConverter.ConvertToGeoLocation(placeInfo),
            LocalTime = new DateTimeOffset(localTimeWithoutZone, timeZone),
        };
    }

    /// <summary>
    /// π/2 − a is its own inverse, so both directions share one formula. For example, native
    /// azimuth 90° (π/2) becomes 0 here, and 0 here becomes native π/2 again.
    /// </summary>
    private static double ConvertFromNativeAzimuth(double azimuthRadians)
    {
        return Math.PI /2 - azimuthRadians;
    }

    private static double ConvertToNativeAzimuth(double azimuthRadians)
    {
        return Math.PI /2 - azimuthRadians;
    }
}
