/*
 * Holds the parts of a postal address as strings that Newtonsoft.Json fills from a geocoding
 * payload. Each property simply passes through to its own backing field, and the JsonProperty
 * names, not the C# names, decide which keys are read and written.
 */
using Newtonsoft.Json;
using System;

namespace Eltador.SiteModels.Geocoding
{
    [Serializable]
    public class GeocodingAddress
    {
        private string _postcode;
        private string _village;
        private string _city;
        private string _town;
        private string _road;
        private string _housenumber;
        private string _country;

        public GeocodingAddress()
        { }

        /// <summary>
        /// The key contains an underscore, so this mapping is what lets house_number reach
        /// Housenumber.
        /// </summary>
        [JsonProperty("house_number")]
        public string Housenumber { get => _housenumber; set => _housenumber = value; }
        [JsonProperty("road")]
        public string Road { get => _road; set => _road = value; }
        [JsonProperty("town")]
        public string Town { get => _town; set => _town = value; }
        [JsonProperty("city")]
        public string City { get => _city; set => _city = value; }
        [JsonProperty("village")]
        public string Village { get => _village; set => _village = value; }
        [JsonProperty("postcode")]
        public string Postcode { get => _postcode; set => _postcode = value; }
        [JsonProperty("country")]
        public string Country { get => _country; set => _country = value; }
    }
}
