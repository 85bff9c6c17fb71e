/*
 * Shows the licensing dialogs (trial, license error and license key entry), each as a new modal
 * window built from the same window and view-model factories. Each public Show method passes the
 * whole build-and-show step to the dispatcher, so creation and display run through one callback
 * and the dialog result comes back to the caller. The view model is set up before it becomes the
 * DataContext. ShowDialog then sets the owner to the invoker window, offsets the window from it
 * and shows it modally.
 */
using System;
using Eltador.Gui.TrialWindow;
using Eltador.Gui.WindowManagement;
using Eltador.License;
using Eltador.License.Dto;

namespace Eltador.Gui.Bootstrapping
{
    public class LicenseWindowFactory : ILicenseWindowFactory
    {
        private readonly IWindowInteractionProvider _interactionProvider;
        private readonly IWindowService _windowService;
        private readonly IDispatcher _dispatcher;
        /// <summary>
        /// Each dialog calls this to get its own window instance; no window is kept or reused
        /// between calls.
        /// </summary>
        private readonly Func<TrialWindowViewModel> _trialWindowViewModelFactory;
        private readonly Func<TrialWindow.TrialWindow> _trialWindowFactory;

        public LicenseWindowFactory(
            IWindowInteractionProvider interactionProvider,
            IWindowService windowService,
            IDispatcher eltadorDispatcher,
            Func<TrialWindowViewModel> trialWindowViewModelFactory,
            Func<TrialWindow.TrialWindow> trialWindowFactory)
        {
            _interactionProvider = interactionProvider;
            _windowService = windowService;
            _trialWindowViewModelFactory = trialWindowViewModelFactory;
            _trialWindowFactory = trialWindowFactory;
            _dispatcher = eltadorDispatcher;
        }

        private InteropWindow CreateTrialWindow()
        {
            var viewModel = _trialWindowViewModelFactory();
            var window = _trialWindowFactory();
            window.SetOwnerByWindowRecord(_windowService.MainWindow);
            window.DataContext = viewModel;
            return window;
        }

        public bool? ShowTrialDialog()
        {
            // Creation happens inside the dispatcher callback, so the window is built and shown in
            // the same invoked call.
            return _dispatcher.Invoke(() => ShowDialog(CreateTrialWindow()));
        }

        private InteropWindow CreateLicenseErrorWindow(LicenseError error)
        {
            var viewModel = _trialWindowViewModelFactory();
            // Error mode is set before the view model becomes the DataContext, so the window binds
            // to it already configured.
            viewModel.SetupForLicenseError(error);
            var window = _trialWindowFactory();
            window.SetOwnerByWindowRecord(_windowService.MainWindow);
            window.DataContext = viewModel;
            return window;
        }

        public bool? ShowLicenseErrorDialog(LicenseError error)
        {
            return _dispatcher.Invoke(() => ShowDialog(CreateLicenseErrorWindow(error)));      
        }

        private InteropWindow CreateLicenseInputWindow()
        {
            var viewModel = _trialWindowViewModelFactory();
            // Both flags are set together, which puts the shared trial view model directly into
            // key entry.
            viewModel.IsOnlyLicenseKeyInput = true;
            viewModel.IsEnteringLicenseKey = true;

            var window = _trialWindowFactory();
            window.DataContext = viewModel;
            return window;
        }

        public bool? ShowLicenseInputDialog()
        {
            return _dispatcher.Invoke(() => ShowDialog(CreateLicenseInputWindow()));
        }

        private bool? ShowDialog(InteropWindow window)
        {         
            var invokerWindow = _windowService.GetInvokerWindow(_interactionProvider);

            // This runs after any owner set during creation, so the invoker window is the last
            // owner applied.
            window.SetOwnerByWindowRecord(invokerWindow);
            window.AlignToOwner(20, 20);
            // The nullable result passes unchanged through Invoke to the public caller.
            return window.ShowDialog();
        }
    }
}
