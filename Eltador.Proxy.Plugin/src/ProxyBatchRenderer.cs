/*
 * Specializes the batch renderer so that each captured renderer state carries its own world tree,
 * built from the current root instance of an injected modifiable world, in place of the world set
 * by the base state. The constructor passes every other dependency through to the base class and
 * keeps only the world for later use.
 */
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.RendererApi;
using Eltador.Screenshot;
using Eltador.WorldExport;
using Eltador.WorldTransfer;
using Eltador.Panorama;
using Eltador.Renderer;
using Eltador.ViewManagement;

namespace Eltador.Proxy.Plugin
{
    public class ProxyBatchRenderer : BatchRenderer
    {
        /// <summary>
        /// Not handed to the base class; read only when a renderer state is built.
        /// </summary>
        private readonly IModifiableWorldTree _world;

        public ProxyBatchRenderer(IEltadorInstance instance, BatchRenderingCaptureState batchRenderingCaptureState, IModifiableMaterialsCollection modifiableMaterialsCollections,
            ILiveUpdatesState liveUpdatesState, SunSettingsUpdater sunSettingsUpater, CameraParamsBuilder cameraParamsBuilder,
            SettingsDataProvider settingsDataProvider, SettingsSerializer settingsSerializer, ScreenshotInteractionService screenshotInteractionService, IEltadorView view,
            IFileSystemProvider fileSystemProvider, IDeletionQueue deletionQueue, IWorldInfoProvider worldInfoProvider, IModifiableWorldTree world,
            IEltadorViewDataManager eltadorViewDataManager, IEltadorCameraSync cameraSyncParams, IPanoramaCreator creator, PanoramaCaptureState panoramaCaptureState,
            IRendererActiveDocumentObserver rendererActiveDocumentObserver, ViewExportHelper viewExportHelper)
            : base(instance, batchRenderingCaptureState, modifiableMaterialsCollections, liveUpdatesState, sunSettingsUpater, cameraParamsBuilder, settingsDataProvider,
                  settingsSerializer, screenshotInteractionService, view,
                  fileSystemProvider, deletionQueue, worldInfoProvider, eltadorViewDataManager, cameraSyncParams, creator, panoramaCaptureState, rendererActiveDocumentObserver, viewExportHelper)
        {
            _world = world;
        }

        protected override RendererState GetCurrentRendererState()
        {
            var state = base.GetCurrentRendererState();

            // A new tree is made on each call, so the returned state never shares its tree object
            // with _world or with earlier states; it is filled from the injected world's root
            // instance as it stands at this moment.
            state.World = new ModifiableWorldTree();
            state.World.Set(_world.RootInstance);

            return state;
        }
    }
}
