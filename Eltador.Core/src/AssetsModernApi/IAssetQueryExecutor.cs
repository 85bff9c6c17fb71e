using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.Localization.Dto;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.AssetsModernApi
{
	/// <summary>
	/// Defines an object capable of executing asset queries using the new GraphQL API endpoints. 
	/// </summary>
	public interface IAssetQueryExecutor : ICategoryQueryExecutor
	{
		/// <summary>
		/// Gets the language that the query service will use for localized queries.
		/// </summary>
		CultureInfo QueryLanguage { get; }

		/// <summary>
		/// Queries for all available assets using the current reporting service endpoint.
		/// </summary>
		Task<AssetQueryResult> QueryAsync(
			string searchTerms,
			Guid? category,
			IEnumerable<Guid> tags,
			IEnumerable<Guid> variantIds,
			CancellationToken cancellationToken = default);

		/// <summary>
		/// Queries all parent assets for the given set of variant ids.
		/// </summary>
		Task<AssetQueryResult> QueryParentAssetsAsync(IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default);

		/// <summary>
		/// Queries all asset packages from the database.
		/// </summary>
		Task<AssetQueryResult> QueryAllAssetsAsync(CancellationToken cancellationToken = default);

		/// <summary>
		/// Queries for all available assets, using the current reporting service endpoint, only returning the set of identifiers found that match the given criteria.
		/// </summary>
		Task<System.Collections.Generic.ICollection<Guid>> QueryIdsAsync(
			string searchTerms,
			Guid? category,
			IEnumerable<Guid> tags,
			IEnumerable<Guid> variantIds,
			CancellationToken cancellationToken = default);

		/// <summary>
		/// Queries the renderer data for the given set of variant ids.
		/// </summary>
		Task<ICollection<AssetRenderDataResponse>> QueryRendererDataAsync(IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default);

		/// <summary>
		/// Queries all context specific asset tags
		/// </summary>
		Task<ICollection<AssetTag>> QueryTagsAsync(IEnumerable<Guid> tagIds, CancellationToken cancellationToken = default);

		/// <summary>
		/// Returns the display string for given <see cref="Localized{T}"/> of <see cref="string"/> depending on the <see cref="QueryLanguage"/>."/>
		/// </summary>
		string GetDisplayString(Localized<string> localizedString);
	}
}
