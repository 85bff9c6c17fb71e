/*
 * Account panorama operations. They fetch image bytes by Guid, adjust or download thumbnails over
 * a string-keyed PanoramaData dictionary, and upload, delete or replace entries. Upload and
 * replace report ByteCountProgress, and replace also takes a target Guid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eltador.Panorama
{
    public interface IAccountPanoramaProvider
    {
        Task<byte[]> GetPanoramaImageAsync(Guid accountViewId);

        Task AdjustForUploadedPanoramasAsync(IDictionary<string, PanoramaData> panoramas);

        Task DownloadThumbnailsAsync(IDictionary<string, PanoramaData> panoramas, Action<PanoramaReadEventArgs> onFinished);

        Task UploadAsync(PanoramaData panorama, IProgress<ByteCountProgress> progress);

        Task DeleteAsync(PanoramaData panorama);

        Task<PanoramaData> ReplaceAsync(PanoramaData sourcePanoramaData, IProgress<ByteCountProgress> progress, Guid targetId);
    }
}
