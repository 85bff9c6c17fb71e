using System.Threading.Tasks;

namespace Eltador.Assets
{
	/// <summary>
	/// Interface allowing for querying the available assets and retrieving an <see cref="AssetQueryResult"/>.
	/// </summary>
	public interface IAssetDefinitionQueryProvider
	{
		/// <summary>
		/// Queries the librarys' content and returns a result of <see cref="AssetDefinition"/>.
		/// </summary>
		Task<AssetQueryResult> QueryAllAsync();

		/// <summary>
		/// Queries the asset libraries using the given specifications.
		/// </summary>
		/// <returns>An instance of <see cref="AssetQueryResult"/>.</returns>
		Task<AssetQueryResult> QueryAsync(AssetQuery query);
	}
}
