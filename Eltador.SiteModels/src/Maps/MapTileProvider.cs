/*
 * Turns a geographic rectangle into the grid of tile keys that covers it at one zoom level, and
 * returns each tile with a task that downloads and decodes its image. GetMapTile caches weak
 * references to these tasks per key, so callers asking for the same tile share one download while
 * any of them still holds it. Downloads go through the injected HttpDataProvider and end as frozen
 * bitmaps.
 */
using Eltador.SiteModels.Geocoding;
using Support;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Eltador.SiteModels.Maps
{
    public class MapTileProvider : IMapTileProvider
    {
        private readonly HttpDataProvider _httpProvider;
        /// <summary>
        /// Weak references let a task be collected once no MapTile refers to it. The entry stays in
        /// the dictionary and is refilled on the next request.
        /// </summary>
        private readonly ConcurrentDictionary<MapTileKey, WeakReference<Task<BitmapSource>>> _cache
            = new ConcurrentDictionary<MapTileKey, WeakReference<Task<BitmapSource>>>();

        public MapTileProvider(HttpDataProvider httpProvider)
        {
            _httpProvider = httpProvider;
        }

        private string UrlBase => StringTable.ReadStringAt(1608);

        public ICollection<MapTileKey> GetMapTileKeys(GeocodingBounds bounds, int zoom)
        {
            var topLeftKey = GeographicTileSpaceConverter.GetKeyFromLocation(bounds.TopLeft, zoom);
            var bottomRightKey = GeographicTileSpaceConverter.GetKeyFromLocation(bounds.BottomRight, zoom);

            // Y is ordered explicitly so the loop works whichever corner maps to the larger tile
            // row. X is not ordered, so a top-left key to the right of the bottom-right key yields
            // no keys.
            int minY, maxY;
            if (topLeftKey.Y >= bottomRightKey.Y)
            {
                minY = bottomRightKey.Y;
                maxY = topLeftKey.Y;
            }
            else
            {
                minY = topLeftKey.Y;
                maxY = bottomRightKey.Y;
            }

            var keys = new List<MapTileKey>();

            // Example: keys (10,5) and (12,7) give x 10..12 by y 5..7, which is nine keys.
            for (var x = topLeftKey.X; x <= bottomRightKey.X; x++)
            {
                for (var y = minY; y <= maxY; y++)
                {
                    keys.Add(new MapTileKey(x, y, zoom));
                }
            }

            return keys;
        }

        public ICollection<MapTile> GetMapTiles(GeocodingBounds bounds, int zoom) =>
            GetMapTileKeys(bounds, zoom).Select(GetMapTile).ToArray();

        public MapTile GetMapTile(MapTileKey key)
        {
            Task<BitmapSource> imageTask = null;

            _ = _cache.AddOrUpdate(key,
                mapTileKey =>
                {
                    imageTask = DownloadTileImageAsync(key);
                    return new WeakReference<Task<BitmapSource>>(imageTask);
                },
                (mapTileKey, reference) =>
                {
                    // A collected, faulted or cancelled task is replaced inside the same
                    // reference, so a failed download is retried on the next request. A running or
                    // completed task is reused.
                    if (!reference.TryGetTarget(out imageTask) ||
                        imageTask.IsFaulted ||
                        imageTask.IsCanceled)
                    {
                       imageTask = DownloadTileImageAsync(key);
                       reference.SetTarget(imageTask);
                    }

                    return reference;
                });

            return new MapTile { Key = key, Image = imageTask };
        }

        protected virtual async Task<BitmapSource> DownloadTileImageAsync(MapTileKey key)
        {
            using var requestMessage = new HttpRequestMessage(
                HttpMethod.Get,
                string.Format(StringTable.ReadStringAt(4575), UrlBase, key.Zoom, key.X, key.Y));
            using var responseMessage = await _httpProvider.SendAsync(
                requestMessage).ConfigureAwait(false);
            // A non-success status throws here, which faults the task and makes GetMapTile
            // download the tile again.
            _ = responseMessage.EnsureSuccessStatusCode();
            using Stream stream = await responseMessage
                .Content.ReadAsStreamAsync().ConfigureAwait(false);
            return CreateBitmapSourceFromStream(stream);
        }

        private BitmapSource CreateBitmapSourceFromStream(Stream stream)
        {
            // OnLoad decodes the whole image before the stream is disposed on return. Freeze makes
            // the bitmap usable from other threads, since it is built after ConfigureAwait(false).
            var bitmap = new CachedBitmap(
                BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad),
                BitmapCreateOptions.None,
                BitmapCacheOption.Default);

            bitmap.Freeze();

            return bitmap;
        }
    }
}
