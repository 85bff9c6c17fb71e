/*
 * Shows renderer operation progress and blocks the CAD while it runs. BlockCad passes the progress
 * to the CAD factory's ShowBlocking and raises CadUnblocked once WhenEnded completes, and
 * BlockCadAsync also returns that task. ShowProgress opens a non-blocking window owned by the
 * renderer window host on EltadorDispatcher, which must be set first.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Eltador.Gui.Renderer;
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Progress
{
    /// <summary>
    /// Shows a renderer operation's progress on the renderer window's thread and blocks the CAD (through
    /// <see cref="ICadProgressWindowFactory"/>) until it ends; <see cref="CadUnblocked"/> tells when.
    /// </summary>
    public class RendererProgressWindowFactory : IRendererProgressWindowFactory
    {
        private readonly ICadProgressWindowFactory _cadProgressWindowFactory;
        private readonly RendererWindowHostWindowRecord _rendererWindowHostWindowRecord;

        public RendererProgressWindowFactory(ICadProgressWindowFactory cadProgressWindowFactory, RendererWindowHostWindowRecord rendererWindowHostWindowRecord)
        {
            _cadProgressWindowFactory = cadProgressWindowFactory;
            _rendererWindowHostWindowRecord = rendererWindowHostWindowRecord;
        }

        /// <summary>
        /// The renderer window's thread.
        /// </summary>
        public IEltadorUiDispatcher EltadorDispatcher { get; set; }

        public event EventHandler CadUnblocked;

        public void BlockCad(IProgressInfo progressInfo)
        {
            _cadProgressWindowFactory.ShowBlocking(progressInfo);
            // CadUnblocked is raised from a task continuation rather than from the caller, with
            // empty event args.
            WhenEnded(progressInfo).ContinueWith(_ => CadUnblocked?.Invoke(this, EventArgs.Empty));
        }

        public Task BlockCadAsync(IProgressInfo progressInfo)
        {
            BlockCad(progressInfo);
            // A second WhenEnded call subscribes separately, so the returned task completes on the
            // same change that triggers CadUnblocked.
            return WhenEnded(progressInfo);
        }

        public void ShowProgress(IProgressInfo progressInfo)
        {
            // Invoke waits until the window is shown; if EltadorDispatcher is null, this throws.
            EltadorDispatcher.Invoke(() =>
            {
                var window = new ProgressWindow { DataContext = progressInfo };
                window.SetOwnerByWindowRecord(_rendererWindowHostWindowRecord);
                window.Show();
            });
        }

        /// <summary>
        /// Completes when the progress is completed or cancelled.
        /// </summary>
        public static Task WhenEnded(IProgressInfo progressInfo)
        {
            // RunContinuationsAsynchronously keeps awaiters from running inside the
            // PropertyChanged handler that completes the task.
            var ended = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            PropertyChangedEventHandler onChanged = null;
            onChanged = (sender, args) =>
            {
                if (progressInfo.Completed || progressInfo.Canceled)
                {
                    progressInfo.PropertyChanged -= onChanged;
                    ended.TrySetResult(true);
                }
            };
            progressInfo.PropertyChanged += onChanged;
            // Checks once immediately, so progress that has already ended completes the task right
            // away. The args are null here, and the handler never reads them.
            onChanged(progressInfo, null);
            return ended.Task;
        }
    }
}
