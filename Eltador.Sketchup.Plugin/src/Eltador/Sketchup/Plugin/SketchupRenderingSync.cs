/*
 * Starts rendering sessions for the active SketchUp document, stops them, and passes
 * start-renderer requests on as an event. Session creation and shutdown both go through the CAD
 * dispatcher, so the session list is only read or changed inside dispatched calls. Each started
 * session stays in the list until StopAllLiveSyncAsync closes all of them and clears it.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Sketchup.Plugin;

public class SketchupRenderingSync : ICadRenderingSync
{
    private readonly ICadDispatcher _cadDispatcher;
    private readonly SketchupRenderingSessionFactory _renderingSessionFactory;
    private readonly ICadDocuments _documents;
    private readonly ILogger _logger;

    public SketchupRenderingSync(ICadDispatcher cadDispatcher, SketchupRenderingSessionFactory renderingSessionFactory, ICadDocuments documents, ILogger logger)
    {
        _cadDispatcher = cadDispatcher;
        _renderingSessionFactory = renderingSessionFactory;
        _documents = documents;
        _logger = logger;
    }

    public event EventHandler<AsyncEventArgs>? StartRendererRequested;

    public event EventHandler<AsyncEventArgs>? OpenDocumentPanelRequested;

    /// <summary>
    /// Sessions started and not yet stopped; changed only inside _cadDispatcher.InvokeAsync
    /// callbacks.
    /// </summary>
    private readonly List<SketchupRenderingSession> _sessions = new();

    public async Task<ICadRenderingSession> ExportAndStartLiveSyncAsync(ILiveViewport? viewport, CancellationToken cancellationToken)
    {
        return await _cadDispatcher.InvokeAsync(() =>
        {
            // The cast assumes the active document is a SketchupDocument and throws otherwise.
            SketchupDocument document = (SketchupDocument)_documents.ActiveDocument;
            document.VerifyAccess();
            // Each session gets a new synchronized viewport wrapping the caller's viewport, which
            // may be null, with its own event queue.
            SketchupRenderingSession session = _renderingSessionFactory.CreateRenderingSession(new SynchronizedLiveViewport(viewport, new SynchronizedEventQueue()), cancellationToken);
            cancellationToken.Register(() => { });
            // Initialize runs before the session joins the list, so a session whose Initialize
            // throws is never added and StopAllLiveSyncAsync will not close it.
            session.Initialize(document);
            _sessions.Add(session);
            return session;
        });
    }

    /// <summary>
    /// SketchUp draws no graphics of its own over the model while rendering, so there is nothing to switch.
    /// </summary>
    public Task SetGraphicsOverrideStateAsync(bool isEnabled) => Task.CompletedTask;

    public Task StopAllLiveSyncAsync() => _cadDispatcher.InvokeAsync(() =>
    {
        // Every session is closed before the list is emptied, so a later start begins with no old
        // sessions.
        _sessions.ForEach(session => session.Close());
        _sessions.Clear();
    });

    public Task PreselectViewForNextStartAsync(ICadView view)
    {
        return Task.FromResult(0);
    }

    public async Task RequestStartRendererAsync()
    {
        await StartRendererRequested.InvokeAsync(this, new());
    }
}
