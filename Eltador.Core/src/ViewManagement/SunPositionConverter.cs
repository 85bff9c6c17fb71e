/*
 * Translates sun positions between the CAD view types and the renderer's settings and time data.
 * Towards the renderer, the concrete sun type chooses the result: an explicit sun carries its
 * altitude and azimuth over, and a place-and-time sun becomes a date plus a location whose
 * latitude and longitude are turned from radians into degrees. In the other direction, the
 * renderer's sun mode chooses the type, degrees go back to radians, and a sun vector is turned
 * into azimuth and altitude.
 */
using System;
using Eltador.Cad;
using Eltador.Cad.Views;
using Eltador.EltadorViews;
using Eltador.Renderer;
using Eltador.Screenshot;
using GlmSharp;

namespace Eltador.ViewManagement
{
    /// <summary>
    /// Converts sun data between the CAD view model and renderer settings; the renderer holds the
    /// place in degrees, the CAD view model in radians.
    /// </summary>
    public static class SunPositionConverter
    {
        /// <summary>
        /// Converts the sun-and-location part through the overload below, then sets FullTimeData
        /// from the view's sun override on that result.
        /// </summary>
        public static SunAndLocationSettings ToSunAndLocationSettings(ViewData viewData)
        {
            SunAndLocationSettings result = ToSunAndLocationSettings(viewData.SunAndLocation);
            result.FullTimeData = viewData.SunOverride;
            return result;
        }

        public static SunAndLocationSettings ToSunAndLocationSettings(SunPosition sunPosition)
        {
            switch (sunPosition)
            {
                case ExplicitSunPosition explicitSun:
                    // Explicit sun starts from the default settings, so location and time keep
                    // their default values.
                    SunAndLocationSettings settings = SunAndLocationSettings.Default;
                    settings.ExplicitSun = CreateExplicitSun(explicitSun);
                    return settings;

                case PlaceAndTimeSunPosition placeAndTimeSun:
                    // The local DateTime is stored without its offset; the offset survives only as
                    // TimeZone in the location.
                    return new SunAndLocationSettings
                    {
                        DateTime = placeAndTimeSun.LocalTime.DateTime,
                        Location = CreateProjectLocation(placeAndTimeSun),
                    };

                // An unknown or null sun position yields empty settings instead of throwing.
                default:
                    return new SunAndLocationSettings();
            }
        }

        private static RendererApi.ProjectLocation CreateProjectLocation(PlaceAndTimeSunPosition placeAndTimeSun)
        {
            // Latitude and longitude go from radians to degrees, NorthAngle is copied unchanged,
            // and TimeZone is the offset in hours, so an offset of +05:30 gives 5.5.
            return new RendererApi.ProjectLocation
            {
                Longitude = Calculator.RadianToDegree(placeAndTimeSun.GeoLocation.Longitude),
                Latitude = Calculator.RadianToDegree(placeAndTimeSun.GeoLocation.Latitude),
                NorthAngle = placeAndTimeSun.GeoLocation.NorthAngle,
                TimeZone = placeAndTimeSun.LocalTime.Offset.TotalHours
            };
        }

        private static RendererApi.ExplicitSunPosition CreateExplicitSun(ExplicitSunPosition explicitSun)
        {
            // Altitude and azimuth are copied with no unit conversion.
            return new RendererApi.ExplicitSunPosition()
            {
                Altitude = explicitSun.Altitude,
                Azimuth = explicitSun.Azimuth
            };
        }

        public static SunPosition FromTimeData(RendererApi.EltadorAPI.TimeData date)
        {
            switch (date.sunMode)
            {
                case RendererApi.EltadorAPI.SunMode.PlaceAndTime:
                    // The date starts at midnight with diffHoursToGMT as its offset, then hour is
                    // added as a span, so a fractional hour keeps its minutes: hour 14.5 with a
                    // difference of 2 gives 14:30 at +02:00. NorthAngle is set to 0 instead of
                    // being read from the time data.
                    return new PlaceAndTimeSunPosition
                    {
                        GeoLocation = new GeoLocation
                        {
                            Latitude = Calculator.DegreeToRadian(date.latitude),
                            Longitude = Calculator.DegreeToRadian(date.longitude),
                            NorthAngle = 0
                        },
                        LocalTime = new DateTimeOffset(
                            date.year, date.month, date.day, 0, 0, 0,
                            TimeSpan.FromHours(date.diffHoursToGMT))
                            + TimeSpan.FromHours(date.hour),
                    };

                case RendererApi.EltadorAPI.SunMode.Explicit:
                    // The sun vector is normalised first, so its length does not affect the
                    // angles.
                    var angles = SunSettingsConverter.ConvertToAzimuthAndAltitude(new dvec3(date.sunX, date.sunY, date.sunZ).Normalized, 0);

                    return new ExplicitSunPosition
                    {
                        Azimuth = angles.Azimuth,
                        Altitude = angles.Altitude,
                    };

                // Any other mode, Undefined included, throws instead of producing a sun position.
                default:
                    throw new ArgumentOutOfRangeException(nameof(date), "Invalid sun mode");
            }
        }
    }
}
