using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Eltador.SiteContext.Maps
{
    /// <summary>
    /// One map image tile: its key and the task that delivers its image.
    /// </summary>
    public struct MapTile
    {
        public MapTileKey Key { get; set; }

        public Task<BitmapSource> Image { get; set; }

        /// <summary>
        /// Compares tiles by key only, so a set of tiles holds one tile per key.
        /// </summary>
        public class KeyComparer : IEqualityComparer<MapTile>
        {
            public static readonly KeyComparer Instance = new KeyComparer();

            public bool Equals(MapTile x, MapTile y)
            {
                return x.Key == y.Key;
            }

            public int GetHashCode(MapTile tile)
            {
                return tile.Key.GetHashCode();
            }
        }
    }
}
