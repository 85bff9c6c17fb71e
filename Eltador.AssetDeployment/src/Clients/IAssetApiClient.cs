using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.WebServices;

namespace Eltador.AssetDeployment.Clients;

/// <summary>
/// Represents an API client for managing assets.
/// </summary>
public interface IAssetApiClient : IReadOnlyApiClient<AssetResponse, FilterMetadataRequest>
{
    /// <summary>
    /// Returns the result of an asset query, including metadata suggestions.
    /// </summary>
    /// <param name="filter">The metadata filter request.</param>
    /// <param name="cancellationToken">An instance of a <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>A <see cref="Task"/> that represents the asynchronous operation.</returns>
    Task<QueryAssetResponse> QueryAsync(QueryMetadataRequest filter, CancellationToken cancellationToken = default);

    /// <summary>
    /// Ensures an asset document with specified metadata and language exists.
    /// </summary>
    /// <param name="request">The request containing the asset's metadata and language.</param>
    /// <param name="cancellationToken">An instance of a <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>A <see cref="Task"/> that represents the asynchronous operation.</returns>
    /// <exception cref="AssetNotFoundException"/>
    Task<AssetResponse> EnsureAsync(EnsureAssetRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Ensures asset documents for the specified range of requests exist.
    /// </summary>
    /// <param name="requests">The range of requests containing <see cref="EnsureAssetRequest"/>s.</param>
    /// <param name="cancellationToken">An instance of a <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>A <see cref="Task"/> that represents the asynchronous operation.</returns>
    Task<ICollection<AssetResponse>> EnsureRangeAsync(IEnumerable<EnsureAssetRequest> requests, CancellationToken cancellationToken = default);
}
