/*
 * Loads item thumbnails from an authenticated HTTP endpoint and shares one download task per uri
 * across all instances through a static weak cache. Setting ThumbnailUri resets the item and
 * signals a Thumbnail change. The base load override then goes through the uri-based loader, which
 * reuses a cached pending or finished task, or starts a new download.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Eltador.Authentication;
using Eltador.IO;
using Eltador.Network;

namespace Eltador.ContentTooling.Common.Gui
{
    public abstract class AuthenticatedThumbnailItem : ThumbnailItem
    {
        /// <summary>
        /// ConditionalWeakTable matches keys by reference, so a hit needs the same string instance,
        /// and an entry is dropped once that string is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<string, Task<BitmapSource>> ThumbnailCache = new ConditionalWeakTable<string, Task<BitmapSource>>();

        private readonly IHttpProviders _httpProviders;
        private string thumbnailUri;

        protected AuthenticatedThumbnailItem(IHttpProviders httpProviders)
        {
            _httpProviders = httpProviders;
        }

        protected AuthenticatedThumbnailItem(AuthenticatedThumbnailItem other)
        {
            _httpProviders = other._httpProviders;
            // Goes through the setter, so the copy also runs Clear and raises the Thumbnail
            // change.
            ThumbnailUri = other.ThumbnailUri;
        }

        protected string ThumbnailUri
        {
            get => thumbnailUri;
            set
            {
                thumbnailUri = value;
                Clear();
                RaisePropertyChanged(nameof(Thumbnail));
            }
        }

        protected override Task<BitmapSource> LoadThumbnailAsync(CancellationToken cancellationToken = default) => LoadThumbnailAsync(ThumbnailUri, cancellationToken);

        protected Task<BitmapSource> LoadThumbnailAsync(string uri, CancellationToken cancellationToken)
        {
            // A null or empty uri gives an already completed null task and is never cached.
            if (string.IsNullOrEmpty(uri))
            {
                return Task.FromResult<BitmapSource>(null);
            }

            // The statuses above RanToCompletion are Canceled and Faulted, so a failed or
            // cancelled load is retried, while pending and successful ones are shared.
            if (!ThumbnailCache.TryGetValue(uri, out Task<BitmapSource> getImage) || getImage.Status > TaskStatus.RanToCompletion)
            {
                getImage = DownloadThumbnailAsync(uri, cancellationToken);

                // Put it in the cache.
                ThumbnailCache.Remove(uri);
                // Add throws if the key already exists, which is why a stale failed task is
                // removed first.
                ThumbnailCache.Add(uri, getImage);
            }

            return getImage;
        }

        private async Task<BitmapSource> DownloadThumbnailAsync(string uri, CancellationToken cancellationToken)
        {
            var response = await _httpProviders.Authorized.GetAsync(new System.Uri(uri), cancellationToken);
            // A non-success status throws here and faults the cached task, so the next request
            // downloads again.
            response.EnsureSuccessStatusCode();

            return BitmapTools.Load(await response.Content.ReadAsStreamAsync());
        }

    }
}
