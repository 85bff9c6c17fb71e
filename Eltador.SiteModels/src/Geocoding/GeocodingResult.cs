/*
 * Holds one geocoding record read from JSON, with each property bound by its JsonProperty
 * attribute to a snake_case key. Latitude and longitude arrive as decimals that GeocodingPoint's
 * constructor range-checks when a result is turned into a point. The bounding box takes a separate
 * path: a nested converter reads a four-number array into a GeocodingBounds made of two
 * GeocodingPoint corners.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;

namespace Eltador.SiteModels.Geocoding
{
    /// <summary>
    /// Provides a geocoding result, encapsulated from Nominatim.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{DisplayName,nq}")]
    public class GeocodingResult
    {
        /// <summary>
        /// Public parameterless constructor, so the JSON serializer can create the object before
        /// setting properties.
        /// </summary>
        public GeocodingResult()
        {
        }

        [JsonProperty("place_id")]
        public int PlaceId { get; set; }

        [JsonProperty("licence")]
        public string Licence { get; set; }

        [JsonProperty("osm_type")]
        public GeocodingOsmType OsmType { get; set; }

        [JsonProperty("osm_id")]
        public long OsmId { get; set; }

        [JsonProperty("boundingbox")]
        [JsonConverter(typeof(BoundingBoxJsonConverter))]
        public GeocodingBounds BoundingBox { get; set; }

        /// <summary>
        /// GeocodingPoint(GeocodingResult) throws ArgumentOutOfRangeException if Lat is outside
        /// -90..90 or Lon is outside -180..180.
        /// </summary>
        [JsonProperty("lat")]
        public decimal Lat { get; set; }

        [JsonProperty("lon")]
        public decimal Lon { get; set; }

        [JsonProperty("display_name")]
        public string DisplayName { get; set; }

        [JsonProperty("place_rank")]
        public int PlaceRank { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("importance")]
        public double Importance { get; set; }

        [JsonProperty("address")]
        public GeocodingAddress Address { get; set; }

        /// <summary>
        /// Reachable only through the BoundingBox attribute; it can read JSON but cannot write it,
        /// since CanConvert and WriteJson both throw.
        /// </summary>
        private class BoundingBoxJsonConverter : JsonConverter
        {
            /// <summary>
            /// Each ReadAsDecimal call advances one token, and .Value throws if that token is null;
            /// a quoted number such as "10.5" is also accepted.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                // output format: [ [ S ], [ N ], [ W ], [ E ] ]
                // x[0] = lat (S); x[1] = lat (N)
                // x[2] = long (W); x[3] = long (E)
                var valueArray = Enumerable.Range(0, 4).Select(c => reader.ReadAsDecimal().Value).ToArray();

                // Example: [10, 20, 30, 40] gives TopLeft (lat 20, lon 30) and BottomRight (lat
                // 10, lon 40).
                var bounds = new GeocodingBounds
                {
                    // Latitude: N/S
                    // Longitude: E/W

                    // TopLeft is always N,W
                    TopLeft = new GeocodingPoint(latitude: valueArray[1], longitude: valueArray[2]),

                    // BotRight is always S,E
                    BottomRight = new GeocodingPoint(latitude: valueArray[0], longitude: valueArray[3])
                };

                // Hop past the EoA
                var tmp = reader.Read();

                return bounds;
            }

            public override bool CanConvert(Type objectType)
            {
                throw new NotSupportedException();
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
