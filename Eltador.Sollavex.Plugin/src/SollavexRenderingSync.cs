/*
 * Provides the CAD rendering-sync entry points for Sollavex. ExportAndStartLiveSyncAsync builds a
 * session from the factory, ties the session's closing to the cancellation token, and runs a full
 * export of the active document before returning the session. StopAllLiveSyncAsync finds the
 * running session through the shared rendering state, while the two events only relay requests to
 * their subscribers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Eltador.Async;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;

namespace Eltador.Sollavex.Plugin
{
    public class SollavexRenderingSync : ICadRenderingSync
    {
        private readonly ICadDocuments _documents;
        private readonly IRenderingSessionFactory _renderingSessionFactory;
        private readonly ICurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly ILogger _logger;

        public event EventHandler<AsyncEventArgs>? StartRendererRequested;
        public event EventHandler<AsyncEventArgs>? OpenDocumentPanelRequested;

        public SollavexRenderingSync(ICadDocuments documents, IRenderingSessionFactory renderingSessionFactory, ICurrentRenderingStateProvider currentRenderingStateProvider, ILogger logger)
        {
            _documents = documents;
            _renderingSessionFactory = renderingSessionFactory;
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _logger = logger;
        }

        public async Task RaiseStartRendererAsync()
        {
            await StartRendererRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        public async Task<ICadRenderingSession> ExportAndStartLiveSyncAsync(ILiveViewport viewport, CancellationToken cancellationToken)
        {
            var session = _renderingSessionFactory.Create(viewport, cancellationToken);
            // When the token is cancelled, the session is closed without being awaited, and any
            // exception from CloseAsync is logged instead of thrown.
            cancellationToken.Register(() => session.CloseAsync().FireAndForget(e => _logger.LogException(e)));

            // Throws InvalidCastException unless the active document is a Sollavex document.
            var doc = (ISollavexDocument)_documents.ActiveDocument;
            // If the export throws, the exception reaches the caller and the session is not
            // returned.
            await session.ExecuteFullExportOnDocumentAsync(doc);

            return session;
        }

        public Task PreselectViewForNextStartAsync(ICadView view)
        {
            // We will use the active view anyway and adapt to selected views while we are running.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Graphics overrides are not used, so the call completes at once.
        /// </summary>
        public Task SetGraphicsOverrideStateAsync(bool isEnabled) => Task.CompletedTask;

        public async Task StopAllLiveSyncAsync()
        {
            // The session is read from the shared rendering state, which a full export sets and
            // CloseAsync clears; when it is null, nothing happens.
            var session = _currentRenderingStateProvider.CurrentState.Session;
            if (session != null)
            {
                await session.StopLiveSyncAsync();
            }
        }
    }
}
