/*
 * Shows a progress window over the CAD's main window, keeping the host marked blocked and the main
 * window disabled until the progress ends. ShowBlocking first enters both scopes, then hooks
 * PropertyChanged so they are disposed once Completed or Canceled becomes true. Only after that
 * does it build the window through InjectedFactory, on EltadorDispatcher when one is set. Failures
 * while showing are logged, not thrown.
 */
using System;
using System.ComponentModel;
using Eltador.Cad;
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Progress
{
    /// <summary>
    /// Shows progress windows over the CAD's main window. A blocking one disables the main window and marks the
    /// host blocked until the progress completes or is cancelled. The window is made on the UI thread, as the window
    /// factories make theirs.
    /// </summary>
    public class CadProgressWindowFactory : ICadProgressWindowFactory
    {
        private readonly IWindowService _windowService;
        private readonly MainWindowManager _mainWindowManager;
        private readonly ICadConfiguration _cadConfiguration;
        private readonly IHostBlockedState _hostBlockedState;
        private readonly ILogger _logger;

        /// <summary>
        /// Set by property injection after construction, so it can be null; ShowBlocking then shows
        /// the window on the calling thread.
        /// </summary>
        [Unity.Dependency]
        public IEltadorUiDispatcher EltadorDispatcher { get; set; }

        public CadProgressWindowFactory(
            IWindowService windowService,
            MainWindowManager mainWindowManager,
            ICadConfiguration cadConfiguration,
            IHostBlockedState hostBlockedState,
            ILogger logger)
        {
            _windowService = windowService;
            _mainWindowManager = mainWindowManager;
            _cadConfiguration = cadConfiguration;
            _hostBlockedState = hostBlockedState;
            _logger = logger;
        }

        /// <summary>
        /// Builds the window shown; a plain <see cref="ProgressWindow"/> unless set.
        /// </summary>
        public virtual Func<ProgressWindow> InjectedFactory { get; set; } = () => new ProgressWindow();

        public void ShowBlocking(IProgressInfo progressInfo)
        {
            // Progress that has already ended shows nothing and enters no scope, because no later
            // change would ever release it.
            if (progressInfo.Completed || progressInfo.Canceled)
            {
                return;
            }

            // Both scopes outlive this method. Only the handler below disposes them, the disabled
            // scope first and then the blocked scope, the reverse of the order they were entered.
            IDisposable blockedScope = _hostBlockedState.EnterBlockedScope(nameof(ShowBlocking));
            // The progress title labels the disable scope, or the method name when the title is
            // null.
            IDisposable disabledScope = _mainWindowManager.BeginDisableScope(progressInfo.Title ?? nameof(ShowBlocking));
            PropertyChangedEventHandler onChanged = null;
            // Ignores every change until the progress has ended, then detaches itself so the
            // scopes are disposed only once.
            onChanged = (sender, args) =>
            {
                if (!progressInfo.Completed && !progressInfo.Canceled)
                {
                    return;
                }
                progressInfo.PropertyChanged -= onChanged;
                disabledScope.Dispose();
                blockedScope.Dispose();
            };
            progressInfo.PropertyChanged += onChanged;

            void Show()
            {
                ProgressWindow window = InjectedFactory();
                window.DataContext = progressInfo;
                window.SetOwnerByWindowRecord(_windowService.MainWindow);
                window.Show();
            }

            try
            {
                if (EltadorDispatcher == null)
                {
                    Show();
                }
                else
                {
                    EltadorDispatcher.Invoke(Show);
                }
            }
            catch (Exception exception)
            {
                // If showing fails, the handler stays attached, so the scopes still close when the
                // progress ends.
                _logger.LogException(exception, "The progress window could not be shown");
            }
        }
    }
}
