/*
 * Creates collaboration image resources and serves their full images and thumbnails as tasks
 * cached per resource id. CreateImage decodes the supplied data and builds a thumbnail if none is
 * supplied. It then registers the resource with IssuesProvider and seeds both caches under the
 * returned id. The Get methods read the matching cache. On a miss or a faulted or canceled entry,
 * they load the resource or its preview through IssuesProvider and decode it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Eltador.Collaboration;

namespace Eltador.Gui.Collaboration
{
    public class CollaborationImageProvider : ICollaborationImageProvider
    {
        /// <summary>
        /// Each entry holds one decode task per id, and every caller asking for that id receives
        /// the same task instance.
        /// </summary>
        private readonly Dictionary<Guid, Task<BitmapSource>> _imageCache;
        private readonly Dictionary<Guid, Task<BitmapSource>> _thumbnailCache;

        public ICollaborationIssuesProvider IssuesProvider { get; }

        public CollaborationImageProvider(ICollaborationIssuesProvider issuesProvider)
        {
            _imageCache = new Dictionary<Guid, Task<BitmapSource>>();
            _thumbnailCache = new Dictionary<Guid, Task<BitmapSource>>();
            IssuesProvider = issuesProvider;
        }

        public Guid CreateImage(CollaborationResourceData data)
        {
            // The false passed as continuation state is the same thumbnail flag that
            // DecodeLoadedResourceAsync passes when decoding full images.
            var imageTask = Task.FromResult(data).ContinueWith(CollaborationImageGenerator.DecodeImageResource, false);
            Task<BitmapSource> thumbnailTask;
            // Without preview data, the thumbnail is built from the decoded image and encoded into
            // a new data object, so the resource registered below carries a preview.
            if (data.PreviewData == null)
            {
                var thumbnail = CollaborationImageGenerator.CreateThumbnailImage(imageTask);
                data = new CollaborationResourceData(data.Name, data.Data, CollaborationImageGenerator.EncodeImageResource(thumbnail));
                thumbnailTask = Task.FromResult(thumbnail);
            }
            else
            {
                thumbnailTask = Task.FromResult(data).ContinueWith(CollaborationImageGenerator.DecodeImageResource, true);
            }

            var guid = IssuesProvider.CreateResource(data);
            _imageCache[guid] = imageTask;
            _thumbnailCache[guid] = thumbnailTask;
            return guid;
        }

        public Task<BitmapSource> GetThumbnailAsync(Guid guid, CancellationToken cancellationToken = default)
        {
            return GetImageInternalAsync(_thumbnailCache, guid, cancellationToken);
        }

        public Task<BitmapSource> GetImageAsync(Guid guid, CancellationToken cancellationToken = default)
        {
            return GetImageInternalAsync(_imageCache, guid, cancellationToken);
        }

        private Task<BitmapSource> GetImageInternalAsync(Dictionary<Guid, Task<BitmapSource>> source, Guid guid, CancellationToken cancellationToken = default)
        {
            if (guid == default)
            {
                return Task.FromResult<BitmapSource>(null);
            }

            // A cached task is shared, so the token of the call that started a load governs it;
            // later callers get that task whatever token they pass.
            if (!source.TryGetValue(guid, out var task) || task.IsFaulted || task.IsCanceled)
            {
                bool isThumbnail = source == _thumbnailCache;
                var resourceTask = isThumbnail ? IssuesProvider.LoadPreviewResourceAsync(guid, cancellationToken) : IssuesProvider.LoadResourceAsync(guid, cancellationToken);
                // Decoding runs only if loading succeeds. After a failure or cancellation the
                // cached task carries that outcome, and the next request for that id loads again.
                task = source[guid] = DecodeLoadedResourceAsync(resourceTask, isThumbnail);
            }
            return task;
        }

        private static async Task<BitmapSource> DecodeLoadedResourceAsync(Task<CollaborationResourceData> resourceTask, bool isThumbnail)
        {
            // Awaiting first makes this task fault or cancel with the load. ConfigureAwait(false)
            // lets decoding continue off the caller's context.
            await resourceTask.ConfigureAwait(false);
            return CollaborationImageGenerator.DecodeImageResource(resourceTask, isThumbnail);
        }
    }
}
