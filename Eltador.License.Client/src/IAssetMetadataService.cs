/*
 * Declares metadata access for assets: fetching one asset's metadata by Guid, running a query
 * described by an AssetMetadataQueryRequest, and mapping a collection of asset ids to another
 * collection of ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Eltador.AssetManagement;

namespace LicenseClient
{
	public interface IAssetMetadataService
	{
		Task<AssetMetadataResponse> GetAssetMetadataAsync(Guid assetId,
		                                                              CultureInfo culture,
		                                                              CancellationToken   cancellationToken = default);

		/// <summary>
		/// Both metadata calls take a culture; GetAssetIds below does not.
		/// </summary>
		Task<AssetMetadataQueryResponse> QueryAssetMetadataAsync(AssetMetadataQueryRequest   request,
		                                                                   CultureInfo      culture,
		                                                                   CancellationToken       cancellationToken = default);

		Task<ICollection<Guid>> GetAssetIds(ICollection<Guid> assetIds,
		                                                                       CancellationToken cancellationToken = default);
	}
}
