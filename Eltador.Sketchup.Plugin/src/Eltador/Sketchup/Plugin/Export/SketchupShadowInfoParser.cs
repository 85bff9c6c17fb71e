using System;
using Eltador.Cad;
using Eltador.Cad.Views;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export
{
    public class SketchupShadowInfoParser : ISketchupShadowInfoParser
    {
        public PlaceAndTimeSunPosition ParseSunPosition(IShadowInfo shadowInfo)
        {
            DateTime shadowTime = shadowInfo.ShadowTime;
            //  SU has historically always used "ShadowTimeZoneOffset" implying that themselves & our users misinterpret this - latest SU has corrected the ShadowInfo to use "UTCOffset" (the old name is still valid for compatibility)
            //  SU give us the offset of the ShadowInfo timezone in hours, e.g. UTCOffset is 1 in Prague in winter, however it is also 14 in Tonga in summer
            //  also note they round to the coarser "hour" granularity - Rhino has minute granularity but seems it may be wrong sometimes (negative zero bug etc.) - so to be safe just mimic Sketchup behavior
            double timeZoneOffset = shadowInfo.TimeZoneOffset;
            // Offsets above 14 hours are taken as the same zone written the other way round.
            // Example: 23 becomes -1 and the date moves back one day, so the result stays within
            // -12 to +14.
            if (timeZoneOffset > 14)
            {
                // The day is moved back along with the offset so the local time stays consistent
                // with the new offset.
                shadowTime -= TimeSpan.FromDays(1);
                timeZoneOffset -= 24;
            }

            return new PlaceAndTimeSunPosition
            {
                GeoLocation = ParseGeoLocation(shadowInfo),
                LocalTime = new DateTimeOffset(shadowTime, TimeSpan.FromHours(timeZoneOffset)),
            };
        }

        public GeoLocation ParseGeoLocation(IShadowInfo shadowInfo)
        {
            return new GeoLocation
            {
                Latitude = Calculator.DegreeToRadian(shadowInfo.Latitude),
                Longitude = Calculator.DegreeToRadian(shadowInfo.Longitude),
                NorthAngle = Calculator.DegreeToRadian(shadowInfo.NorthAngle)
            };
        }
    }
}
