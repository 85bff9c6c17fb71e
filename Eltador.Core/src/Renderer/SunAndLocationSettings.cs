/*
 * Holds a project location together with either a date and time or an explicit sun position, and
 * turns them into the SceneTimeParams the renderer takes. An explicit sun wins over the date, and
 * with neither set the current time is used. ValueComparer compares settings by location, date and
 * explicit sun. Default builds a fresh instance from fixed defaults on each access.
 */
using System;
using System.Collections.Generic;
using Eltador.RendererApi;
using GlmSharp;
using EltadorAPI = Eltador.RendererApi.EltadorAPI;

namespace Eltador.Renderer
{
    public class SunAndLocationSettings
    {
        /// <summary>
        /// These properties are expression-bodied, so every access returns a new object and callers
        /// may change it without altering the defaults.
        /// </summary>
        private static DateTime DefaultDate => new DateTime(2017, 8, 1, 12, 0, 0);

        private static ProjectLocation DefaultLocation => new ProjectLocation
        {
            Latitude = 12.0,
            Longitude = 50.0,
            NorthAngle = 0.0,
            TimeZone = 0
        };
        public static SunAndLocationSettings Default => new SunAndLocationSettings
        {
            DateTime = DefaultDate,
            Location = DefaultLocation
        };

        public ProjectLocation Location { get; set; }
        public DateTime? DateTime { get; set; }
        public ExplicitSunPosition ExplicitSun { get; set; }
        public EltadorAPI.TimeData? FullTimeData { get; set; }

        public SceneTimeParams ToSceneTimeParams()
        {
            // In this branch Location must be set, because its NorthAngle is passed to
            // ToSunVector; the date fields of the result are left unset.
            if (ExplicitSun != null)
            {
                var sunVector = ExplicitSun.ToSunVector(Location.NorthAngle);

                return new SceneTimeParams
                {
                    SunMode = EltadorAPI.SunMode.EXPLICIT,
                    SunX = sunVector.x,
                    SunY = sunVector.y,
                    SunZ = sunVector.z,
                };
            }

            // A null DateTime uses the local current time at each call, so repeated calls can give
            // different results.
            var dateTime = DateTime ?? System.DateTime.Now;

            {
                // Hour is fractional: a time of 14:30 gives 14.5.
                return new SceneTimeParams
                {
                    SunMode = EltadorAPI.SunMode.LOCATION,
                    Year = dateTime.Year,
                    Month = dateTime.Month,
                    Day = dateTime.Day,
                    Hour = (float)dateTime.TimeOfDay.TotalHours,
                };
            }
        }
        
        /// <summary>
        /// FullTimeData takes no part in this comparison.
        /// </summary>
        public static IEqualityComparer<SunAndLocationSettings> ValueComparer { get; } = new LocationTimeExplicitSunEqualityComparer();
        
        private sealed class LocationTimeExplicitSunEqualityComparer : IEqualityComparer<SunAndLocationSettings>
        {
            private static readonly IEqualityComparer<ProjectLocation> ProjectLocationComparer = new LatitudeLongitudeNorthAngleEqualityComparer();
            private static readonly IEqualityComparer<ExplicitSunPosition> ExplicitSunPositionComparer = new AltitudeAzimuthEqualityComparer();
            
            public bool Equals(SunAndLocationSettings x, SunAndLocationSettings y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                // Types must match exactly, so an object of a derived type never equals a base
                // one.
                if (x.GetType() != y.GetType()) return false;
                return ProjectLocationComparer.Equals(x.Location, y.Location)
                       && Nullable.Equals(x.DateTime, y.DateTime)
                       && ExplicitSunPositionComparer.Equals(x.ExplicitSun, y.ExplicitSun);
            }

            public int GetHashCode(SunAndLocationSettings obj)
            {
                // unchecked lets the multiplication by 397 wrap on overflow; a null Location or
                // ExplicitSun adds 0, and a null DateTime hashes to 0 as Nullable does.
                unchecked
                {
                    var hashCode = (obj.Location != null ? ProjectLocationComparer.GetHashCode(obj.Location) : 0);
                    hashCode = (hashCode * 397) ^ obj.DateTime.GetHashCode();
                    hashCode = (hashCode * 397) ^ (obj.ExplicitSun != null ? ExplicitSunPositionComparer.GetHashCode(obj.ExplicitSun) : 0);
                    return hashCode;
                }
            }
        }
    }
}
