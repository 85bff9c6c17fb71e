/*
 * Combined panorama access: synchronous add, save and delete, read and deleted events, upload
 * status checks, asynchronous image save, view link, upload, cloud delete, bulk load with a
 * per-panorama callback, and replace.
 */
using System;
using System.Threading.Tasks;

namespace Eltador.Panorama
{
    public interface IPanoramaProvider
    {
        void Add(PanoramaData panorama);

        void Save(string file, PanoramaData panorama);

        void Delete(string file);

       event EventHandler<PanoramaReadEventArgs> PanoramaRead;

      event EventHandler<PanoramaDeletedEventArgs> PanoramaDeleted;
 
      bool IsUploaded(PanoramaData panorama);

        bool IsUploadedWithTrial(PanoramaData panorama);

        Task<bool> TrySaveImageToFileAsync(PanoramaData panorama, string saveFile, string panoramaFile);

        string GetViewLink(PanoramaData panorama);

        /// <summary>
        /// Progress here is a double, while ReplaceAsync reports ByteCountProgress, so the two
        /// calls need different progress handlers.
        /// </summary>
        Task UploadAsync(string file, IProgress<double> progress);

        Task DeleteFromCloudAsync(string file, PanoramaData panorama);

        Task LoadAllAsync(Action<PanoramaReadEventArgs> onPanoramaLoad);

        Task ReplaceAsync(string sourceFilename, Guid targetAccountGuid, IProgress<ByteCountProgress> progress);
    }
}
