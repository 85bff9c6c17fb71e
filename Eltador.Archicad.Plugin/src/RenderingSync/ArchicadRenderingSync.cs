/*
 * Starts and stops live rendering sessions for Archicad. ExportAndStartLiveSyncAsync wraps the
 * caller's viewport in a SynchronizedLiveViewport that uses this class's event queue. It then has
 * the factory build a session and initializes that session with the active document. All of this
 * runs through the dispatcher, which flushes the same queue. Stopping finds the session through
 * the state provider, not through a list kept here. Renderer start requests are passed on to
 * subscribers as an event.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.DependencyInjection;
using Eltador.Archicad.Plugin.Documents;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Threading;
using CadRenderingSync = Eltador.Cad.RenderingSync.ICadRenderingSync;

namespace Eltador.Archicad.Plugin.RenderingSync;

public class ArchicadRenderingSync : IArchicadRenderingSync
{
    private readonly ICadDocuments _documents;
    private readonly ICadDispatcher _dispatcher;
    private readonly ArchicadRenderingSessionFactory _renderingSessionFactory;
    /// <summary>
    /// Every viewport wrapper built here shares this one queue, and the dispatcher flushes it after
    /// session creation.
    /// </summary>
    private readonly ISynchronizedEventQueue _eventQueue;
    private readonly ILogger _logger;
    private readonly CurrentRenderingStateProvider _stateProvider;

    /// <inheritdoc />
    public event EventHandler<AsyncEventArgs>? StartRendererRequested;
    public event EventHandler<AsyncEventArgs>? OpenDocumentPanelRequested;

    public ArchicadRenderingSync(ICadDocuments documents, ICadDispatcher dispatcher,
        ArchicadRenderingSessionFactory renderingSessionFactory, ISynchronizedEventQueue eventQueue, ILogger logger,
        CurrentRenderingStateProvider stateProvider)
    {
        _stateProvider = stateProvider;
        _documents = documents;
        _dispatcher = dispatcher;
        _renderingSessionFactory = renderingSessionFactory;
        _eventQueue = eventQueue;
        _logger = logger;
    }

    public async Task<ICadRenderingSession> ExportAndStartLiveSyncAsync(ILiveViewport viewport,
        CancellationToken cancellationToken)
    {
        return await _dispatcher.InvokeAndFlushAsync(_eventQueue, () =>
            {
                var renderingSession = _renderingSessionFactory.CreateRenderingSession(new SynchronizedLiveViewport(viewport, _eventQueue));
                // A non-null active document that is not an ArchicadDocument makes this cast throw
                // InvalidCastException.
                renderingSession.Initialize((ArchicadDocument)_documents.ActiveDocument);
                return renderingSession;
            },
            DispatchSource.Internal);
    }

    /// <inheritdoc />
    public Task PreselectViewForNextStartAsync(ICadView view)
    {
        // Not currently implemented on Archicad.
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task SetGraphicsOverrideStateAsync(bool isEnabled)
    {
        // Not currently implemented on Archicad.
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public async Task StopAllLiveSyncAsync()
    {
        // Archicad runs one session at a time: the current one.
        if (_stateProvider.CurrentState.Session is { } session)
        {
            // When the state holds no session, this method does nothing and returns.
            await session.StopLiveSyncAsync();
        }
    }

    /// <inheritdoc />
    public async Task RequestStartRendererAsync()
    {
        // Subscribers to StartRendererRequested do the actual starting; this class only raises the
        // event.
        await StartRendererRequested.InvokeAsync(this, new AsyncEventArgs());
    }
}
