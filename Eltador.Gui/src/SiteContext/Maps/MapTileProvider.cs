using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Eltador.Network;
using Eltador.SiteContext.Geocoding;

namespace Eltador.SiteContext.Maps
{
    /// <summary>
    /// Hands out the map tiles of an area from the tile.geofabrik.de tile service (slippy-map
    /// tiles, {zoom}/{x}/{y}.png). One download task is shared per tile key while that task is
    /// alive and has not failed.
    /// </summary>
    public class MapTileProvider : IMapTileProvider
    {
        private readonly Uri _baseTileUri = new(OutsideServices.GetAddress("https://tile.geofabrik.de/"));
        private readonly IHttpProvider _httpProvider;
        private readonly ConcurrentDictionary<MapTileKey, WeakReference<Task<BitmapSource>>> _cache = new();

        private const string ApiKey = "YOUR_MAP_TILES_API_KEY";

        public MapTileProvider(IHttpProvider httpProvider)
        {
            _httpProvider = httpProvider;
        }

        public ICollection<MapTileKey> GetMapTileKeys(GeocodingBounds bounds, int zoom)
        {
            var topLeftKey = GetKeyFromLocation(bounds.TopLeft, zoom);
            var bottomRightKey = GetKeyFromLocation(bounds.BottomRight, zoom);

            // Rows are ordered here, as the corners may come either way round; both ends of the
            // ranges are inclusive.
            int minY = Math.Min(topLeftKey.Y, bottomRightKey.Y);
            int maxY = Math.Max(topLeftKey.Y, bottomRightKey.Y);

            var keys = new List<MapTileKey>();
            for (var x = topLeftKey.X; x <= bottomRightKey.X; x++)
            {
                for (var y = minY; y <= maxY; y++)
                {
                    keys.Add(new MapTileKey(x, y, zoom));
                }
            }

            return keys;
        }

        public MapTile GetMapTile(MapTileKey key)
        {
            Task<BitmapSource> imageTask = null;

            _ = _cache.AddOrUpdate(key,
                _ =>
                {
                    imageTask = DownloadTileImageAsync(key);
                    return new WeakReference<Task<BitmapSource>>(imageTask);
                },
                (_, reference) =>
                {
                    // A collected, faulted or cancelled download is started again.
                    if (!reference.TryGetTarget(out imageTask) || imageTask.IsFaulted || imageTask.IsCanceled)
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
            using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(_baseTileUri, $"{ApiKey}/{key.Zoom}/{key.X}/{key.Y}.png"));
            using var response = await _httpProvider.SendAsync(request).ConfigureAwait(false);
            // A failed request leaves the task faulted, so the tile is requested again later.
            _ = response.EnsureSuccessStatusCode();
            using Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

            var bitmap = new CachedBitmap(BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad), BitmapCreateOptions.None, BitmapCacheOption.Default);
            // Frozen, so the UI thread can use the bitmap made on a pool thread.
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// The key of the tile holding the point. Tile coordinates are clamped to the map first, so
        /// a point on the far edge (longitude 180, latitudes beyond the projection) still has one.
        /// </summary>
        private static MapTileKey GetKeyFromLocation(GeocodingPoint point, int zoom)
        {
            int maxTile = GeographicTileSpaceConverter.GetMaxTileIndex(zoom);
            var tileLocation = GeographicTileSpaceConverter.GetTileLocation(point, zoom);
            return new MapTileKey((int)Math.Floor(Math.Clamp(tileLocation.x, 0d, maxTile)), (int)Math.Floor(Math.Clamp(tileLocation.y, 0d, maxTile)), zoom);
        }
    }
}
