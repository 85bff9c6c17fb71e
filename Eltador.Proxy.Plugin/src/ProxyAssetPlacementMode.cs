/*
 * Wraps an asset placement strategy as a placement mode and hands that strategy to the base class
 * as the source of the mode's name.
 */
using Eltador.Assets.Placement;
using Eltador.Cad.Assets;
using JetBrains.Annotations;

namespace Eltador.Proxy.Plugin
{
    public class ProxyAssetPlacementMode : AssetPlacementMode
    {
        public IAssetPlacementStrategy Strategy { get; }

        protected override object PlacementNameSource => Strategy;

        public ProxyAssetPlacementMode(IAssetPlacementStrategy strategy)
        {
            Strategy = strategy;
        }
    }
}
