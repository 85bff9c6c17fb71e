using System;
using System.Windows;
using Eltador.Gui.TrialWindow;

namespace Eltador.Gui.Licensing
{
    /// <summary>
    /// The licence key entry dialog (the licence window in key-only mode), owned by the window that
    /// asks for it.
    /// </summary>
    public class LicenseInputWindowFactory
    {
        private readonly Func<TrialWindowViewModel> _trialWindowViewModelFactory;
        private readonly Func<TrialWindow.TrialWindow> _trialWindowFactory;

        public LicenseInputWindowFactory(Func<TrialWindowViewModel> trialWindowViewModelFactory, Func<TrialWindow.TrialWindow> trialWindowFactory)
        {
            _trialWindowViewModelFactory = trialWindowViewModelFactory;
            _trialWindowFactory = trialWindowFactory;
        }

        /// <summary>
        /// True once a key was entered that the licence accepted.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            var viewModel = _trialWindowViewModelFactory();
            viewModel.IsOnlyLicenseKeyInput = true;
            viewModel.IsEnteringLicenseKey = true;
            var window = _trialWindowFactory();
            window.DataContext = viewModel;
            window.Owner = owner;
            window.WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            return window.ShowDialog();
        }
    }
}
