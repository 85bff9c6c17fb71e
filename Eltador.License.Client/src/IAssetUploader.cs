/*
 * Declares asynchronous asset-upload calls: get an upload URL string for an asset id and file
 * name, send bytes or a stream to such a URL, and complete the upload with a request object.
 */
using System.Threading.Tasks;
using Eltador.AssetManagement;

namespace LicenseClient
{
    public interface IAssetUploader
    {
        Task<string> GetAssetUploadUrl(System.Guid assetId, string fileName);
        Task CompleteAssetUpload(Eltador.AssetManagement.AssetUploadCompletionRequest request);
        Task UploadAsset(string uploadUrl, byte[] data);
        Task UploadAssetStream(string uploadUrl, System.IO.Stream data);
    }
}
