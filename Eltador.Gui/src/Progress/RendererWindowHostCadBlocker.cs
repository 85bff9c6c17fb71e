using System.Threading.Tasks;

namespace Eltador.Gui.Progress
{
    /// <summary>
    /// Blocks the CAD while an operation of the renderer window runs: the progress is shown over
    /// the CAD's main window (on the CAD's thread) and keeps it blocked until it completes or is
    /// cancelled.
    /// </summary>
    public class RendererWindowHostCadBlocker
    {
        private readonly ICadProgressWindowFactory _cadProgressWindowFactory;
        private readonly ICadDispatcher _cadDispatcher;

        public RendererWindowHostCadBlocker(ICadProgressWindowFactory cadProgressWindowFactory, ICadDispatcher cadDispatcher)
        {
            _cadProgressWindowFactory = cadProgressWindowFactory;
            _cadDispatcher = cadDispatcher;
        }

        public void BlockCad(IProgressInfo progressInfo)
        {
            _cadDispatcher.Invoke(() => _cadProgressWindowFactory.ShowBlocking(progressInfo));
        }

        /// <summary>
        /// Completes once the CAD is blocked, not when it is unblocked again.
        /// </summary>
        public Task BlockCadAsync(IProgressInfo progressInfo)
        {
            return _cadDispatcher.InvokeAsync(() => _cadProgressWindowFactory.ShowBlocking(progressInfo));
        }

        /// <summary>
        /// Ends the block of this progress; a progress still running is completed.
        /// </summary>
        public void UnblockCad(IProgressInfo progressInfo)
        {
            if (!progressInfo.Completed && !progressInfo.Canceled)
            {
                progressInfo.Complete();
            }
        }
    }
}
