/*
 * Converts sun settings between Eltador's SunPosition types and Archicad's SunAngleSettings.
 * Outbound, an explicit position becomes azimuth and altitude in degrees and a place-and-time
 * position becomes date and time fields, written into both the perspective and axonometric parts
 * of a projection. Inbound, GetCurrentSunPosition reads the place and sun settings from the host
 * and builds the matching SunPosition, so its result can be fed back through
 * ConvertToNativeSunSettings.
 */
using Eltador.Archicad.Plugin.Exceptions;
using Eltador.Archicad.Plugin.SiteLocations;

namespace Eltador.Archicad.Plugin
{
    public class ArchicadSunAndLocationParser
    {
        public ArchicadSunAndLocationParser(IHostApi hostApi)
        {
            _hostApi = hostApi;
        }

        public static void UpdateProjectionInfoFromSunPosition(ref ProjectionInfoParams projection3DInfo, SunPosition sunPosition)
        {
            var sunAngleSettings = ConvertToNativeSunSettings(sunPosition);
            // Both projection kinds get the same settings so the sun is right whichever mode
            // isPersp selects.
            projection3DInfo.persp.sunAngSets = sunAngleSettings;
            projection3DInfo.axono.sunAngSets = sunAngleSettings;
        }


        public static SunAngleSettings ConvertToNativeSunSettings(SunPosition sunPosition)
        {
            SunAngleSettings sunAngleSettings;

            switch (sunPosition)
            {
                case PlaceAndTimeSunPosition placeAndTimePosition:
                    sunAngleSettings = CreateFrom(placeAndTimePosition);
                    break;
            
                case ExplicitSunPosition explicitPosition:
                    sunAngleSettings = CreateFrom(explicitPosition);
                    break;

                // Reached for any other subtype and for null, since type patterns never match
                // null.
                default:
                    // ReSharper disable once NotResolvedInText
                    throw new ArgumentOutOfRangeException("sunPosition");
            }

            return sunAngleSettings;
        }

        private static SunAngleSettings CreateFrom(ExplicitSunPosition explicitPosition)
        {
            const API_SunAngleSettings_SunPositionOption explicitPositionOption =
                API_SunAngleSettings_SunPositionOption.API_ExplicitSunPositionOption;

            // Example: an Eltador azimuth of 0 becomes π/2, i.e. 90 degrees native; altitude only
            // changes units.
            return new SunAngleSettings
            {
                sunPosOpt = explicitPositionOption,
                sunAzimuth = Calculator.RadianToDegree(ConvertToNativeAzimuth(explicitPosition.Azimuth)),
                sunAltitude = Calculator.RadianToDegree(explicitPosition.Altitude)
            };
        }

        private static SunAngleSettings CreateFrom(PlaceAndTimeSunPosition placeAndTimePosition)
        {           
            // Only the date and time fields are filled; the GeoLocation and the offset of
            // LocalTime aren't written, and each field is cast to ushort as is.
            return new SunAngleSettings
                   {
                       sunPosOpt = API_SunAngleSettings_SunPositionOption.API_SunDateTimeOption,
                       year = (ushort) placeAndTimePosition.LocalTime.Year,
                       month = (ushort) placeAndTimePosition.LocalTime.Month,
                       day = (ushort) placeAndTimePosition.LocalTime.Day,
                       hour = (ushort) placeAndTimePosition.LocalTime.Hour,
                       minute = (ushort) placeAndTimePosition.LocalTime.Minute,
                       second = (ushort) placeAndTimePosition.LocalTime.Second,

                       // For now don't apply any local time offsets as we are only called from the "asset control"
                       // dialogs which are only interested in syncing with the current sun position.

                       summerTime = 0,
                   };
        }

        public SunPosition GetCurrentSunPosition()
        {
            // Get the place settings.
            HostApiErrCode errCode = _hostApi.ACWAPI_Environment_GetPlaceSets(out API_PlaceInfo placeInfo);
            // Either host failure throws ArchicadInternalException naming the failing call, so no
            // partial position is returned.
            if (errCode != HostApiErrCode.NoError)
            {
                throw new ArchicadInternalException(errCode, nameof(IHostApi.ACWAPI_Environment_GetPlaceSets));
            }

            // Get the sun angle settings.
            errCode = _hostApi.ACWAPI_Environment_GetSunAngleSets(out SunAngleSettings sunAngSets);
            if (errCode != HostApiErrCode.NoError)
            {
                throw new ArchicadInternalException(errCode, nameof(IHostApi.ACWAPI_Environment_GetSunAngleSets));
            }

            switch (sunAngSets.sunPosOpt)
            {
                case API_SunAngleSettings_SunPositionOption.API_ExplicitSunPositionOption:
                    return new ExplicitSunPosition
                    {
                        Altitude = Calculator.DegreeToRadian(sunAngSets.sunAltitude),
                        Azimuth = ConvertFromNativeAzimuth(Calculator.DegreeToRadian(sunAngSets.sunAzimuth))
                    };

                // Every option other than the explicit one is read as a date and time.
                default:
                    // The offset is the place's time zone in minutes plus one hour when summer
                    // time is set, e.g. timeZone 60 with summerTime 1 gives +02:00.
                    var utcOffset = TimeSpan.FromMinutes(placeInfo.timeZone) + (sunAngSets.summerTime != 0 ? TimeSpan.FromHours(1) : TimeSpan.Zero);

                    // DateTime throws ArgumentOutOfRangeException if the stored fields don't form
                    // a valid date and time.
                    var localTime = new DateTime(
                        (int) sunAngSets.year,
                        (int) sunAngSets.month,
                        (int) sunAngSets.day,
                        (int) sunAngSets.hour,
                        (int) sunAngSets.minute,
                        (int) sunAngSets.second);

                    return new PlaceAndTimeSunPosition
                    {
                        GeoLocation = ArchicadPlaceInfoConverter.ConvertToGeoLocation(placeInfo),
                        LocalTime = new DateTimeOffset(localTime, utcOffset)
                    };
            }
        }

        private static double ConvertFromNativeAzimuth(double azimuthRadians)
        {
            // Reflects about π/2 to get Eltador's azimuth: native π/2 gives 0, native 0 gives π/2.
            return Math.PI / 2 - azimuthRadians;
        }

        private static double ConvertToNativeAzimuth(double azimuthRadians)
        {
            // The same reflection as ConvertFromNativeAzimuth; it is its own inverse, so
            // converting there and back returns the input.
            return Math.PI / 2 - azimuthRadians;
        }

        private readonly IHostApi _hostApi;
    }
}
