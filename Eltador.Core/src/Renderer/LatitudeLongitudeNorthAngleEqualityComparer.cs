using System;
using System.Collections.Generic;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    /// <summary>
    /// Compares project locations by latitude, longitude and north angle; the time zone is not
    /// compared.
    /// </summary>
    public sealed class LatitudeLongitudeNorthAngleEqualityComparer : IEqualityComparer<ProjectLocation>
    {
        public bool Equals(ProjectLocation x, ProjectLocation y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.Latitude.Equals(y.Latitude) && x.Longitude.Equals(y.Longitude) && x.NorthAngle.Equals(y.NorthAngle);
        }

        public int GetHashCode(ProjectLocation obj)
        {
            return HashCode.Combine(obj.Latitude, obj.Longitude, obj.NorthAngle);
        }
    }
}
