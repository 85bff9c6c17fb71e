/*
 * Online panorama operations: adjust a string-keyed PanoramaData dictionary, get deleted entries
 * from it, upload with byte-count progress, and delete.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eltador.Panorama
{
    public interface IOnlinePanoramaProvider
    {
        Task AdjustForUploadedPanoramasAsync(IDictionary<string, PanoramaData> panoramas);

        Task<IEnumerable<PanoramaData>> GetDeletedAsync(IDictionary<string, PanoramaData> panoramas);

        Task UploadAsync(PanoramaData panorama, IProgress<ByteCountProgress> progress);

        Task DeleteAsync(PanoramaData panorama);
    }
}
