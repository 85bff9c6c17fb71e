/*
 * Holds the renderer, asset-loading, interaction and image services once and passes them into each
 * new AssetCustomizationsViewModel. Callers supply only the data that changes between calls: the
 * instances, the asset and the variant index.
 */
using Eltador.Assets.Customization;
using Eltador.AssetsModernApi;
using Eltador.Gui.Assets;
using Eltador.IO;
using Eltador.Renderer;
using Eltador.RendererAssetLibrary;
using System.Collections.Generic;

namespace Eltador.Gui.RendererAssetLibrary
{
    public class AssetCustomizationsViewModelFactory
    {
        private readonly IAssetRendererDefinitionProvider _definitionProvider;
        private readonly IAssetRendererDataProvider _dataProvider;
        private readonly AssetLoader _assetLoader;
        private readonly IRendererAssetInteractionController _interactionController;
        private readonly IImageLoader _imageLoader;

        public AssetCustomizationsViewModelFactory(
            IAssetRendererDefinitionProvider definitionProvider,
            IAssetRendererDataProvider dataProvider,
            AssetLoader assetLoader,
            IRendererAssetInteractionController interactionController,
            IImageLoader imageLoader)
        {
            _definitionProvider = definitionProvider;
            _dataProvider = dataProvider;
            _assetLoader = assetLoader;
            _interactionController = interactionController;
            _imageLoader = imageLoader;
        }

        /// <summary>
        /// Builds a fresh view model on every call. The instances sequence is handed on as given,
        /// so any deferred query in it is enumerated by the view model, not here.
        /// </summary>
        public AssetCustomizationsViewModel Generate(
            IEnumerable<(RendererInstanceId, PlacedAssetCustomizations?)> instances,
            AssetViewModel asset, 
            int variantIndex)
        {
            return new AssetCustomizationsViewModel(instances, asset, variantIndex, _definitionProvider, _dataProvider, _assetLoader, _interactionController, _imageLoader);
        }
    }
}
