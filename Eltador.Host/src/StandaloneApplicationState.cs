/*
 * An ApplicationState whose GuiMode is fixed to Standalone. The bootstrapper registers it for both
 * IApplicationState and IBimModeApplicationState.
 */
using Eltador.Bim;
using Eltador.Collaboration;
using Eltador.RendererAssetLibrary;
using Eltador.Renderer;
using Eltador.SiteContext;
using Eltador.VideoRecording;
using Eltador.ViewManagement;
using Eltador.WorldTransfer;

namespace Eltador.Host
{
    public class StandaloneApplicationState : ApplicationState
    {
        public StandaloneApplicationState(BimModeState bimModeState, CollaborationModeState collaborationModeState,
            VideoEditorModeState videoEditorModeState, ViewManagementModeState viewManagementModeState,
            AssetLibraryModeState assetLibraryModeState, SelectionState selectionState,
            SiteContextModeState siteContextModeState,
            IRendererActiveDocumentObserver rendererActiveDocumentObserver, ILiveUpdatesState liveUpdatesState)
            : base(bimModeState, collaborationModeState, videoEditorModeState, viewManagementModeState,
                assetLibraryModeState, siteContextModeState, selectionState, rendererActiveDocumentObserver,
                liveUpdatesState)
        {
            GuiMode = GuiMode.Standalone;
        }
    }
}
