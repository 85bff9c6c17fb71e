/*
 * Stores a view's sun position and converts it to and from the renderer's TimeData, copying the
 * mode, date, hour, time-zone offset, coordinates and sun vector field by field. The two sun-mode
 * enums are mapped explicitly, and any value other than DATE or VECTOR throws
 * ArgumentOutOfRangeException in either direction. TypeName "SunPosition" with version 1 is what
 * versioned deserialization matches on.
 */
using System;
using Eltador.RendererApi;


namespace Eltador.EltadorViews
{
    [Serializable]
    public class ViewSunPosition : IVersionableData
    {
        public SunMode SunMode { get; set; }

        public int Day { get; set; }

        public int Month { get; set; }

        public int Year { get; set; }

        public float Hour { get; set; }

        public float DiffHoursToGMT { get; set; }

        public float Longitude { get; set; }

        public float Latitude { get; set; }

        public float SunX { get; set; }

        public float SunY { get; set; }

        public float SunZ { get; set; }

        /// <summary>
        /// Differs from the class name, so lookups must use "SunPosition".
        /// </summary>
        public string TypeName { get; } = "SunPosition";

        public int Version { get; } = 1;
    }

    public static class ViewSunPositionConverter
    {
        /// <summary>
        /// Field names match one to one, so a round trip through ToTimeData gives back the same
        /// values.
        /// </summary>
        public static ViewSunPosition FromTimeData(EltadorAPI.TimeData timeData)
        {
            return new ViewSunPosition
            {
                SunMode = FromRendererSunMode(timeData.sunMode),
                Day = timeData.day,
                Month = timeData.month,
                Year = timeData.year,
                Hour = timeData.hour,
                DiffHoursToGMT = timeData.diffHoursToGMT,
                Longitude = timeData.longitude,
                Latitude = timeData.latitude,
                SunX = timeData.sunX,
                SunY = timeData.sunY,
                SunZ = timeData.sunZ,
            };
        }

        public static EltadorAPI.TimeData ToTimeData(ViewSunPosition sunPosition)
        {
            return new EltadorAPI.TimeData
            {
                sunMode = ToRendererSunMode(sunPosition.SunMode),
                day = sunPosition.Day,
                month = sunPosition.Month,
                year = sunPosition.Year,
                hour = sunPosition.Hour,
                diffHoursToGMT = sunPosition.DiffHoursToGMT,
                longitude = sunPosition.Longitude,
                latitude = sunPosition.Latitude,
                sunX = sunPosition.SunX,
                sunY = sunPosition.SunY,
                sunZ = sunPosition.SunZ,
            };
        }

        /// <summary>
        /// Explicit cases keep the two enums independent of each other's numeric values.
        /// </summary>
        private static SunMode FromRendererSunMode(EltadorAPI.SunMode sunMode)
        {
            switch (sunMode)
            {
                case EltadorAPI.SunMode.DATE: return SunMode.DATE;
                case EltadorAPI.SunMode.VECTOR: return SunMode.VECTOR;
                default: throw new ArgumentOutOfRangeException(nameof(sunMode));
            }
        }

        private static EltadorAPI.SunMode ToRendererSunMode(SunMode sunMode)
        {
            switch (sunMode)
            {
                case SunMode.DATE: return EltadorAPI.SunMode.DATE;
                case SunMode.VECTOR: return EltadorAPI.SunMode.VECTOR;
                default: throw new ArgumentOutOfRangeException(nameof(sunMode));
            }
        }
    }
}
