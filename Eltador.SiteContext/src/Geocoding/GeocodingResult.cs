/*
 * One geocoding hit as deserialized from the service's JSON, with snake_case names mapped to
 * properties and the bounding box read by a custom converter.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace Eltador.SiteContext.Geocoding
{
    [Serializable]
    [DebuggerDisplay("{DisplayName,nq}")]
    public class GeocodingResult
    {
        #region Fields & Properties

        [JsonProperty("place_id")]
        public int PlaceId { get; init; }
        [JsonProperty("licence")]
        public string? Licence { get; init; }
        [JsonProperty("osm_type")]
        public GeocodingOsmType OsmType { get; init; }
        [JsonProperty("osm_id")]
        public long OsmId { get; init; }

        [JsonProperty("boundingbox")]
        [JsonConverter(typeof(BoundingBoxConverter))]
        public GeocodingBounds BoundingBox { get; init; }

        [JsonProperty("lat")]
        public decimal Lat { get; init; }
        [JsonProperty("lon")]
        public decimal Lon { get; init; }

        [JsonProperty("display_name")]
        public string DisplayName { get; init; }
        [JsonProperty("place_rank")]
        public int PlaceRank { get; init; }
        [JsonProperty("category")]
        public string? Category { get; init; }
        [JsonProperty("type")]
        public string? Type { get; init; }
        [JsonProperty("importance")]
        public double Importance { get; init; }

        [JsonProperty("address")]
        public GeocodingAddress? Address { get; init; }

        #endregion

        #region Json Converter

        /// <summary>
        /// Expects a JSON array of four values taken as south latitude, north latitude, west
        /// longitude, east longitude, e.g. [52.3, 52.7, 13.0, 13.8] gives top-left (52.7, 13.0) and
        /// bottom-right (52.3, 13.8). Only reading is supported.
        /// </summary>
        private class BoundingBoxConverter : JsonConverter
        {
            public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
            {
                // Each ReadAsDecimal steps to the next token, so starting on the array start it
                // consumes the four values; string tokens are parsed as numbers too.
                var decimals = Enumerable.Range(0, 4).Select(i => reader.ReadAsDecimal()!.Value).ToArray();
                var geocodingBounds = new GeocodingBounds
                {
                    TopLeft = new GeocodingPoint(decimals[1], decimals[2]),
                    BottomRight = new GeocodingPoint(decimals[0], decimals[3])
                };

                // Moves past the closing bracket so the serializer resumes at the next property.
                reader.Read();

                return geocodingBounds;
            }

            public override bool CanConvert(Type objectType)
            {
                throw new NotSupportedException();
            }

            public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
