using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Support;

namespace Eltador.SiteModels.Geocoding
{
    /// <summary>
    /// Represents a geographic location on the surface of the Earth.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(GeocodingPointTypeConverter))]
    [Newtonsoft.Json.JsonConverter(typeof(GeocodingPointJsonConverter))]
    public struct GeocodingPoint
    {
        /// <summary>
        /// Gets the maximum longitude value that a <see cref="GeocodingPoint"/> can represent.
        /// </summary>
        public const decimal MaxLongitude = 180;

        /// <summary>
        /// Gets the minimum longitude value that a <see cref="GeocodingPoint"/> can represent.
        /// </summary>
        public const decimal MinLongitude = -180;

        /// <summary>
        /// Gets the maximum latitude value that a <see cref="GeocodingPoint"/> can represent.
        /// </summary>
        public const decimal MaxLatitude = 90;

        /// <summary>
        /// Gets the minimum latitude value that a <see cref="GeocodingPoint"/> can represent.
        /// </summary>
        public const decimal MinLatitude = -90;

        /// <summary>
        /// Group 5 holds the direction letter; the parse loop below reads it by index, so adding
        /// capture groups before it would shift that index.
        /// </summary>
        private static readonly Regex DegreeMinuteSecondRegex = new Regex(@"(\d+)\D(\d+)\D(\d+)(?::(\d+(?:\.\d+)?)?)?\D*([NWSE])", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// \D* lets the two numbers touch or be split by any run of non-digits, such as a comma and
        /// spaces.
        /// </summary>
        private static readonly Regex DecimalRegexWithNonNumericSuffix = new Regex(@"(-?\d+(?:\.\d+)?)\D*?(-?\d+(?:\.\d+)?)", RegexOptions.Compiled);
        /// <summary>
        /// \D+ demands at least one non-digit between the two numbers.
        /// </summary>
        private static readonly Regex DecimalRegexWithNumericSuffix = new Regex(@"(-?\d+(?:\.\d+)?)\D+(-?\d+(?:\.\d+)?)", RegexOptions.Compiled);

        /// <summary>
        /// Gets the north-south geodetic coordinate of this <see cref="GeocodingPoint"/>.
        /// </summary>
        public decimal Latitude { get; }

		/// <summary>
		/// Gets the east-west geodetic coordinate of this <see cref="GeocodingPoint"/>.
		/// </summary>
		public decimal Longitude { get; }

		/// <summary>
		/// Constructs a <see cref="GeocodingPoint"/> from a latitude and longitude, both decimal values.
		/// </summary>
		/// <param name="latitude">The north-south geodetic coordinate.</param>
		/// <param name="longitude">The east-west geodetic coordinate.</param>
		public GeocodingPoint(decimal latitude, decimal longitude)
        {
            // Both ends are inclusive, so -180 and 180 are both accepted even though they name the
            // same meridian.
            if (longitude < MinLongitude || longitude > MaxLongitude)
                throw new ArgumentOutOfRangeException($"{nameof(longitude)} must be between {MinLongitude} and {MaxLongitude}");

            if (latitude < MinLatitude || latitude > MaxLatitude)
                throw new ArgumentOutOfRangeException($"{nameof(latitude)} must be between {MinLatitude} and {MaxLatitude}");

            // Every constructor, operator and parser funnels through here, so no instance outside
            // these ranges can be built except the default value.
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

		/// <summary>
		/// Constructs a <see cref="GeocodingPoint"/> from a latitude and longitude, both double precision values.
		/// </summary>
		/// <param name="latitude">The north-south geodetic coordinate.</param>
		/// <param name="longitude">The east-west geodetic coordinate.</param>
		public GeocodingPoint(double latitude, double longitude)
            : this((decimal)latitude, (decimal)longitude)
        {
        }

        /// <summary>
        /// Constructs a <see cref="GeocodingPoint"/> from a WPF point.
        /// </summary>
        /// <param name="point">A <see cref="Point"/> to convert from, which the X-axis will map to longitude and the Y-axis will map to latitude.</param>
        public GeocodingPoint(Point point)
            : this((decimal)point.Y, (decimal)point.X)
        {
        }

        /// <summary>
        /// Constructs a <see cref="GeocodingPoint"/> from a <see cref="GeoLocation"/>.
        /// </summary>
        /// <param name="location">A <see cref="GeoLocation"/> to convert from.</param>
        public GeocodingPoint(GeoLocation location)
            : this((decimal)location.Latitude, (decimal)location.Longitude)
        {
        }

        /// <summary>
        /// Constructs a <see cref="GeocodingPoint"/> from a geolocation <see cref="GeocodingResult"/>.
        /// </summary>
        /// <param name="result">The <see cref="GeocodingResult"/> to use.</param>
        public GeocodingPoint(GeocodingResult result)
            : this(result.Lat, result.Lon)
        {
        }

        /// <summary>
        /// Returns a string representation of this <see cref="GeocodingPoint"/>, formatted as `lat, long`.
        /// </summary>
        /// <returns>A string representation of this <see cref="GeocodingPoint"/>.</returns>
        public override string ToString()
        {
            // The invariant culture keeps the decimal point a period whatever the user's locale.
            return "Lat. " + Latitude.ToString(CultureInfo.InvariantCulture) + ", Lon. " + Longitude.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Constructs a new <see cref="GeocodingPoint"/> by clamping the latitude and longitude of a WPF point such that it's a valid <see cref="GeocodingPoint"/>.
        /// </summary>
        /// <param name="longLat">The WPF point to use, where the X axis represents longitude and the Y axis latitude.</param>
        /// <returns>The valid <see cref="GeocodingPoint"/>.</returns>
        public static GeocodingPoint Clamp(Point longLat)
        {
            // Clamping happens before construction, so out-of-range screen input never throws; for
            // example X = 200, Y = -95 gives longitude 180, latitude -90.
            return new GeocodingPoint(
                latitude: MathHelper.Clamp((decimal)longLat.Y, MinLatitude, MaxLatitude),
                longitude: MathHelper.Clamp((decimal)longLat.X, MinLongitude, MaxLongitude));
        }

        /// <summary>
        /// The sum is range-checked, so adding two valid points can throw, for example latitudes 60
        /// + 40 = 100.
        /// </summary>
        public static GeocodingPoint operator +(GeocodingPoint a, GeocodingPoint b)
            => new GeocodingPoint(a.Latitude + b.Latitude, a.Longitude + b.Longitude);

        /// <summary>
        /// Differences go through the same checks, so a large offset can throw, for example
        /// longitudes -170 - 20 = -190.
        /// </summary>
        public static GeocodingPoint operator -(GeocodingPoint a, GeocodingPoint b)
            => new GeocodingPoint(a.Latitude - b.Latitude, a.Longitude - b.Longitude);

        /// <summary>
        /// Mixed with a WPF Point the result is an unchecked Point in degrees, X longitude and Y
        /// latitude, so it may leave the valid ranges.
        /// </summary>
        public static Point operator +(GeocodingPoint a, Point b)
            => new Point((double)a.Longitude + b.X, (double)a.Latitude + b.Y);

        public static Point operator -(GeocodingPoint a, Point b)
            => new Point((double)a.Longitude - b.X, (double)a.Latitude - b.Y);

        /// <summary>
        /// Converts the <see cref="GeocodingPoint"/> into a 2D vector measured in degrees as a WPF <see cref="Point"/>, where the X axis represents longitude and the Y axis represents latitude.
        /// </summary>
        /// <param name="gp">The <see cref="GeocodingPoint"/> to convert.</param>
        public static explicit operator Point(GeocodingPoint gp)
            => new Point((double)gp.Longitude, (double)gp.Latitude);

        /// <summary>
        /// Converts the <see cref="GeocodingPoint"/> into a 2D vector measured in degrees.
        /// </summary>
        /// <param name="gp">The <see cref="GeocodingPoint"/> to convert.</param>
        public static explicit operator Vector(GeocodingPoint gp)
            => (Vector)(Point)gp;

        /// <summary>
        /// Determines whether two <see cref="GeocodingPoint"/>s are equal in value.
        /// </summary>
        /// <param name="a">The first <see cref="GeocodingPoint"/> to use in the comparison.</param>
        /// <param name="b">The second <see cref="GeocodingPoint"/> to use in the comparison.</param>
        /// <returns>
        /// Returns a value indicating whether <paramref name="a"/> and <paramref name="b"/> are equal.
        /// </returns>
        public static bool operator ==(GeocodingPoint a, GeocodingPoint b)
            => a.Latitude == b.Latitude &&
               a.Longitude == b.Longitude;

        /// <summary>
        /// Determines whether two <see cref="GeocodingPoint"/>s are different in value.
        /// </summary>
        /// <param name="a">The first <see cref="GeocodingPoint"/> to use in the comparison.</param>
        /// <param name="b">The second <see cref="GeocodingPoint"/> to use in the comparison.</param>
        /// <returns>
        /// Returns a value indicating whether <paramref name="a"/> and <paramref name="b"/> are different.
        /// </returns>
        public static bool operator !=(GeocodingPoint a, GeocodingPoint b)
            => !(a == b);
            
        /// <summary>
        /// Determines whether the object specified is equal in value to this <see cref="GeocodingPoint"/>.
        /// </summary>
        /// <param name="obj">The object to use in the comparison.</param>
        /// <returns>Returns a value indicating whether the object is equivalent to this <see cref="GeocodingPoint"/>.</returns>
        public override bool Equals(object obj) => obj is GeocodingPoint gp ? gp == this : false;

        /// <summary>
        /// Returns a hash code for this <see cref="GeocodingPoint"/>.
        /// </summary>
        /// <returns>An integer value that specifies a hash value for this <see cref="GeocodingPoint"/>.</returns>
        public override int GetHashCode()
        {
            // XOR is symmetric, so swapping latitude and longitude gives the same hash; equal
            // points still always hash alike.
            return Longitude.GetHashCode() ^ Latitude.GetHashCode();
        }

        /// <summary>
        /// Attempts to parse a string into a <see cref="GeocodingPoint"/>.
        /// </summary>
        /// <param name="str">The string to parse.</param>
        /// <param name="result">If successful, a valid <see cref="GeocodingPoint"/>.</param>
        /// <returns>A <see cref="bool"/> indicating whether or not the parse was successful.</returns>
        public static bool TryParse(string str, out GeocodingPoint result)
        {
            // Every exception from Parse, including range errors from the constructor, is turned
            // into a false result.
            try
            {
                result = Parse(str);
                return true;
            }
            catch
            {
                // The default value is latitude 0, longitude 0, which callers cannot tell apart
                // from a parsed origin without the return value.
                result = default(GeocodingPoint);
                return false;
            }
        }

        /// <summary>
        /// Attempts to parse a string into a <see cref="GeocodingPoint"/>.
        /// 
        /// The following formats can be parsed:
        ///   DD MM SS.SS(S)[N/E/S/W] DD MM SS.SS(S)[N/E/S/W]        [Degrees Minutes Seconds with periods or colons]
        ///   DD.DD(S)[N/E/S/W] DD.DD(S)[N/E/S/W]                    [Degrees with decimal. Non numeric characters / spaces allowed between lat long.]
        ///   DD.DD(S),DD.DD(S)                                   [Degrees with decimal separated by a single numeric character]
        /// </summary>
        /// <param name="str">The string to parse.</param>
        /// <returns>A valid <see cref="GeocodingPoint"/>.</returns>
        public static GeocodingPoint Parse(string str)
        {
            // Both stay null until a parser fills them; each parser runs only while either one is
            // still missing.
            decimal? lat = null, lon = null;

            // Order matters: the looser decimal patterns also match parts of degree-minute-second
            // text, so that form is tried first.
            PerformDegreeMinuteSecondParse(str, ref lat, ref lon);

            if (!IsParsed(ref lat, ref lon))
            {
                PerformDecimalWithNonNumericSuffixParse(str, ref lat, ref lon);
            }

            if (!IsParsed(ref lat, ref lon))
            {
                PerformDecimalWithNumericSuffixParse(str, ref lat, ref lon);
            }

            if (!IsParsed(ref lat, ref lon))
            {
                throw new ArgumentException("Could not parse string into a GeocodingPoint");
            }

            // The constructor re-checks ranges, so text that parses but lies outside them throws
            // ArgumentOutOfRangeException.
            return new GeocodingPoint(lat.Value, lon.Value);
        }

        private static void PerformDegreeMinuteSecondParse(string str, ref decimal? lat, ref decimal? lon)
        {
            // Look for groups of DD MM SS.SS
            var matches = DegreeMinuteSecondRegex.Matches(str);

            // Exactly two are needed to parse, one each for lat/long
            if (matches.Count == 2)
            {
                // Exactly two matches reach this point, so the index check below can only see 0 or
                // 1.
                var items = matches.Cast<Match>().ToList();

                foreach (var match in items)
                {
                    // The magnitude is worked out before the suffix is read, because a suffix
                    // replaces its sign.
                    var magn = CalculateMagnitude(match);
                    var suffix = match.Groups[5];

                    // If no direction suffix, go off of the position
                    if (!suffix.Success)
                    {
                        // Without a suffix, the first match is taken as latitude and the second as
                        // longitude.
                        switch (items.IndexOf(match))
                        {
                            case 0:
                                lat = magn;
                                break;

                            case 1:
                                lon = magn;
                                break;

                            default:
                                throw new IndexOutOfRangeException("Index paramater was outside the range of the MatchCollection.");
                        }

                        // Skips the suffix handling for this match.
                        continue;
                    }

                    // Otherwise if the direction suffix is present, use that instead
                    magn = Math.Abs(magn);
                    // The regex allows only N, W, S or E here, ignoring case, so lowering the
                    // first character covers every match.
                    switch (suffix.Value.ToLower()[0])
                    {
                        case 'n':
                            lat = magn;
                            break;

                        case 'e':
                            lon = magn;
                            break;

                        case 's':
                            lat = -magn;
                            break;

                        case 'w':
                            lon = -magn;
                            break;

                        default:
                            throw new ArgumentException("Could not parse suffix " + match.Groups[5].Value);
                    }
                }
            }
        }

        /// <summary>
        /// Captured numbers are assigned by position only: the first is latitude and the second longitude.
        /// </summary>
        private static void PerformDecimalWithNonNumericSuffixParse(string str, ref decimal? lat, ref decimal? lon)
        {
            // Look for groups of DD
            var matches = DecimalRegexWithNonNumericSuffix.Matches(str);

            // Exactly one is needed to parse, holding both lat/long
            if (matches.Count == 1)
            {
                var items = matches.Cast<Match>().ToList();

                foreach (var match in items)
                {
                    var magn = ParseGroupOrDefault(match, "1");

                    switch (items.IndexOf(match))
                    {
                        case 0:
                            lat = magn;
                            lon = ParseGroupOrDefault(match, "2");
                            break;

                        case 1:
                            lon = magn;
                            break;

                        default:
                            throw new IndexOutOfRangeException("Index paramater was outside the range of the MatchCollection.");
                    }
                    continue;
                }
            }
        }

        /// <summary>
        /// Same positional rule as above, but needs a separator between the two numbers.
        /// </summary>
        private static void PerformDecimalWithNumericSuffixParse(string str, ref decimal? lat, ref decimal? lon)
        {
            // Look for groups of DD
            var matches = DecimalRegexWithNumericSuffix.Matches(str);

            // Exactly two are needed to parse, one each for lat/long
            if (matches.Count == 2)
            {
                var items = matches.Cast<Match>().ToList();

                foreach (var match in items)
                {
                    var magn = CalculateMagnitude(match);
                    switch (items.IndexOf(match))
                    {
                        case 0:
                            lat = magn;
                            break;

                        case 1:
                            lon = magn;
                            break;

                        default:
                            throw new IndexOutOfRangeException("Index paramater was outside the range of the MatchCollection.");
                    }
                    continue;
                }
            }
        }

        /// <summary>
        /// Minutes and seconds become a fraction of a degree that takes the sign of the degrees;
        /// for example 12, 30, 36 gives 12 + (30 + 36/60)/60 = 12.51, and -12 with the same parts
        /// gives -12.51.
        /// </summary>
        private static decimal CalculateMagnitude(Match match)
        {
            var d = ParseGroupOrDefault(match, "1");
            var m = ParseGroupOrDefault(match, "2");
            var s = (m + (ParseGroupOrDefault(match, "3") / 60)) / 60;

            return +(d + (s * (d < 0 ? -1 : 1)));
        }

        /// <summary>
        /// A group that did not match counts as zero rather than failing the parse.
        /// </summary>
        private static decimal ParseGroupOrDefault(Match match, string groupName)
        {
            var group = match.Groups[groupName];
            if (!group.Success)
            {
                return decimal.Zero;
            }

            // Parsed with the invariant culture, so a period is always the decimal separator.
            return decimal.Parse(group.Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Both values are needed; one alone still counts as unparsed.
        /// </summary>
        private static bool IsParsed(ref decimal? lat, ref decimal? lon)
        {
            if (!lat.HasValue || !lon.HasValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Provides a type converter to convert GeocodingPoint objects to and from various other representations.
        /// </summary>
        private class GeocodingPointTypeConverter : TypeConverter
        {
            /// <summary>
            /// Returns a value indicating whether this converter can convert an object to the given type, using the specified context.
            /// </summary>
            /// <param name="context">An System.ComponentModel.ITypeDescriptorContext object that provides
            /// a format context.</param>
            /// <param name="sourceType">A System.Type object that represents the type you want to convert to.</param>
            /// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                // Only these sources are accepted; ConvertFrom throws NotSupportedException for
                // anything else.
                return
                    sourceType == typeof(string) ||
                    sourceType == typeof(Point) ||
                    sourceType == typeof(Vector) ||
                    sourceType == typeof(GeoLocation);
            }

            /// <summary>
            /// Converts the given object to the type of this converter, using the specified context and culture information.
            /// </summary>
            /// <param name="context">An System.ComponentModel.ITypeDescriptorContext object that provides
            /// a format context.</param>
            /// <param name="culture">A System.Globalization.CultureInfo object. If null is passed, the current
            /// culture is assumed.</param>
            /// <param name="value">The object to convert.</param>
            /// <returns>An System.Object that represents the converted value.</returns>
            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                switch (value)
                {
                    case string str:
                        return Parse(str);

                    case Point point:
                        return new GeocodingPoint(point);

                    // A Vector is read like a Point, X as longitude and Y as latitude.
                    case Vector vec:
                        Point p = (Point)vec;
                        return new GeocodingPoint(p);

                    case GeoLocation loc:
                        return new GeocodingPoint(loc);

                    default:
                        throw new NotSupportedException();
                }
            }

            /// <summary>
            /// Returns whether this converter can convert the object to the specified type, using the specified context.
            /// </summary>
            /// <param name="context">An System.ComponentModel.ITypeDescriptorContext object that provides
            /// a format context.</param>
            /// <param name="destinationType">A System.Type object that represents the type you want to convert to.</param>
            /// <returns>true if this converter can perform the conversion; otherwise, false.</returns>
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                // Text is the only target type; ConvertTo throws for any other.
                return destinationType == typeof(string);
            }

            /// <summary>
            /// Converts the given value object to the specified type, using the specified context and culture
            /// information.
            /// </summary>
            /// <param name="context">An System.ComponentModel.ITypeDescriptorContext object that provides
            /// a format context.</param>
            /// <param name="culture">A System.Globalization.CultureInfo object. If null is passed, the current
            /// culture is assumed.</param>
            /// <param name="value">The object to convert.</param>
            /// <param name="destinationType">The System.Type to convert the value parameter to.</param>
            /// <returns>An System.Object that represents the converted value.</returns>
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                // The cast throws if value is not a GeocodingPoint.
                var gp = (GeocodingPoint)value;
                if (destinationType == typeof(string))
                {
                    return gp.Latitude.ToString(CultureInfo.InvariantCulture) + ", " + gp.Longitude.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// JSON reads and writes the point as a single string value by delegating to the type
        /// converter.
        /// </summary>
        private class GeocodingPointJsonConverter : Newtonsoft.Json.JsonConverter
        {
            private readonly GeocodingPointTypeConverter converter = new GeocodingPointTypeConverter();

            public override bool CanRead => true;

            public override bool CanWrite => true;

            public override bool CanConvert(Type objectType)
            {
                return typeof(GeocodingPoint).IsAssignableFrom(objectType);
            }

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
            {
                // The current token's value is handed to ConvertFrom, so the token must be a
                // string or one of the other accepted types.
                return converter.ConvertFrom(reader.Value);
            }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
            {
                writer.WriteValue(converter.ConvertTo(value, typeof(string)));
            }
        }
    }
}
