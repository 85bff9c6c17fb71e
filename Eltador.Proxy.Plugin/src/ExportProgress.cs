/*
 * Tracks progress for one export at a time. It either shows its own blocking progress window or
 * writes into a progress object supplied by an outer operation. It resets after each export so the
 * same instance can be reused.
 */
using System;
using Eltador.Cad;
using Eltador.Gui;
using Eltador.Gui.Progress;

namespace Eltador.Proxy.Plugin
{
    public class ExportProgress : IExportProgress
    {
        private readonly ICadProgressWindowFactory _cadProgressWindowFactory;
        private IProgressInfo _progressInfo;
        private int _baseProgress;
        private bool _hasExternalProgress;

        public ExportProgress(ICadProgressWindowFactory cadProgressWindowFactory)
        {
            _cadProgressWindowFactory = cadProgressWindowFactory;
        }

        /// <summary>
        /// Call before Start: with a supplied progress object, Start opens no window, and reported
        /// values are offset by baseProgress.
        /// </summary>
        public void InitializeProgressInfo(IProgressInfo progressInfo, int baseProgress)
        {
            _progressInfo = progressInfo;
            _baseProgress = baseProgress;
            _hasExternalProgress = true; // NOTE: In this case progressInfo is opened by another progress bar, so do not close it
        }

        public void Start()
        {
            if (_progressInfo == null)
            {
                _progressInfo = new Eltador.Gui.ProgressInfo();
                _cadProgressWindowFactory.ShowBlocking(_progressInfo);
            }
        }

        public void ReportProgress(Cad.ProgressInfo progress)
        {
            // Does nothing before Start or after Finish; otherwise the 0 to 100 export progress is
            // placed on top of the base offset together with its description.
            _progressInfo?.SetBasedProgress(_baseProgress, progress.Progress, 100, progress.Description);
        }

        public Task ReportProgressAsync(Cad.ProgressInfo progress)
        {
            ReportProgress(progress);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The instance is reused for every export of the viewport; FinishExport closes it, so
        /// disposal has nothing to release.
        /// </summary>
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;

        /// <summary>
        /// Completes only a window this instance opened itself, then clears all three fields so the
        /// next export starts without the outer progress.
        /// </summary>
        public void Finish()
        {
            if (_progressInfo != null)
            {
                if (!_hasExternalProgress)
                {
                    _progressInfo.Complete();
                }

                _progressInfo = null;
                _baseProgress = 0;
                _hasExternalProgress = false;
            }
        }
    }
}
