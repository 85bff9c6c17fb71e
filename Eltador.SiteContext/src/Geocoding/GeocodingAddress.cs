/*
 * Holds the address parts of a geocoding response, mapped from snake_case JSON names, and gives
 * them value equality: two addresses are equal when all seven strings match, and the hash combines
 * the same seven strings.
 */
using Newtonsoft.Json;

namespace Eltador.SiteContext.Geocoding
{
    [Serializable]
    public class GeocodingAddress
    {
        #region Fields & Properties

        [JsonProperty("house_number")]
        public string? Housenumber { get; init; }

        [JsonProperty("road")]
        public string? Road { get; init; }

        [JsonProperty("town")]
        public string? Town { get; init; }

        [JsonProperty("city")]
        public string? City { get; init; }

        [JsonProperty("village")]
        public string? Village { get; init; }

        [JsonProperty("postcode")]
        public string? Postcode { get; init; }

        [JsonProperty("country")]
        public string? Country { get; init; }

        #endregion

        #region Methods

        /// <summary>
        /// Compares with ordinal string equality; two nulls count as equal, so addresses missing
        /// the same parts can still match.
        /// </summary>
        protected bool Equals(GeocodingAddress other)
        {
            return Housenumber == other.Housenumber &&
                   Road == other.Road &&
                   Town == other.Town &&
                   City == other.City &&
                   Village == other.Village &&
                   Postcode == other.Postcode &&
                   Country == other.Country;
        }

        public override bool Equals(object? obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check keeps a derived class from equalling a base instance, so Equals
            // stays symmetric.
            if (obj.GetType() != GetType()) return false;
            return Equals((GeocodingAddress) obj);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Housenumber, Road, Town, City, Village, Postcode, Country);
        }

        #endregion Methods

        #region Operators

        /// <summary>
        /// The static object.Equals handles null on either side before calling the override, so two
        /// null addresses compare equal.
        /// </summary>
        public static bool operator ==(GeocodingAddress? left, GeocodingAddress? right) => Equals(left, right);

        public static bool operator !=(GeocodingAddress? left, GeocodingAddress? right) => !Equals(left, right);

        #endregion Operators
    }
}
