using System;
using System.Collections.Generic;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Geolocation
{
    /// <summary>
    /// Two heliodons are equal when they are the same host heliodon with the same place, time and
    /// state; two nulls are equal.
    /// </summary>
    public sealed class SollavexHeliodonEqualityComparer : IEqualityComparer<SollavexHeliodon>
    {
        public static SollavexHeliodonEqualityComparer Comparer { get; } = new();

        public bool Equals(SollavexHeliodon x, SollavexHeliodon y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return x.InternalIndex == y.InternalIndex && x.Name == y.Name && x.Active == y.Active &&
                   x.LocalTime == y.LocalTime && x.Latitude.Equals(y.Latitude) &&
                   x.Longitude.Equals(y.Longitude) && x.NorthAngle.Equals(y.NorthAngle);
        }

        public int GetHashCode(SollavexHeliodon obj) =>
            HashCode.Combine(obj.InternalIndex, obj.Name, obj.Active, obj.LocalTime, obj.Latitude, obj.Longitude, obj.NorthAngle);
    }
}
