using Eltador.RendererAssetLibrary;

namespace Eltador.Gui.RendererAssetLibrary
{
    /// <summary>
    /// The data context of the asset placement panel of the renderer window.
    /// </summary>
    public class AssetLibraryPanelViewModel
    {
        public AssetLibraryPanelViewModel(RendererAssetInteractionController rendererAssetInteractionController)
        {
            AssetTransformationViewModel = new AssetTransformationViewModel(rendererAssetInteractionController);
        }

        public AssetTransformationViewModel AssetTransformationViewModel { get; }
    }
}
