/*
 * Connects Archicad asset handling to the shared CAD asset layer. It wraps one placement strategy,
 * reports that assets can be mirrored and scaled non-uniformly, and re-raises the strategy's
 * AssetPlaced events with itself as the sender. A request to open the asset library goes out as an
 * async event for a subscriber to handle.
 */
using Eltador.Archicad.Plugin.Assets;
using Eltador.Cad.Assets;

namespace Eltador.Archicad.Plugin.Assets;

public class ArchicadAssets : ICadAssets
{
    public IAssetPlacementStrategy[] PlacementStrategies { get; }

    public TransformationCapabilities AssetTransformationCapabilities
    {
        get
        {
            return new TransformationCapabilities
            {
                Mirroring = true,
                NonUniformScaling = true
            };
        }
    }

    public event EventHandler<AssetPlacedEventArgs> AssetPlaced;

    public event EventHandler<AsyncEventArgs> OpenAssetLibraryRequested;

    public event EventHandler<LinkAssetToFamilyEventArgs> LinkAssetToFamilyRequested;

    public ArchicadAssets(AssetPlacementStrategy assetPlacementStrategy)
    {
        PlacementStrategies = new IAssetPlacementStrategy[]
        {
            assetPlacementStrategy
        };

        // The handler passes the strategy's args through unchanged and replaces only the sender,
        // so subscribers see this object rather than the strategy.
        assetPlacementStrategy.AssetPlaced += (sender, args) =>
        {
            AssetPlaced?.Invoke(this, args);
        };
    }

    public async Task RequestOpenAssetLibraryAsync()
    {
        await OpenAssetLibraryRequested.InvokeAsync(this, new AsyncEventArgs());
    }
}
