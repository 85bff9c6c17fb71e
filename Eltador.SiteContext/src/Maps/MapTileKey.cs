/*
 * Identifies one map tile by column, row and zoom, and the constructor rejects a zoom outside 0 to
 * 19 or a coordinate outside that zoom's grid. Equality and hashing use all three values, so keys
 * can serve in dictionaries.
 */
using System;

namespace Eltador.SiteContext.Maps
{
    public struct MapTileKey
    {
        public MapTileKey(int x, int y, int zoom)
        {
            if (zoom < 0 || zoom > 19)
            {
                throw new ArgumentOutOfRangeException(nameof(zoom), "Zoom levels are 0-19.");
            }

            // Both x and y must lie from zero up to this maximum, inclusive.
            var maxTileIndex = GeographicTileSpaceConverter.GetMaxTileIndex(zoom);

            if (x < 0 || x > maxTileIndex)
            {
                throw new ArgumentOutOfRangeException(nameof(x));
            }

            if (y < 0 || y > maxTileIndex)
            {
                throw new ArgumentOutOfRangeException(nameof(y));
            }

            this.X = x;
            this.Y = y;
            this.Zoom = zoom;
        }
        public int X { get; }
        public int Y { get; }
        public int Zoom { get; }

        public static bool operator==(MapTileKey left, MapTileKey right)
        {
            return left.X == right.X && left.Y == right.Y && left.Zoom == right.Zoom;
        }
        public static bool operator!=(MapTileKey left, MapTileKey right)
        {
            return !(left == right);
        }
        public override bool Equals(object obj)
        {
            // Null or any other type gives false.
            if (obj is MapTileKey casted)
                return this == casted;

            return false;
        }
        public override int GetHashCode()
        {
            var hash = 1892950813;
            // Each step multiplies the running hash before adding a field, so swapping X and Y
            // usually changes the result; overflow wraps under default unchecked arithmetic.
            hash = (hash * -1521134295) + X.GetHashCode();
            hash = (hash * -1521134295) + Y.GetHashCode();
            hash = (hash * -1521134295) + Zoom.GetHashCode();
            return hash;
        }
    }
}
