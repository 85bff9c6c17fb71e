using System;

namespace Eltador.Cad.Views
{
    /// <summary>
    /// Represents an explicit position of the sun using the sun's altitude and azimuth.
    /// </summary>
    public sealed class ExplicitSunPosition : SunPosition, IEquatable<ExplicitSunPosition>
    {
        /// <summary>
        /// Gets the sun's altitude in degrees.
        /// </summary>
        public required double Altitude { get; init; }

        /// <summary>
        /// Gets the sun's azimuth in degrees.
        /// </summary>
        public required double Azimuth { get; init; }

        /// <summary>
        /// Absolute tolerance of 1e-7 degrees per angle, so an altitude of 30.00000005 equals 30.
        /// </summary>
        private const double EqualityTolerance = 0.0000001;

        /// <inheritdoc />
        public bool Equals(ExplicitSunPosition? other)
        {
            if(other == null)
                return false;

            if(ReferenceEquals(this, other))
                return true;

            // Both angles must differ by less than the tolerance. No wrapping is applied, so
            // azimuths of 0 and 360 compare unequal.
            return Math.Abs(Altitude - other.Altitude) < EqualityTolerance
                   && Math.Abs(Azimuth - other.Azimuth) < EqualityTolerance;
        }

        /// <inheritdoc />
        public override bool Equals(object? obj)
        {
            if(ReferenceEquals(this, obj))
                return true;

            return obj is ExplicitSunPosition position && Equals(position);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // unchecked lets the multiply by 397 wrap on overflow.
            unchecked
            {
                var hashCode = Altitude.GetHashCode() * 397 ^ Azimuth.GetHashCode();
                return hashCode;
            }
        }
    }
}
