/*
 * A latitude/longitude pair held as decimals and checked against the valid degree ranges at
 * construction. Points come from numbers, from a vector with x as longitude and y as latitude,
 * from a geocoding result, or from text. Parsing tries degrees-minutes-seconds, then
 * degrees-minutes, then plain decimals, and the first stage that yields both values wins. A type
 * converter and a JSON converter share the parser, so a point is read from and written to JSON as
 * a "lat, lon" string.
 */
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using GlmSharp;
using Newtonsoft.Json;

namespace Eltador.SiteContext.Geocoding
{
    [Serializable]
    [TypeConverter(typeof(Converter))]
    [JsonConverter(typeof(TextJsonConverter))]
    public struct GeocodingPoint
    {
        #region Ctors

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a longitude outside -180..180 or a latitude
        /// outside -90..90; the bounds themselves are allowed.
        /// </summary>
        public GeocodingPoint(decimal latitude, decimal longitude)
        {
            if (longitude is < MinLongitude or > MaxLongitude) throw new ArgumentOutOfRangeException(nameof(longitude));
            if (latitude is < MinLatitude or > MaxLatitude) throw new ArgumentOutOfRangeException(nameof(latitude));

            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// The explicit double-to-decimal cast throws OverflowException for NaN or infinity, before
        /// the range checks run.
        /// </summary>
        public GeocodingPoint(double latitude, double longitude) : this((decimal)latitude, (decimal)longitude)
        {
        }

        /// <summary>
        /// Note the order: y becomes latitude and x becomes longitude.
        /// </summary>
        public GeocodingPoint(dvec2 point) : this((decimal)point.y, (decimal)point.x)
        {
        }

        public GeocodingPoint(GeocodingResult result) : this(result.Lat, result.Lon)
        {
        }

        #endregion Ctors

        #region Fields & Properties

        public const decimal MaxLongitude = 180;
        public const decimal MinLongitude = -180;
        public const decimal MaxLatitude = 90;
        public const decimal MinLatitude = -90;

        public decimal Latitude { get; }
        public decimal Longitude { get; }

        #endregion Fields & Properties

        #region Methods

        public override string ToString() => $"Lat {Latitude.ToString(CultureInfo.InvariantCulture)}, Lon {Longitude.ToString(CultureInfo.InvariantCulture)}";

        /// <summary>
        /// Unlike the constructors, pins an out-of-range vector to the limits instead of throwing,
        /// e.g. (200, -95) gives latitude -90 and longitude 180.
        /// </summary>
        public static GeocodingPoint Clamp(dvec2 longLat) => new(Math.Clamp((decimal)longLat.y, MinLatitude, MaxLatitude), Math.Clamp((decimal)longLat.x, MinLongitude, MaxLongitude));

        #endregion

        #region Operators

        /// <summary>
        /// Results pass through the checked constructor, so sums or differences that leave the
        /// range throw, e.g. latitudes 80 and 20 add to 100.
        /// </summary>
        public static GeocodingPoint operator +(GeocodingPoint a, GeocodingPoint b) =>
            new(a.Latitude + b.Latitude,
                a.Longitude + b.Longitude);

        public static GeocodingPoint operator -(GeocodingPoint a, GeocodingPoint b) =>
            new(a.Latitude - b.Latitude,
                a.Longitude - b.Longitude);

        /// <summary>
        /// The vector forms return an unchecked dvec2 and work in longitude/latitude order.
        /// </summary>
        public static dvec2 operator +(GeocodingPoint a, dvec2 b) =>
            new((double)a.Longitude + b.x,
                (double)a.Latitude + b.y);

        public static dvec2 operator -(GeocodingPoint a, dvec2 b) =>
            new((double)a.Longitude - b.x,
                (double)a.Latitude - b.y);

        public static explicit operator dvec2(GeocodingPoint gp) => new((double)gp.Longitude, (double)gp.Latitude);
        /// <summary>
        /// The implicit string conversion uses the "Lat x, Lon y" display form, not the "lat, lon"
        /// form the converters write.
        /// </summary>
        public static implicit operator string(GeocodingPoint gp) => gp.ToString();

        public static bool operator ==(GeocodingPoint a, GeocodingPoint b) => a.Latitude == b.Latitude && a.Longitude == b.Longitude;
        public static bool operator !=(GeocodingPoint a, GeocodingPoint b) => !(a == b);

        public override bool Equals(object? obj)
        {
            if (obj is GeocodingPoint point)
            {
                return point == this;
            }

            return false;
        }

        /// <summary>
        /// Combines both coordinates, so equal points, which compare by value, share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Longitude.GetHashCode() ^ Latitude.GetHashCode();
        }

        #endregion Operators

        #region Parsing

        /// <summary>
        /// Degrees, minutes and seconds separated by degree, quote or whitespace marks, with an
        /// optional direction label such as N or W; matching ignores case.
        /// </summary>
        private static readonly Regex GsmPattern = new("(?<deg>[-0-9]+)[°\\s](?<min>[0-9]+)['‘’\\s](?<sec>[0-9.]+)(?:[\"“”\\s](?<label>[a-z]+))?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Whole degrees, whitespace, then decimal minutes.
        /// </summary>
        private static readonly Regex GmmPattern = new("(?<deg>[-0-9]+)[\\s](?<min>[0-9.]+)", RegexOptions.Compiled);
        /// <summary>
        /// Any run of digits, dots and minus signs, read as decimal degrees.
        /// </summary>
        private static readonly Regex DgPattern = new("(?<deg>[-0-9.]+)", RegexOptions.Compiled);

        /// <summary>
        /// Any exception, including range errors, becomes false with a default point of 0, 0.
        /// </summary>
        public static bool TryParse(string str, out GeocodingPoint result)
        {
            try
            {
                result = Parse(str);
                return true;
            }
            catch
            {
                result = default;
                return false;
            }
        }

        /// <summary>
        /// Each stage runs only when the earlier ones left a coordinate unset; if all three fail,
        /// throws ArgumentException. Example: "52.52, 13.41" matches neither of the first two
        /// patterns but gives two decimal matches, so latitude is 52.52 and longitude is 13.41.
        /// </summary>
        public static GeocodingPoint Parse(string str)
        {
            decimal? latitude = null, longitude = null;
            bool FullyParsed() => latitude.HasValue && longitude.HasValue;

            ParseAsMinutesSeconds(str, ref latitude, ref longitude);
            if (!FullyParsed())
            {
                ParseAsMinutes(str, ref latitude, ref longitude);
            }

            if (!FullyParsed())
            {
                ParseAsDecimal(str, ref latitude, ref longitude);
            }

            if (!FullyParsed())
            {
                throw new ArgumentException("Input string was not recognised as Degrees + Minutes + Seconds, Degrees + Minutes, or Decimal co-ordinates.");
            }

            return new GeocodingPoint((decimal)latitude!, (decimal)longitude!);
        }

        private static void ParseAsMinutesSeconds(string str, ref decimal? latitude, ref decimal? longitude)
        {
            var matches = GsmPattern.Matches(str);
            // Only exactly two matches count; any other number leaves both values untouched for
            // the next stage.
            if (matches.Count == 2)
            {
                var list = matches.ToList();
                foreach (var match in list)
                {
                    var totalDegrees = GetTotalDegrees(match);
                    var labelGroup = match.Groups["label"];
                    // Without a label the order decides: the first match is latitude and the
                    // second is longitude.
                    if (!labelGroup.Success)
                    {
                        switch (list.IndexOf(match))
                        {
                            case 0: latitude = totalDegrees; break;
                            case 1: longitude = totalDegrees; break;
                            default: throw new IndexOutOfRangeException("Internal parser error");
                        }

                        continue;
                    }

                    // With a label the sign comes from the letter, so any minus in the degrees is
                    // dropped. Two labels for the same axis leave the other coordinate unset, and
                    // the next stage is tried.
                    totalDegrees = Math.Abs(totalDegrees);
                    switch (labelGroup.Value.ToLowerInvariant()[0])
                    {
                        case 'n':
                            latitude = totalDegrees;
                            break;

                        case 'e':
                            longitude = totalDegrees;
                            break;

                        case 's':
                            latitude = -totalDegrees;
                            break;

                        case 'w':
                            longitude = -totalDegrees;
                            break;

                        // Only the first letter is checked, so a label like "North" reads as n;
                        // any other letter throws, and Parse lets that exception escape.
                        default: throw new ArgumentException("Unrecognised value label: " + match.Groups["label"].Value);
                    }
                }
            }
        }

        private static void ParseAsMinutes(string str, ref decimal? latitude, ref decimal? longitude)
        {
            var matches = GmmPattern.Matches(str);
            // Same two-match rule as the first stage but with no labels: position alone picks
            // latitude, then longitude.
            if (matches.Count == 2)
            {
                var list = matches.ToList();
                foreach (var match in list)
                {
                    var totalDegrees = GetTotalDegrees(match);
                    switch (list.IndexOf(match))
                    {
                        case 0:
                            latitude = totalDegrees;
                            break;

                        case 1:
                            longitude = totalDegrees;
                            break;

                        default:
                            throw new IndexOutOfRangeException("Internal parser error");
                    }
                }
            }
        }

        private static void ParseAsDecimal(string str, ref decimal? latitude, ref decimal? longitude)
        {
            var matches = DgPattern.Matches(str);
            // These matches carry only degrees, so the minute and second groups read as zero in
            // GetTotalDegrees.
            if (matches.Count == 2)
            {
                var list = matches.ToList();
                foreach (var match in list)
                {
                    var totalDegrees = GetTotalDegrees(match);
                    switch (list.IndexOf(match))
                    {
                        case 0:
                            latitude = totalDegrees;
                            break;

                        case 1:
                            longitude = totalDegrees;
                            break;

                        default:
                            throw new IndexOutOfRangeException("Internal parser error");
                    }
                }
            }
        }

        /// <summary>
        /// Adds minutes and seconds as fractions of a degree, signed like the degrees, e.g. deg
        /// -52, min 30, sec 36 gives -52 - (30 + 36/60) / 60 = -52.51.
        /// </summary>
        private static decimal GetTotalDegrees(Match match)
        {
            var primary = GroupToDecimal(match, "deg");
            var primarySeconds = GroupToDecimal(match, "sec");
            var primaryMinutes = (GroupToDecimal(match, "min") + (primarySeconds / 60)) / 60;
            return primary + (primaryMinutes * (match.Groups["deg"].Value.StartsWith('-') ? -1 : 1));
        }

        /// <summary>
        /// A group that did not take part in the match counts as zero; text that is present is
        /// parsed with invariant culture, so a dot is the separator.
        /// </summary>
        private static decimal GroupToDecimal(Match match, string groupName)
        {
            var group = match.Groups[groupName];
            if (!group.Success)
            {
                return 0;
            }

            return decimal.Parse(group.Value, CultureInfo.InvariantCulture);
        }

        #endregion

        #region JSON Converter

        /// <summary>
        /// Reads the JSON token value through the type converter below and writes that converter's
        /// string, so JSON holds "lat, lon" text.
        /// </summary>
        private class TextJsonConverter : JsonConverter
        {
            private readonly Converter _converter = new();

            public override bool CanRead => true;
            public override bool CanWrite => true;

            public override bool CanConvert(Type objectType)
            {
                return typeof(GeocodingPoint).IsAssignableFrom(objectType);
            }

            public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue,
                JsonSerializer serializer)
            {
                // Passes the raw token value on; strings go through Parse, and other token types
                // end in NotSupportedException.
                return _converter.ConvertFrom(reader.Value!);
            }

            public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
            {
                writer.WriteValue(_converter.ConvertTo(value!, typeof(string)));
            }
        }

        #endregion

        #region TypeConverter

        /// <summary>
        /// Accepts strings and dvec2 vectors as input and converts only to string.
        /// </summary>
        private class Converter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
            {
                return sourceType == typeof(string) || sourceType == typeof(dvec2);
            }

            public override object ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
            {
                return value switch
                {
                    string str => Parse(str),
                    dvec2 dvec => new GeocodingPoint(dvec),
                    _ => throw new NotSupportedException()
                };
            }

            public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
            {
                return destinationType == typeof(string);
            }

            public override object ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object value,
                Type destinationType)
            {
                var gp = (GeocodingPoint)value;

                // Writes "lat, lon" with invariant decimals, e.g. "52.52, 13.41", which the
                // decimal stage of Parse reads back.
                return destinationType == typeof(string)
                    ? gp.Latitude.ToString(CultureInfo.InvariantCulture) + ", " +
                      gp.Longitude.ToString(CultureInfo.InvariantCulture)
                    : throw new ArgumentOutOfRangeException(nameof(destinationType));
            }
        }

        #endregion
    }
}
