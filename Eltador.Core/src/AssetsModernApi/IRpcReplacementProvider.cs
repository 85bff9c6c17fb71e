using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.AssetsModernApi
{
	/// <summary>
	/// Provides access to remotely stored replacement asset packages for renderer per context substitution.
	/// </summary>
	public interface IRpcReplacementProvider
	{
		/// <summary>
		/// Downloads the asset replacements for the given enumerable of asset ids to a dedicated sub-directory in the package cache directory asynchronously.
		/// </summary>
		/// <returns>returns the assets with repalcemnets, and the assets without replacements</returns>
		Task<(Guid[] withReplacement, Guid[] withoutReplacement)> DownloadRpcReplacementsToCacheAsync(IEnumerable<Guid> assets, CancellationToken cancellationToken = default);

		/// <summary>
		/// Returns the path to the file defining an asset model for Eltador for unreal's REST API.
		/// </summary>
		string GetPathToCachedAssetModel(Guid asset);
	}
}
