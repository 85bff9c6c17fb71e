/*
 * Contract for downloading assets: get a revision number per identifier, request a download URL
 * per identifier, then open the render data behind one such URL as a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.AssetDeployment.Clients.Legacy;

public interface IAssetDownloadClient
{
    Task<Dictionary<Guid, int>> GetRevisionsAsync(ICollection<Guid> identifiers, CancellationToken cancellationToken = default);

    Task<Dictionary<Guid, string>> RequestDownloadUrlsAsync(ICollection<Guid> identifiers, CancellationToken cancellationToken = default);
    
    Task<Stream> DownloadRenderDataAsync(string url, CancellationToken cancellationToken = default);
}
