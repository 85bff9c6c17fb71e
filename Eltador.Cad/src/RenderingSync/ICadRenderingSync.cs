using Eltador.Cad.Views;

namespace Eltador.Cad.RenderingSync;

/// <summary>
/// Entry point for starting and stopping live renderer sync with the host viewport.
/// </summary>
public interface ICadRenderingSync
{
    /// <summary>
    /// Indicates that a renderer shall be started and synced to the active viewport.
    /// The host shall respond with a call to <see cref="ExportAndStartLiveSyncAsync"/>.
    /// Listeners shall return immediately after starting asynchronous handling of the
    /// request.
    /// The response call may originate from a different thread than the call to this event.
    /// </summary>
    event EventHandler<AsyncEventArgs>? StartRendererRequested;

    /// <summary>
    /// Event to indicate that the plugin shall open the document panel.
    /// </summary>
    /// <remarks>
    /// This panel is used to determine whether startup can be confirmed by the open panel.
    /// Specifically, this event shall be raised before the event.
    /// <see cref="StartRendererRequested"/>. Both events are required to be
    /// raised before the possibility for a call to
    /// <see cref="ExportAndStartLiveSyncAsync"/> is given.
    /// </remarks>
    event EventHandler<AsyncEventArgs>? OpenDocumentPanelRequested;

    /// <summary>
    /// This is the host's response to StartRendererRequested and may arrive on a different thread
    /// than the one that raised the event.
    /// </summary>
    Task<ICadRenderingSession> ExportAndStartLiveSyncAsync(ILiveViewport viewport, CancellationToken cancellationToken);

    Task PreselectViewForNextStartAsync(ICadView view);

    Task SetGraphicsOverrideStateAsync(bool isEnabled);

    /// <summary>
    /// Stops every session at once, unlike StopLiveSyncAsync, which stops a single session.
    /// </summary>
    Task StopAllLiveSyncAsync();
}
