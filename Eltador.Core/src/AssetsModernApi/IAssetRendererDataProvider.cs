using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Renderer;

namespace Eltador.AssetsModernApi
{
	/// <summary>
	/// Provides the renderer data of assets in the local download cache.
	/// </summary>
	public interface IAssetRendererDataProvider
	{
		/// <summary>
		/// Which asset each downloaded variant belongs to, and the ids whose download failed.
		/// </summary>
		public record AssetDownloadResult(IReadOnlyDictionary<Guid, Guid> AssetLookup, Guid[] Failed)
		{
			/// <summary>The variant ids whose asset is in the cache.</summary>
			public IEnumerable<Guid> Succeeded => AssetLookup.Keys;
		}

		/// <summary>
		/// Gets the id of the asset holding the variant of the given key, or null when no cached asset holds it.
		/// </summary>
		Guid? FindAssetId(AssetModelKey modelKey);

		/// <summary>
		/// Downloads the renderer data of the assets of the given variants into the cache.
		/// </summary>
		Task<AssetDownloadResult> DownloadAssetsToCacheAsync(IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default);

		/// <summary>
		/// Gets the path of the cached renderer data (definition or glTF model) of the given key.
		/// </summary>
		string GetPathToCachedAssetRendererData(AssetModelKey modelKey);

		/// <summary>
		/// Gets the path of the cached glTF model of the given key.
		/// </summary>
		string GetPathToCachedAssetGltfModel(AssetModelKey modelKey);
	}
}
