using System;

namespace Eltador.Cad.Views
{
    /// <summary>
    /// Represents a position of the sun determined by the <see cref="GeoLocation">geological location</see> and time.
    /// </summary>
    public sealed class PlaceAndTimeSunPosition : SunPosition, IEquatable<PlaceAndTimeSunPosition>
    {
        /// <summary>
        /// Gets the geological location.
        /// </summary>
        public required GeoLocation GeoLocation { get; init; }

        /// <summary>
        /// Gets the local time in UTC.
        /// </summary>
        public required DateTimeOffset LocalTime { get; init; }

        /// <inheritdoc />
        public bool Equals(PlaceAndTimeSunPosition? other)
        {
            if(other == null)
                return false;

            if(ReferenceEquals(this, other))
                return true;

            // Location uses the tolerance comparison of GeoLocation. DateTimeOffset equality
            // compares the UTC instant, so the same moment under different offsets counts as
            // equal.
            return GeoLocation.Equals(other.GeoLocation)
                   && LocalTime.Equals(other.LocalTime);
        }

        /// <inheritdoc />
        public override bool Equals(object? obj)
        {
            if(ReferenceEquals(this, obj))
                return true;

            return obj is PlaceAndTimeSunPosition position && Equals(position);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiply by 397 wrap. LocalTime's hash also depends only on
                // the UTC instant.
                var hashCode = GeoLocation.GetHashCode() * 397 ^ LocalTime.GetHashCode();
                return hashCode;
            }
        }
    }
}
