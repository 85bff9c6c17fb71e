/*
 * Starts a rendering session for the active Archicad document on the CAD dispatcher. It creates
 * the session through the factory for the given viewport, ties the token's cancellation to closing
 * the session, and then initializes it, which runs the full export. Requests to start the renderer
 * are passed on to subscribers of StartRendererRequested.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Archicad.Plugin.Documents;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Core;

namespace Eltador.Archicad.Plugin.Rendering;

public class ArchicadRenderingSync : IArchicadRenderingSync, ICadRenderingSync
{
    private readonly ICadDocuments _documents;
    private readonly ICadDispatcher _dispatcher;
    private readonly ArchicadRenderingSessionFactory _renderingSessionFactory;
    private readonly ILogger _logger;

    public ArchicadRenderingSync(
        ICadDocuments documents,
        ICadDispatcher dispatcher,
        ArchicadRenderingSessionFactory renderingSessionFactory,
        ILogger logger)
    {
        _documents = documents;
        _dispatcher = dispatcher;
        _renderingSessionFactory = renderingSessionFactory;
        _logger = logger;
    }

    public async Task<ICadRenderingSession> ExportAndStartLiveSyncAsync(ILiveViewport viewport, CancellationToken cancellationToken)
    {
        return await _dispatcher.InvokeAsync(() =>
        {
            var document = (ArchicadDocument)_documents.ActiveDocument;
            // Access is checked before the session is created.
            document.VerifyAccess();

            var session = _renderingSessionFactory.CreateRenderingSession(viewport);
            // The registration stays in place for the token's whole life, so cancelling later
            // closes the session long after this call has returned.
            cancellationToken.Register(() => session.Close());

            session.Initialize(document);

            return session;
        });
    }

    public Task PreselectViewForNextStartAsync(ICadView view)
    {
        // There is no concept for this in Archicad yet.
        return Task.FromResult(0);
    }

    public async Task RequestStartRendererAsync()
    {
        await StartRendererRequested.InvokeAsync(this, new AsyncEventArgs());
    }

    public event EventHandler<AsyncEventArgs> StartRendererRequested;
}
