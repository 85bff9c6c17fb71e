using Eltador.AssetDeployment.Dtos.Assets;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.AssetsModernApi
{
	/// <summary>
	/// Interface representing an object capable of executing asset category queries against a remote service.
	/// </summary>
	public interface ICategoryQueryExecutor
	{
		/// <summary>
		/// Returns a collection of all category information objects (<see cref="AssetCategory"/>) for the given identifiers.
		/// </summary>
		Task<ICollection<AssetCategory>> QueryCategoriesAsync(IEnumerable<Guid> categoryIds, CancellationToken cancellationToken = default);
	}
}
