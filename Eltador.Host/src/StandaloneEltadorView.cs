using Eltador.Assets;
using Eltador.AssetsModernApi;
using Eltador.Cad.ExportedWorld;
using Eltador.EltadorSettings;
using Eltador.IO;
using Eltador.Materials;
using Eltador.Materials.Textures;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.ViewManagement;
using Eltador.WorldExport;
using Eltador.WorldTransfer;
using GlmSharp;

namespace Eltador.Host
{
    /// <summary>
    /// No CAD sends a world here: the renderer starts on an empty world, and what the host's own GUI
    /// places (assets) is kept in the modifiable world tree and materials the bootstrapper registers.
    /// </summary>
    public class StandaloneEltadorView : EltadorView
    {
        private readonly IModifiableWorldTree _worldTree;
        private readonly IModifiableMaterialsCollection _materials;

        public StandaloneEltadorView(IEltadorInstance instance, ILiveUpdatesState liveUpdatesState, IEltadorMaterialCollection materialCollection, IesLightCache iesLightCache, ILogger logger, WorldStats worldStats, SmoothedMeshGenerator smoothedMeshGenerator, IFavoriteViewSyncer favoriteViewSyncer, IRendererAssetWorldState rendererAssetWorldState, IRendererNativeMassingsWorldState rendererNativeMassingWorldState, IAssetComponentResolver assetComponentResolver, IAssetLibrarySourceState assetLibrarySourceState, RpcParser rpcParser, ISettingsDataProvider settingsDataProvider, IHostVersionReader hostVersionReader, IBumpMapTypeDetector bumpMapTypeDetector, CadMaterialConverter cadMaterialConverter, EltadorViewIdManager eltadorViewIdManager, IRendererActiveDocumentObserver rendererActiveDocumentObserver, IAssetRendererDataProvider assetRendererDataProvider, AssetLoader assetLoader, IRpcReplacementProvider rpcReplacementProvider, IModifiableWorldTree worldTree, IModifiableMaterialsCollection materials)
            : base(instance, liveUpdatesState, materialCollection, iesLightCache, logger, worldStats, smoothedMeshGenerator, favoriteViewSyncer, rendererAssetWorldState, rendererNativeMassingWorldState, assetComponentResolver, assetLibrarySourceState, rpcParser, settingsDataProvider, hostVersionReader, bumpMapTypeDetector, cadMaterialConverter, eltadorViewIdManager, rendererActiveDocumentObserver, assetRendererDataProvider, assetLoader, rpcReplacementProvider)
        {
            _worldTree = worldTree;
            _materials = materials;
        }

        /// <summary>
        /// Called once the renderer window has loaded: the world becomes an empty root (the shape
        /// every exported world has) and is sent as the first model, so the renderer gets its
        /// default materials and the initial update completes.
        /// </summary>
        public void OnRendererLoaded()
        {
            var root = new ExportedModelInstance
            {
                Id = ExportId.SpecialRootInstance,
                Definition = new ExportedModelDefinition { Id = ExportId.SpecialRootDefinition, SubInstances = [] },
                IsVisible = true,
                IsLayerVisible = true,
                Transformation = dmat4.Identity
            };
            _worldTree.Set(root);
            _materials.Clear();
            SendNewModel(null, root, _materials.CreateSnapshot());
        }
    }
}
