using System;

namespace Eltador.SiteModels.Maps
{
    /// <summary>
    /// Represents a complete key to a tile in a map.
    /// </summary>
    public struct MapTileKey
    {
        private readonly int _x;
        private readonly int _y;
        private readonly int _zoomLevel;

        /// <summary>
        /// Creates a new <see cref="MapTileKey" /> using the specified tile coordinates and zoom level.
        /// </summary>
        /// <param name="x">The 0-based index of the tile in the X (horizontal) direction.</param>
        /// <param name="y">The 0-based index of the tile in the Y (vertical) direction.</param>
        /// <param name="zoom">The zoom level of the tile. Valid values are in the range 0 through 19 inclusive.</param>
        public MapTileKey(int x, int y, int zoom)
        {
            // The zoom limit also keeps 2^zoom well inside int range for the index checks and the
            // shift arithmetic.
            if (zoom < 0 || zoom > 19)
                throw new ArgumentOutOfRangeException(nameof(zoom), @"Zoom level must be in the range 0-19.");

            int maxTile = GeographicTileSpaceConverter.GetMaxTileIndex(zoom);
            // Indices must lie in [0, 2^zoom - 1]. At zoom 0 the only valid tile is (0, 0).
            if (x < 0 || x > maxTile)
                throw new ArgumentOutOfRangeException(nameof(x));
            if (y < 0 || y > maxTile)
                throw new ArgumentOutOfRangeException(nameof(y));

            this._x = x;
            this._y = y;
            this._zoomLevel = zoom;
        }

        /// <summary>
        /// Gets the 0-based index of the tile in the X (horizontal) direction.
        /// </summary>
        public int X
        {
            get { return _x; }
        }

        /// <summary>
        /// Gets the 0-based index of the tile in the Y (vertical) direction.
        /// </summary>
        public int Y
        {
            get { return _y; }
        }

        /// <summary>
        /// Gets the zoom level of the tile. Valid values are in the range 0 through 19 inclusive.
        /// </summary>
        public int Zoom
        {
            get { return _zoomLevel; }
        }

        public static bool operator ==(MapTileKey left, MapTileKey right)
        {
            return left.X == right.X && left.Y == right.Y && left.Zoom == right.Zoom;
        }

        public static bool operator !=(MapTileKey left, MapTileKey right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            if (obj is MapTileKey other)
                return this == other;
            return false;
        }

        /// <summary>
        /// The result is combined from all three components in a fixed order, matching the fields
        /// compared by ==. Overflow is allowed to wrap by the unchecked block.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 1892950813;
                hashCode = hashCode * -1521134295 + X.GetHashCode();
                hashCode = hashCode * -1521134295 + Y.GetHashCode();
                hashCode = hashCode * -1521134295 + Zoom.GetHashCode();
                return hashCode;
            }
        }
    }
}
