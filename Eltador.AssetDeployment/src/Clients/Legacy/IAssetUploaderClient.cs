/*
 * Contract for the upload sequence: the URI returned by RequestAssetUploadAsync is the target that
 * UploadAssetAsync takes, as bytes or a stream.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Eltador.AssetDeployment.Dtos.Legacy;

namespace Eltador.AssetDeployment.Clients.Legacy;

public interface IAssetUploaderClient
{
    Task<string> RequestAssetUploadAsync(Guid identifier, string assetName);

    Task UploadAssetAsync(string targetUri, byte[] payload);

    Task UploadAssetAsync(string targetUri, Stream payload);

    Task CompleteAssetUploadAsync(AssetUploadCompletionRequest request);
}
