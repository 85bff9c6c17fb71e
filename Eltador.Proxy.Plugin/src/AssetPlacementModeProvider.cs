/*
 * Wraps each host placement strategy in a ProxyAssetPlacementMode, in the host's order, once at
 * construction; the list is not rebuilt afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Eltador.Assets.Placement;
using Eltador.Cad.Assets;

namespace Eltador.Proxy.Plugin
{
	public class AssetPlacementModeProvider : IAssetPlacementModeProvider
	{
		public IReadOnlyCollection<AssetPlacementMode> PlacementModes { get; }

		public AssetPlacementMode DefaultPlacementMode { get; }

		public AssetPlacementModeProvider(ICadAssets assets)
		{
			var strategies = assets.PlacementStrategies;

			var proxyPlacementModes = new List<AssetPlacementMode>();
			foreach (var strategy in strategies)
			{
				proxyPlacementModes.Add(new ProxyAssetPlacementMode(strategy));
			}

			PlacementModes = proxyPlacementModes;
			// The first strategy becomes the default; with no strategies the default is null.
			DefaultPlacementMode = proxyPlacementModes.FirstOrDefault();
		}

	}

}
