/*
 * Forwards export progress to a progress object that is still being created, by queuing each call
 * on the event queue. Every queued call first awaits the creation task, so reports wait until that
 * task completes.
 */
using Eltador.Cad;

namespace Eltador;

public class SynchronizedExportProgress : Disposable, ISynchronizedExportProgress
{
    private readonly Task<IExportProgress> _exportProgressTask;
    private readonly ISynchronizedEventQueue _eventQueue;
    private ProgressInfo? _previousReportedProgress;

    public SynchronizedExportProgress(Task<IExportProgress> exportProgressTask, ISynchronizedEventQueue eventQueue)
    {
        _exportProgressTask = exportProgressTask;
        _eventQueue = eventQueue;
    }

    public void ReportProgress(ProgressInfo progress)
    {
        // Equal consecutive reports are dropped, so only changes are queued.
        if (_previousReportedProgress == progress)
        {
            return;
        }

        _previousReportedProgress = progress;
        _eventQueue.Publish(async () => await (await _exportProgressTask).ReportProgressAsync(progress));
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _eventQueue.Publish(async () => await (await _exportProgressTask).DisposeAsync());
        }
    }
}
