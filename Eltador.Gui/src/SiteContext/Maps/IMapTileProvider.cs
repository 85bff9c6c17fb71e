using System.Collections.Generic;
using Eltador.SiteContext.Geocoding;

namespace Eltador.SiteContext.Maps
{
    /// <summary>
    /// Hands out the map image tiles of the site context map.
    /// </summary>
    public interface IMapTileProvider
    {
        MapTile GetMapTile(MapTileKey key);

        /// <summary>
        /// The keys of the tiles covering the bounds at the zoom; a higher zoom gives more keys.
        /// </summary>
        ICollection<MapTileKey> GetMapTileKeys(GeocodingBounds bounds, int zoom);
    }
}
