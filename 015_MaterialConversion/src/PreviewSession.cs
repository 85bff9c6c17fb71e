/*
 * Starts a live preview of the active document. It marks the shared viewer state as running,
 * arranges for that state to be reset if the caller cancels, attaches a view of the active
 * document to the given viewport, and then hands the viewport to the request handler. Refresh
 * requests are announced to subscribers through ChangeNotifier. The four collaborators are
 * injected once and shared by every call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MaterialConversion
{
    public class PreviewSession : RenderSynchronizer
    {
        private readonly IObservableValue viewerState;
        private readonly IRequestHandler requestHandler;
        private readonly Func<CaptureService> captureServiceFactory;
        private readonly DocumentStore documentStore;

        public PreviewSession(IObservableValue viewerState, IRequestHandler requestHandler, Func<CaptureService> captureServiceFactory, DocumentStore documentStore)
        {
            this.viewerState = viewerState;
            this.requestHandler = requestHandler;
            this.captureServiceFactory = captureServiceFactory;
            this.documentStore = documentStore;
        }

        public event ChangeHandler RefreshRequested;

        public async Task RaiseRefreshAsync()
        {
            await ChangeNotifier.InvokeAsync(this.RefreshRequested, this, EventArgs.Empty);
        }

        public async Task<ServiceBase> LoadPreviewAsync(Viewport viewport, CancellationToken cancellationToken)
        {
            // Each call takes a new capture service from the factory, and that instance is the
            // value the returned task yields.
            CaptureService captureService = this.captureServiceFactory();
            this.viewerState.Subscribe(state =>
            {
                state.IsRunning = true;
                state.IsLiveUpdatesEnabled = true;
                state.RenderedDocument = (DocumentHandle)this.documentStore.ActiveDocument;
                state.LiveViewport = viewport;
            });
            // Registered after the state above is set, so cancelling the token clears the running,
            // capture, document, viewport and BIM-mode state. If the token is already cancelled,
            // Register runs this reset at once.
            cancellationToken.Register(() => this.viewerState.Subscribe(state =>
            {
                state.IsRunning = false;
                state.IsCapturing = false;
                state.RenderedDocument = null;
                state.LiveViewport = null;
                state.IsBimModeActive = false;
            }));
            DocumentView documentView = DocumentView.FromDocument(this.documentStore.ActiveDocument);
            viewport.Attach(documentView);
            // The task completes only after the request handler has finished with the attached
            // viewport; the token is not passed to the handler, so only the registered state reset
            // reacts to cancellation.
            await this.requestHandler.HandleAsync(viewport);
            return captureService;
        }

        public Task ApplyChangeAsync(ExportOptions2 options)
        {
            return Task.FromResult<int>(0);
        }
    }
}
