/*
 * An asset context menu behavior that permits nothing. Every Can check returns false, the delete
 * and select actions do nothing, and the asset context is a default instance id with a null asset.
 */
using System.Threading.Tasks;
using Eltador.Gui.RendererAssetLibrary;
using Eltador.Renderer;
using Eltador.RendererAssetLibrary;

namespace Eltador.Host
{
    public sealed class StandaloneAssetContextMenuBehavior : IAssetContextMenuBehavior
    {
        public bool CanDeleteSelectedAssets(RendererInstanceId instanceId, AssetPlacementDefinition asset)
        {
            return false;
        }

        public bool CanExecuteSelectionCommands(RendererInstanceId instanceId, AssetPlacementDefinition assetContext)
        {
            return false;
        }

        public bool CanSelectMatchingInstances(RendererInstanceId instanceId, AssetPlacementDefinition asset)
        {
            return false;
        }

        public void DeleteSelectedAssets()
        {
        }

        public Task<(RendererInstanceId instanceId, AssetPlacementDefinition asset)>
            GetAssetContextAsync()
        {
            // Completes at once with a default RendererInstanceId and a null asset, so callers
            // must handle a null asset.
            return Task.FromResult((new RendererInstanceId(), (AssetPlacementDefinition)null));
        }

        public void SelectMatchingInstances(AssetPlacementDefinition asset)
        {
        }
    }
}
