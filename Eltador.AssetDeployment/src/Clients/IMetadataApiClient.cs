using System.Threading;
using System.Threading.Tasks;

using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.WebServices;

namespace Eltador.AssetDeployment.Clients;

/// <summary>
/// Represents an API client for managing asset metadata.
/// </summary>
public interface IMetadataApiClient : ICrudApiClient<MetadataResponse, EnsureMetadataRequest, FilterMetadataRequest>, ICrudApiClient<MetadataResponse, EnsureMetadataRequest, EnsureMetadataRequest, EnsureMetadataRequest, FilterMetadataRequest>, IReadOnlyApiClient<MetadataResponse, FilterMetadataRequest>
{
    /// <summary>
    /// Queries metadata from various sources, grouping metadata type by language.
    /// </summary>
    /// <param name="filter">The metadata filter.</param>
    /// <param name="cancellationToken">An instance of a <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>A <see cref="QueryMetadataResponse"/> containing the queried metadata.</returns>
    Task<QueryMetadataResponse> QueryAsync(QueryMetadataRequest filter, CancellationToken cancellationToken = default);
}
