/*
 * Maps a placement mode back to the host strategy it wraps; the cast expects modes built by
 * AssetPlacementModeProvider, and any other subtype throws InvalidCastException.
 */
using Eltador.Assets.Placement;

namespace Eltador.Proxy.Plugin
{

    public class AssetPlacementModeAdapter : IAssetPlacementModeAdapter
    {
        public string GetDisplayText(AssetPlacementMode placementMode)
        {
            return ((ProxyAssetPlacementMode)placementMode).Strategy.DisplayName;
        }

        public Cad.Assets.IAssetPlacementStrategy GetProxyPlacementStrategy(AssetPlacementMode placementMode)
        {
            return ((ProxyAssetPlacementMode)placementMode).Strategy;
        }

    }

}
