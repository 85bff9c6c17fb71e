using Eltador.AssetDeployment.Dtos.Assets;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.AssetsModernApi
{
	/// <summary>
	/// Defines a factory for creating instances of <see cref="LocalAssetSource"/>.
	/// </summary>
	public interface ILocalAssetSourceFactory
	{
		/// <summary>
		/// Creates an instance of <see cref="LocalAssetSource"/> from an empty query result.
		/// </summary>
		LocalAssetSource FromEmptyResult();

		/// <summary>
		/// Creates an instance of <see cref="LocalAssetSource"/> from legacy offline assets.
		/// </summary>
		LocalAssetSource FromOfflineAssets();

		/// <summary>
		/// Creates an instance of <see cref="LocalAssetSource"/> from the given asset query task.
		/// </summary>
		Task<LocalAssetSource> FromQueryAsync(Task<AssetQueryResult> queryTask, CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets whether a directory is a legacy asset directory.
		/// </summary>
		bool IsLegacyAssetDirectory(string directory);

		/// <summary>
		/// Loads metadata for a local asset catalog from the given path.
		/// </summary>
		AssetResponse[] LoadMetadata(string path);
	}
}
