using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Eltador.AssetDeployment.Dtos.Legacy;

namespace Eltador.AssetDeployment.Clients.Legacy;

/// <summary>
/// Contract for reading icons with their identifiers and download addresses.
/// </summary>
public interface IAssetIconClient
{
    /// <summary>
    /// Returns all icons currently stored in the web service's database with their associated IDs and download URLs.
    /// </summary>
    /// <param name="cancellationToken">An instance of <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>An awaitable task.</returns>
    Task<ICollection<DownloadUrlResponse>> GetAllIconsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns all icons specified by their GUID currently stored in the web service's database with their associated IDs and download URLs.
    /// </summary>
    /// <param name="iconGuids">The GUIDs of the icons to look up.</param>
    /// <param name="cancellationToken">An instance of <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>An awaitable task.</returns>
    Task<ICollection<DownloadUrlResponse>> GetIconsAsync(ICollection<Guid> iconGuids, CancellationToken cancellationToken = default);
}
