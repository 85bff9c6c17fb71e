/*
 * Local panorama storage addressed by file string. It lists files and asynchronously reads whole
 * panoramas, metadata, thumbnail bytes or image bytes. It synchronously saves, deletes, adds
 * (returning a string) and checks existence.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eltador.Panorama
{
    public interface ILocalPanoramaProvider
    {
        ICollection<string> GetPanoramaFiles();

        Task<PanoramaData> ReadPanoramaAsync(string panoramaFile);

        Task<PanoramaData> ReadPanoramaMetaDataAsync(string panoramaFile);

        Task<byte[]> ReadPanoramaThumbnailAsync(string panoramaFile);

        Task<byte[]> ReadPanoramaImageAsync(string panoramaFile);

        void Save(string file, PanoramaData panorama);

        void Delete(string file);

        string Add(PanoramaData panorama);

        bool PanoramaExists(string file);
    }
}
