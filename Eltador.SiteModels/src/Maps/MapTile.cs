/*
 * Pairs a tile key with a task that yields the tile's bitmap, and offers a comparer that judges
 * tiles equal by key alone, ignoring the image task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Eltador.SiteModels.Maps
{
    public struct MapTile
    {
        public MapTileKey Key { get; set; }

        public Task<BitmapSource> Image { get; set; }

        public class KeyComparer : IEqualityComparer<MapTile>
        {
            public KeyComparer()
            { }

            public static readonly KeyComparer Instance = new KeyComparer();

            public bool Equals(MapTile x, MapTile y)
            {
                // Key equality compares X, Y and Zoom, so tiles at the same index but different
                // zoom levels differ.
                return x.Key == y.Key;
            }

            public int GetHashCode(MapTile tile)
            {
                return tile.Key.GetHashCode();
            }
        }
    }
}
