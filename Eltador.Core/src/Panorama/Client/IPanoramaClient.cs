using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Panorama.Dto;

namespace Eltador.Panorama.Client
{
    /// <summary>
    /// The panorama service: panoramas in the user's account (signed in), anonymous uploads named by license and user,
    /// and the state of anonymous uploads.
    /// </summary>
    public interface IPanoramaClient
    {
        Task<AccountPanoramaUploadData> RequestAccountPanoramaUploadAsync();

        Task<AccountPanoramaServerStateData> FinishAccountPanoramaUploadAsync(AccountPanoramaMetaData metaData);

        /// <summary>
        /// Reserves new image addresses for the account panorama <paramref name="targetId"/>.
        /// </summary>
        Task<AccountPanoramaUploadData> RequestAccountPanoramaReplaceAsync(Guid targetId);

        Task<AccountPanoramaServerStateData> FinishAccountPanoramaReplaceAsync(AccountPanoramaReplaceRequest request);

        Task<AccountPanoramaServerStateData> GetAccountPanoramaAsync(Guid accountViewId);

        Task<ICollection<AccountPanoramaServerStateData>> GetAllAccountPanoramasAsync(CancellationToken cancellationToken);

        /// <summary>
        /// True when the service deleted the panorama, false when it holds none with that id.
        /// </summary>
        Task<bool> DeleteAccountPanoramaAsync(Guid accountViewId);

        /// <summary>
        /// Reads the bytes behind an address the service handed out (image or thumbnail).
        /// </summary>
        Task<byte[]> DownloadImageAsync(string url);

        /// <summary>
        /// Puts the bytes to an upload address the service handed out.
        /// </summary>
        Task UploadPanoramaImageAsync(byte[] data, string uploadUrl, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken);

        Task<OngoingPanoramaRequest> RequestOnlinePanoramaUploadAsync(PanoramaMetaData metaData);

        /// <summary>
        /// Opens the delete link of an anonymous upload.
        /// </summary>
        Task DeleteOnlinePanoramaAsync(string deleteLink);

        Task<IEnumerable<PanoramaServerStateData>> RequestServerStateDataAsync(ICollection<Guid> viewIds);
    }
}
