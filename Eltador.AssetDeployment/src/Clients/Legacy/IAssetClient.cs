/*
 * Contract for reading asset metadata in a given language, either by identifier or through a query
 * request, and for checking a collection of asset identifiers against the service.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using Eltador.AssetDeployment.Dtos.Legacy;

namespace Eltador.AssetDeployment.Clients.Legacy;

public interface IAssetClient
{
    Task<AssetMetadataResponse> GetMetadataAsync(Guid id, CultureInfo activeLanguage, CancellationToken cancellationToken = default);

    Task<AssetMetadataQueryResponse> GetMetadataAsync(AssetMetadataQueryRequest request, CultureInfo activeLanguage, CancellationToken cancellationToken = default);

    Task<ICollection<Guid>> ValidateAssetsAsync(ICollection<Guid> identifiers, CancellationToken cancellationToken = default);
}
