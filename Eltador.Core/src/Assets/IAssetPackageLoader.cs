using System;
using System.Collections.Generic;
using System.Threading;

namespace Eltador.Assets
{
	/// <summary>
	/// Defines an interface querying and loading eltador asset packages.
	/// </summary>
	public interface IAssetPackageLoader
	{
		/// <summary>
		/// Loads the packages for the given identifiers without returning for each possible id in the set an asset name or file path.
		/// </summary>
		AssetLoadingResult LoadPackages(ICollection<Guid> assetIds, CancellationToken cancellationToken = default);
	}
}
