/*
 * Turns Revit site and sun-and-shadow settings into sun positions for export. A site location
 * yields a place-and-time position whose time only carries the time zone offset. Shadow settings
 * yield an explicit azimuth and altitude for lighting studies, or else a place-and-time position
 * from their longitude, latitude and active frame time. Both forms take the true north offset of
 * the active project location.
 */
using System;
using Autodesk.Revit.DB;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.SiteLocations;
using Eltador.Revit.Plugin.UnitConversion;

namespace Eltador.Revit.Plugin.Export
{
    public class SunAndLocationParser
    {
        private readonly ModelLocationParser _modelLocationParser;

        public SunAndLocationParser(ModelLocationParser modelLocationParser)
        {
            _modelLocationParser = modelLocationParser;
        }

        /// <summary>
        /// TimeZone is in hours, so -5 gives a -05:00 offset on DateTime.MinValue, which only
        /// carries that offset.
        /// </summary>
        public SunPosition Parse(SiteLocation siteLocation) => new PlaceAndTimeSunPosition
        {
            GeoLocation = _modelLocationParser.Parse(siteLocation),
            LocalTime = new DateTimeOffset(DateTime.MinValue, TimeSpan.FromHours(siteLocation.TimeZone))
        };

        public SunPosition Parse(SunAndShadowSettings settings)
        {
            if (settings != null)
            {
                float trueNorthAngleOffset = _modelLocationParser.GetTrueNorthAngleOffset(settings.Document.ActiveProjectLocation);
                // Lighting studies give the sun by angle; the azimuth is shifted by the true north
                // offset.
                if (settings.SunAndShadowType == SunAndShadowType.Lighting)
                {
                    return new ExplicitSunPosition
                    {
                        Azimuth = settings.Azimuth + trueNorthAngleOffset,
                        Altitude = settings.Altitude
                    };
                }

                // Frame time ticks are read as UTC, then shifted by TimeZone plus one hour when
                // DST is used, so time zone 1 with DST gives +02:00.
                return new PlaceAndTimeSunPosition
                {
                    GeoLocation = new Cad.GeoLocation
                    {
                        Longitude = settings.Longitude,
                        Latitude = settings.Latitude,
                        NorthAngle = trueNorthAngleOffset
                    },
                    LocalTime = new DateTimeOffset(settings.ActiveFrameTime.Ticks, TimeSpan.Zero).ToOffset(TimeSpan.FromHours(settings.TimeZone + (settings.UsesDST ? 1 : 0)))
                };
            }

            return null;
        }

        /// <summary>
        /// Starts from +Y, rotates about X by settings.Altitude, then about Z by 2π minus
        /// settings.Azimuth and the offset.
        /// </summary>
        public XYZ GetSunDirection(SunAndShadowSettings settings, float trueNorthAngleOffset)
        {
            XYZ initialSunDir = XYZ.BasisY;
            double azimuth = settings.Altitude;
            XYZ azimuthSunDir = Transform.CreateRotation(XYZ.BasisX, azimuth).OfVector(initialSunDir);
            double altitude = settings.Azimuth;
            double fullRotation = 2 * Math.PI;
            double rotation = fullRotation - altitude - trueNorthAngleOffset;
            return Transform.CreateRotation(XYZ.BasisZ, rotation).OfVector(azimuthSunDir);
        }
    }
}
