/*
 * View manager that passes its views, window, projection, environment, document observer and
 * logger dependencies to the shared base and answers viewport capture through the injected live
 * viewport instead.
 */
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Gui.ViewManagement;
using Eltador.Gui.WindowManagement;
using Eltador.Renderer;
using JetBrains.Annotations;
using System.Timers;

namespace Eltador.Proxy.Plugin
{
    public class ProxyNativeViewManager : ProxyNativeViewManagerBase
    {
        private readonly ILiveViewport _liveViewport;

        /// <summary>
        /// Every argument except the live viewport goes to the base class; the live viewport is
        /// kept only for capture.
        /// </summary>
        public ProxyNativeViewManager(ILiveViewport liveViewport, ICadViews views, MainWindowManager mainWindowManager,
            IEltadorCameraProjectionState cameraProjectionState, ICadEnvironment environment, IRendererActiveDocumentObserver rendererActiveDocumentObserver,
            ICadDocuments documents, [NotNull] ILogger logger)
            : base(views, mainWindowManager, cameraProjectionState, environment, rendererActiveDocumentObserver, documents, logger)
        {
            _liveViewport = liveViewport;
        }

        /// <summary>
        /// The asynchronous capture is waited on synchronously, so the caller's thread blocks until
        /// it finishes and any exception from the task is rethrown directly rather than wrapped.
        /// </summary>
        public override ViewportSnapshot CaptureCurrentViewport()
        {
            // Capture is delegated to the live viewport rather than the base view manager.
            return _liveViewport.CaptureCurrentViewportAsync().GetAwaiter().GetResult();
        }
    }
}
