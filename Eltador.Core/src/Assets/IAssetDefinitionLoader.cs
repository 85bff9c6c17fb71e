using System;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Assets
{
	/// <summary>
	/// Loads an <see cref="AssetDefinition"/> of an asset.
	/// </summary>
	public interface IAssetDefinitionLoader
	{
		/// <summary>
		/// Retrieves the <see cref="AssetDefinition"/> of an asset.
		/// </summary>
		/// <param name="assetId">The unique identifier of the asset to retrieve the <see cref="AssetDefinition"/> for.</param>
		/// <param name="targetRevision">Currently unused.</param>
		/// <param name="cancellationToken">An optional instance of <see cref="CancellationToken"/> that allows cancelling the operation.</param>
		Task<AssetDefinition> GetDefinitionAsync(Guid assetId, int targetRevision = -1, CancellationToken cancellationToken = default);
	}
}
