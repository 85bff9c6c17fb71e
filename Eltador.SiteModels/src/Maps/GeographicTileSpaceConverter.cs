using System;
using System.Windows;

using GlmSharp;

using Eltador.SiteModels.Geocoding;

using Support;

namespace Eltador.SiteModels.Maps
{
    /// <summary>
    /// Provides methods for converting between a geographic coordinate space and the zoomable tile space used for rendering map image tiles.
    /// </summary>
    /// <remarks> This implementation is equivalent to that used by the OpenStreetMap project for tile space calculations.
    /// See http://wiki.openstreetmap.org/wiki/Slippy_map_tilenames for more information. </remarks>
    public static class GeographicTileSpaceConverter
    {
        public const int TilePixelSize = 256;

        /// <summary>
        /// The circumference of the earth at the equator in metres.
        /// </summary>
        private const double EquatorCircumference = 40075016.686;

        /// <summary>
        /// Tile coordinates are clamped to [0, maxTile] before flooring. This keeps points on the
        /// far edge, such as longitude 180 or latitudes beyond the projection limit, on a valid
        /// tile instead of failing the MapTileKey range checks.
        /// </summary>
        public static MapTileKey GetKeyFromLocation(GeocodingPoint point, int zoom)
        {
            int maxTile = GetMaxTileIndex(zoom);
            Point tilePoint = GetTileLocation(point, zoom);
            tilePoint.X = MathHelper.Clamp<double>(tilePoint.X, 0d, maxTile);
            tilePoint.Y = MathHelper.Clamp<double>(tilePoint.Y, 0d, maxTile);
            return new MapTileKey((int)Math.Floor(tilePoint.X), (int)Math.Floor(tilePoint.Y), zoom);
        }

        public static Point GetTileLocation(GeocodingPoint point, int zoom)
        {
            return GetTileLocation((Point)point, zoom);
        }

        /// <summary> Projects geographic coordinates onto the pixel-, or meter-, based tiled map space. </summary>
        /// <param name="point"> The point to be projected. Its X coordinate should be longitude and its Y coordinate should be latitude.
        /// </param>
        /// <param name="zoom"> The tile zoom level. </param>
        /// <returns> A point with X and Y coordinates representing the position of the original point in pixels (or meters) with
        /// respect to the tile-map-space. </returns>
        public static Point GetTileLocation(Point point, int zoom)
        {
            // Web Mercator forward projection. At zoom 2 (4 tiles across), longitude 0 gives X =
            // 180/360*4 = 2, and latitude 0 gives Y = (1 - ln(1)/pi)/2*4 = 2. At the poles the log
            // diverges, so Y becomes infinite.
            return new Point((point.X + 180) / 360 * (1 << zoom),
                (1 - Math.Log(Math.Tan(AngleConversion.ToRadians(point.Y)) + 1 / Math.Cos(AngleConversion.ToRadians(point.Y))) / Math.PI) / 2
                * (1 << zoom));
        }

        /// <summary> Projects coordinates from the tiled map space onto the geographic space. </summary>
        /// <param name="tileLocation"> The point in map space that will be projected to geographic coordinates. The X ordinate
        /// should be the tile index in the horizontal direction and the Y value should be the tile index in the vertical direction.
        /// </param>
        /// <param name="zoom"> The current zoom level. </param>
        /// <returns> A WGS84 latitude-longitude point that corresponds to the original point in tile space. The X component of
        /// the return value is longitude and the Y is latitude. </returns>
        public static Point GetLongLat(Point tileLocation, int zoom)
        {
            // n is the inverse of the Y mapping. Tile Y 0 gives n = pi, the top edge at about
            // 85.05 degrees, and Y = 2^zoom gives -pi.
            double n = Math.PI - 2 * Math.PI * tileLocation.Y / (1 << zoom);
            return new Point(tileLocation.X / (1 << zoom) * 360 - 180,
                180 / Math.PI * Math.Atan(0.5 * (Math.Exp(n) - Math.Exp(-n))));
        }

        public static int GetMaxTileIndex(int zoom)
        {
            // There are 2^zoom tiles per axis, indexed from 0. For zoom 3 the maximum index is 7.
            return (int)Math.Pow(2, zoom) - 1;
        }

        /// <summary>
        /// Determines the current number of metres per pixel at the specified latitude and zoom.
        /// </summary>
        /// <param name="latitude"> The latitude of the region being examined. </param>
        /// <param name="zoom"> The current zoom level. </param>
        /// <returns> The number of metres corresponding to the width and length of each map pixel, at the current latitude and
        /// zoom. </returns>
        public static double MetresPerPixel(double latitude, int zoom)
        {
            // 2^(zoom+8) is the map width in pixels, since each tile is 256 pixels (2^8). At zoom
            // 0 on the equator this gives 40075016.686/256, about 156543 m per pixel.
            return EquatorCircumference * Math.Cos(AngleConversion.ToRadians(latitude)) / Math.Pow(2, zoom + 8);
        }
    }
}
