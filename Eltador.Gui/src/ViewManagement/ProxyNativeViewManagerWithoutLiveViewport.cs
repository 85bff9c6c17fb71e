using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.Gui.WindowManagement;
using Eltador.Renderer;

namespace Eltador.Gui.ViewManagement
{
    /// <summary>
    /// Creates native views for a renderer without a live viewport: a new view takes the renderer's camera and
    /// date, as the base class does when nothing is captured.
    /// </summary>
    public class ProxyNativeViewManagerWithoutLiveViewport : ProxyNativeViewManagerBase
    {
        public ProxyNativeViewManagerWithoutLiveViewport(ICadViews views, MainWindowManager mainWindowManager,
            IEltadorCameraProjectionState cameraProjectionState, ICadEnvironment environment,
            IRendererActiveDocumentObserver rendererActiveDocumentObserver, ICadDocuments documents, ILogger logger)
            : base(views, mainWindowManager, cameraProjectionState, environment, rendererActiveDocumentObserver, documents, logger)
        {
        }
    }
}
