/*
 * Presents an asset list that has already been fetched as a paged query result with exactly one
 * page. The first page holds every asset plus the category and tag hit counts. The page-fetch
 * delegate given to the base class only returns an empty page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.WebServices;

namespace Eltador.AssetsModernApi
{
	public class AssetQueryResult : PagedQueryResult<FilterMetadataRequest, QueryAssetResponse, AssetResponse>
	{
		public int VariantCount { get; }
		public IReadOnlyDictionary<Guid, int> CategoryHits { get; }
		public IReadOnlyDictionary<Guid, int> TagHits { get; }

		protected AssetQueryResult(ICollection<AssetResponse> assetResponses, IReadOnlyDictionary<Guid, int> categoryHits, IReadOnlyDictionary<Guid, int> tagHits) : base(
			GetEmptyResponseAsync, null,
			GetSinglePageResponse(assetResponses, categoryHits, tagHits))
		{
			// Total variants across all assets, e.g. two assets with 2 and 3 variants give 5.
			VariantCount = assetResponses.Sum(asset => asset.Variants.Count);
			CategoryHits = categoryHits;
			TagHits = tagHits;
		}

		private static QueryAssetResponse GetSinglePageResponse(ICollection<AssetResponse> assetResponses, IReadOnlyDictionary<Guid, int> categoryHits, IReadOnlyDictionary<Guid, int> tagHits)
		{
			// PageSize stays at least 1, so an empty list gives PageSize 1 and TotalCount 0. The
			// hit maps are copied into new dictionaries.
			var firstPageResponse = new QueryAssetResponse
			{
				PageSize = Math.Max(assetResponses.Count, 1),
				TotalCount = assetResponses.Count,
				Values = assetResponses.ToArray(),
				CategoryHits = categoryHits.ToDictionary(e => e.Key, e => e.Value),
				TagHits = tagHits.ToDictionary(e => e.Key, e => e.Value)
			};
			return firstPageResponse;
		}
		private static Task<QueryAssetResponse> GetEmptyResponseAsync(FilterMetadataRequest request,
			PageOptions options,
			CancellationToken cancellationToken)
		{
			// Any page requested after the first comes back with no assets and no hit counts.
			var firstPageResponse = new QueryAssetResponse { Values = Array.Empty<AssetResponse>() };
			return Task.FromResult(firstPageResponse);
		}
	}
}
