/*
 * Lets callers drive a live viewport without awaiting it. Each setter wraps the matching async
 * viewport call in a callback and publishes it on the shared event queue. With
 * SynchronizedEventQueue, those callbacks run one after another in call order. StartExport returns
 * a progress wrapper bound to the pending start-export task and to the same queue, so its reports
 * and disposal are queued behind the export start. FlushAsync simply defers to the queue.
 */
using Eltador.Cad.RenderingSync;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.Views;
using GlmSharp;
using Eltador.Async;

namespace Eltador;

public class SynchronizedLiveViewport : ISynchronizedLiveViewport
{
    public SynchronizedLiveViewport(ILiveViewport liveViewport, ISynchronizedEventQueue eventQueue)
    {
        LiveViewport = liveViewport;
        EventQueue = eventQueue;
    }

    public ILiveViewport LiveViewport { get; }

    public ISynchronizedEventQueue EventQueue { get; }

    public void InitializeContext(ViewportContext context, ViewContent content, bool forceUpdate = true)
    {
        // forceUpdate defaults to true, so callers that omit it always ask the viewport to update.
        EventQueue.Publish(async () => await LiveViewport.InitializeContextAsync(context, content, forceUpdate));
    }

    public ISynchronizedExportProgress StartExport()
    {
        // The task from PublishAsync is given to the wrapper, which awaits it before each progress
        // report and before disposing the progress object.
        return new SynchronizedExportProgress(EventQueue.PublishAsync(async () => await LiveViewport.StartExportAsync()),
            EventQueue);
    }

    public void SetWorld(IFlatWorldHandle world)
    {
        EventQueue.Publish(async () => await LiveViewport.SetWorldAsync(world));
    }

    public void FinishExport()
    {
        EventQueue.Publish(async () => await LiveViewport.FinishExportAsync());
    }

    public void SetCamera(Camera camera)
    {
        EventQueue.Publish(async () => await LiveViewport.SetCameraAsync(camera));
    }

    public void SetCameraSyncState(bool isActive)
    {
        EventQueue.Publish(async () => await LiveViewport.SetCameraSyncStateAsync(isActive));
    }

    public void SetSunPosition(SunPosition sunPosition)
    {
        EventQueue.Publish(async () => await LiveViewport.SetSunPositionAsync(sunPosition));
    }

    public void SetGlobalSectionPlanes(GlobalSectionPlanes globalSectionPlanes)
    {
        EventQueue.Publish(async () => await LiveViewport.SetGlobalSectionPlanesAsync(globalSectionPlanes));
    }

    public void SetViewportResolution(int pixelWidth, int pixelHeight)
    {
        EventQueue.Publish(async () => await LiveViewport.SetViewportResolutionAsync(pixelWidth, pixelHeight));
    }

    public void SetBimTrackIssueTransformation(dmat4 transformation)
    {
        EventQueue.Publish(async () => await LiveViewport.SetBimTrackIssueTransformationAsync(transformation));
    }

    public void SetAreLiveUpdatesRequested(bool areLiveUpdatesRequested)
    {
        EventQueue.Publish(async () => await LiveViewport.SetAreLiveUpdatesRequestedAsync(areLiveUpdatesRequested));
    }

    public void SetAreLiveUpdatesBlockedByCad(bool areLiveUpdatesBlockedByCad)
    {
        EventQueue.Publish(async () => await LiveViewport.SetAreLiveUpdatesBlockedByCadAsync(areLiveUpdatesBlockedByCad));
    }

    public Task FlushAsync()
    {
        return EventQueue.FlushAsync();
    }
}
