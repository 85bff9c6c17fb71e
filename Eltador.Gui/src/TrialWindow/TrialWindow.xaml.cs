/*
 * Keeps the buttons in step with the view model. Each DataContext change moves the PropertyChanged
 * subscription from the old view model to the new one and recomputes the buttons, and any later
 * property change recomputes them again. The click handlers call the view model and set
 * DialogResult, which closes a window shown with ShowDialog and hands that result to the caller.
 */
using System.ComponentModel;
using System.Windows;

namespace Eltador.Gui.TrialWindow
{
    /// <summary>
    /// The licence window (trial, licence error, key entry); closes with true only when its view
    /// model allows continuing or a key was accepted.
    /// </summary>
    public partial class TrialWindow : InteropWindow
    {
        public TrialWindow()
        {
            InitializeComponent();
            // Unhooking the old view model stops a replaced view model from still driving this
            // window's buttons.
            DataContextChanged += (sender, args) =>
            {
                if (args.OldValue is INotifyPropertyChanged oldViewModel)
                {
                    oldViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                }
                if (args.NewValue is INotifyPropertyChanged newViewModel)
                {
                    newViewModel.PropertyChanged += ViewModel_PropertyChanged;
                }
                // Called even when the new DataContext does not notify, so the buttons match it
                // immediately.
                UpdateButtons();
            };
        }

        private TrialWindowViewModel ViewModel => DataContext as TrialWindowViewModel;

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Recomputes every button whichever property changed.
            UpdateButtons();
        }

        /// <summary>
        /// Key entry replaces the button that opens it; continuing is not offered in key-only mode.
        /// </summary>
        private void UpdateButtons()
        {
            TrialWindowViewModel viewModel = ViewModel;
            // Without a TrialWindowViewModel, for example before the DataContext is set, the
            // buttons keep their XAML state.
            if (viewModel == null)
            {
                return;
            }
            EnterKeyButton.Visibility = viewModel.IsEnteringLicenseKey ? Visibility.Collapsed : Visibility.Visible;
            ContinueButton.Visibility = viewModel.IsOnlyLicenseKeyInput ? Visibility.Collapsed : Visibility.Visible;
            // Disabled while activation runs, so a second click cannot start a second activation.
            ActivateButton.IsEnabled = !viewModel.IsBusy;
        }

        private void EnterKey_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.IsEnteringLicenseKey = true;
            LicenseKeyBox.Focus();
        }

        private async void Activate_Click(object sender, RoutedEventArgs e)
        {
            // The view model catches nearly every failure itself. On false the window stays open,
            // so another key can be tried.
            if (await ViewModel.ActivateLicenseKeyAsync())
            {
                DialogResult = true;
            }
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            // CanContinue reads the licence at call time, so the button is checked again before
            // closing.
            if (ViewModel.CanContinue)
            {
                DialogResult = true;
            }
        }

        private void Quit_Click(object sender, RoutedEventArgs e)
        {
            // Closes with false, which the caller receives as the result of ShowDialog.
            DialogResult = false;
        }
    }
}
