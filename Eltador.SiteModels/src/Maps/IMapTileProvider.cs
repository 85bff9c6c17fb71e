/*
 * Declares a map tile source that returns one tile by key, or the keys or tiles covering bounds at
 * a zoom level.
 */
using Eltador.SiteModels.Geocoding;
using System.Collections.Generic;


namespace Eltador.SiteModels.Maps {
    public interface IMapTileProvider {
        MapTile GetMapTile(MapTileKey key);
        ICollection<MapTileKey> GetMapTileKeys(GeocodingBounds bounds, int zoom);
        ICollection<MapTile> GetMapTiles(GeocodingBounds bounds, int zoom);
    }
}
