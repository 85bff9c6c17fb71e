/*
 * GetAssetContextAsync supplies the renderer instance and asset pair that the Can… checks take;
 * SelectMatchingInstances needs only the asset, and DeleteSelectedAssets takes no arguments at
 * all.
 */
using System.Threading.Tasks;
using Eltador.Renderer;
using Eltador.RendererAssetLibrary;

namespace Eltador.Gui.RendererAssetLibrary
{
    /// <summary>
    /// The actions of the renderer window's context menu on placed assets.
    /// </summary>
    public interface IAssetContextMenuBehavior
    {
        Task<(RendererInstanceId instanceId, AssetPlacementDefinition asset)> GetAssetContextAsync();

        bool CanExecuteSelectionCommands(RendererInstanceId instanceId, AssetPlacementDefinition assetContext);

        bool CanSelectMatchingInstances(RendererInstanceId instanceId, AssetPlacementDefinition asset);

        void SelectMatchingInstances(AssetPlacementDefinition asset);

        bool CanDeleteSelectedAssets(RendererInstanceId instanceId, AssetPlacementDefinition asset);

        void DeleteSelectedAssets();
    }
}
