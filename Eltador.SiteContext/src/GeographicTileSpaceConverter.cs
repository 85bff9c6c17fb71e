using Eltador.SiteContext.Geocoding;
using GlmSharp;
using System;

namespace Eltador.SiteContext
{
    /// <summary>
    /// Converter for lat/long within the geographic space (EPSG: 4326), to degrees within the globe tile space.
    /// https://developers.google.com/maps/documentation/javascript/examples/map-coordinates
    /// </summary>
    public static class GeographicTileSpaceConverter
    {
        /// <summary>
        /// Distance in meters around the equator of the earth. [https://en.wikipedia.org/wiki/Earth_equatorial_radius]
        /// </summary>
        private const double EquatorialCircumfrenceOfEarth = 40075016.686;

        /// <summary>
        /// Degree location in world pixel space, for a given decimal latitude/longitude.
        /// </summary>
        /// <param name="point">Latitude and longitude point.</param>
        /// <param name="zoom">Zoom.</param>
        /// <returns>Degree position in pixel space.</returns>
        public static dvec2 GetTileLocation(GeocodingPoint point, int zoom)
        {
            return GetTileLocation((dvec2)point, zoom);
        }

        /// <summary>
        /// Degree location in world pixel space, for a given decimal latitude/longitude.
        /// </summary>
        /// <param name="point">Latitude and longitude point.</param>
        /// <param name="zoom">Zoom.</param>
        /// <returns>Degree position in pixel space.</returns>
        public static dvec2 GetTileLocation(dvec2 point, int zoom)
        {
            var latitude = point.y;
            var longitude = point.x;

            // Longitude -180..180 maps linearly to 0..2^zoom. For example, longitude 0 at zoom 2
            // gives 2, and latitude 0 gives y = 2^zoom / 2. Zoom must stay within 0..30 so that 1
            // << zoom equals 2^zoom. The log term diverges at latitudes of ±90.
            var mapX = ((longitude + 180.0) / 360.0) * (1 << zoom);
            var mapY = (1.0 - Math.Log(Math.Tan(CoordinateConverter.DegreeToRadian(latitude)) + 1.0 / Math.Cos(CoordinateConverter.DegreeToRadian(latitude))) / Math.PI) / 2.0 * (1 << zoom);

            return new dvec2(mapX, mapY);
        }

        /// <summary>
        /// Decimal latitude and longitude in the spherical Mercator projection (SRID: 3857), for a given tile location (tile space) .
        /// </summary>
        /// <param name="tileLocation">Latitude and longitude point.</param>
        /// <param name="zoom">Zoom.</param>
        /// <returns>Decimal latitude and longitude.</returns>
        public static dvec2 GetLongLat(dvec2 tileLocation, int zoom)
        {
            // 0.5 * (e^n - e^-n) is sinh(n), and atan(sinh(n)) inverts the Mercator y mapping used
            // in GetTileLocation.
            var n = Math.PI - (2 * Math.PI * tileLocation.y) / (1 << zoom);

            var latitude = tileLocation.x / (1 << zoom) * 360.0 - 180.0;
            var longitude = (180.0 / Math.PI) * Math.Atan(0.5 * (Math.Exp(n) - Math.Exp(-n)));

            return new dvec2(latitude, longitude);
        }

        /// <summary>
        /// For a given zoom, gets the maximum number of tiles in X and Y directions.
        /// </summary>
        /// <param name="zoom">Zoom.</param>
        /// <returns>Max tile index.</returns>
        public static int GetMaxTileIndex(int zoom)
        {
            // For example, zoom 3 gives 7, meaning eight tiles indexed 0..7 along each axis.
            return (int)Math.Pow(2, zoom) - 1;
        }

        /// <summary>
        /// Meters-per-pixel for a given latitude and zoom.
        /// </summary>
        /// <returns>Returns meters per pixel for given latitude and zoom.</returns>
        public static double MetresPerPixel(double latitude, int zoom)
        {
            // The +8 accounts for 256-pixel tiles. For example, at the equator and zoom 0 this is
            // about 156543 m per pixel, and each zoom step halves it.
            return (EquatorialCircumfrenceOfEarth * System.Math.Cos(CoordinateConverter.DegreeToRadian(latitude))) / System.Math.Pow(2, zoom + 8);
        }
    }
}
