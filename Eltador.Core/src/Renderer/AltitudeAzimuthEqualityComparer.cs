using System;
using System.Collections.Generic;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    /// <summary>
    /// Compares explicit sun positions by altitude and azimuth.
    /// </summary>
    public sealed class AltitudeAzimuthEqualityComparer : IEqualityComparer<ExplicitSunPosition>
    {
        public bool Equals(ExplicitSunPosition x, ExplicitSunPosition y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.Altitude.Equals(y.Altitude) && x.Azimuth.Equals(y.Azimuth);
        }

        public int GetHashCode(ExplicitSunPosition obj)
        {
            return HashCode.Combine(obj.Altitude, obj.Azimuth);
        }
    }
}
