/*
 * Code-behind of the account settings window, bound to the view model above. It picks the login
 * form tab from the view model's authentication properties and runs login and promo redemption.
 * Each of these gets a token linked to a source that is cancelled when the window closes. Closing
 * also saves the general settings.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Eltador.Execution;
using Eltador.Gui.Uploads;

namespace Eltador.Gui.Settings.Account
{
    public partial class AccountSettingsWindow : InteropWindow
    {
        public static RoutedCommand LoginCommand { get; } = new RoutedCommand("Login", typeof(AccountSettingsWindow));

        public AccountSettingsViewModel ViewModel { get; }

        /// <summary>
        /// Cancelled and disposed in OnClosed, which stops any operation linked to it.
        /// </summary>
        private readonly CancellationTokenSource _windowCloseCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Holds the running login's source for the cancel button; reset to null when that login
        /// ends.
        /// </summary>
        private CancellationTokenSource _loginSource = new CancellationTokenSource();

        private readonly PromoCodeItemsDialogFactory _promoCodeItemsDialogFactory;
        private readonly IProcessProvider _processProvider;
        private readonly EltadorSettings.ISettingsDataProvider _settingsDataProvider;

        public AccountSettingsWindow(AccountSettingsViewModel accountSettingsViewModel,
            PromoCodeItemsDialogFactory promoCodeItemsDialogFactory,
            IProcessProvider processProvider,
            EltadorSettings.ISettingsDataProvider settingsDataProvider)
        {
            // The data context is set before InitializeComponent so bindings resolve against the
            // view model at creation.
            DataContext = ViewModel = accountSettingsViewModel;
            _promoCodeItemsDialogFactory = promoCodeItemsDialogFactory;
            _processProvider = processProvider;
            _settingsDataProvider = settingsDataProvider;
            InitializeComponent();

            UpdateLoginForm();
            // An empty property name subscribes to every change; the handler filters.
            PropertyChangedEventManager.AddHandler(ViewModel, OnViewModelPropertyChanged, string.Empty);
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only these three properties affect which login tab is shown.
                case nameof(ViewModel.HasTokenExpired):
                case nameof(ViewModel.IsUserLoggedIn):
                case nameof(ViewModel.IsAuthenticating):
                    UpdateLoginForm();
                    break;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            _processProvider.Start(e.Uri.ToString());
            // Marking it handled keeps the hyperlink from navigating itself.
            e.Handled = true;
        }

        private void Login_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !ViewModel.IsUserLoggedIn;
            e.Handled = true;
        }

        private async void Login_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A fresh linked source per attempt, stored so the cancel button reaches it; closing
            // the window cancels it too.
            var cts = _loginSource = CancellationTokenSource.CreateLinkedTokenSource(_windowCloseCancellationTokenSource.Token);
            try
            {
                await ViewModel.LoginAsync(cts.Token);
                UpdateLoginForm();
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends quietly without the error tab; finally still runs.
                return;
            }
            catch
            {
                // LoginAsync clears IsAuthenticating before its exception arrives, so the form
                // update it triggers runs first and this error tab is the one that stays.
                LoginFormTabs.SelectedItem = AuthenticationErrorForm;
            }
            finally
            {
                // Clears the field only if it still holds this source, so a newer login's source
                // is kept.
                Interlocked.CompareExchange(ref _loginSource, null, cts);
                cts.Dispose();
            }
        }

        private void Logout_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Logout();
        }

        private void UpdateLoginForm()
        {
            // Checked in priority order; e.g. not authenticating, token invalid, expiry in the
            // past shows SessionExpiredForm.
            LoginFormTabs.SelectedItem = ViewModel.IsAuthenticating ? InProgressForm
                                       : ViewModel.IsUserLoggedIn   ? LogoutForm
                                       : ViewModel.HasTokenExpired  ? SessionExpiredForm
                                       :                              LoginForm;
        }

        private async void RedeemPromoCode_Click(object sender, RoutedEventArgs e)
        {
            var cts = CancellationTokenSource.CreateLinkedTokenSource(_windowCloseCancellationTokenSource.Token);
            try
            {
                Cursor = Cursors.Wait;
                // The button stays disabled after a valid or rejected outcome until the text
                // changes; only an exception re-enables it here.
                RedeemPromoCodeButton.IsEnabled = false;
                var code = PromoCodeTextBox.Text;
                var (assetCodeAdded, materialCodeAdded) = await ViewModel.RedeemPromoCodeAsync(code, cts.Token);
                if (assetCodeAdded || materialCodeAdded)
                {
                    // Clearing the text afterwards fires TextChanged, which re-enables the button.
                    _promoCodeItemsDialogFactory.ShowDialog(this, code);
                    PromoCodeTextBox.Text = string.Empty;
                }
            }
            catch
            {
                // ClearValue drops the local false value instead of forcing true; the view model
                // has already set the error text.
                RedeemPromoCodeButton.ClearValue(IsEnabledProperty);
            }
            finally
            {
                Cursor = Cursors.Arrow;
                cts.Dispose();
            }
        }

        private void PromoCodeTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Requiring the enabled button keeps Enter from starting a second redemption while one
            // runs.
            if (e.Key == Key.Enter && RedeemPromoCodeButton.IsEnabled)
                RedeemPromoCode_Click(sender, e);
        }

        private void PromoCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.ClearPromoCodeError();
            RedeemPromoCodeButton.ClearValue(IsEnabledProperty);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Cancel first, so linked login and redemption tokens see it, then dispose.
            _windowCloseCancellationTokenSource.Cancel();
            _windowCloseCancellationTokenSource.Dispose();

            _settingsDataProvider.SaveGeneralSettings();

            base.OnClosed(e);
        }

        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Not awaited; the view model's IsLoadingLicenses shows progress.
            ViewModel.UpdateLicensesAsync();
        }

        private void UploadManagementHost_Loaded(object sender, RoutedEventArgs e)
        {
            var host = (ContentPresenter)sender;
            // The upload view is created lazily, only the first time the host loads while visible.
            if (host.IsVisible && host.Content is null)
                host.Content = new UploadManagement();
        }

        private void CancelAuthenticationButton_Click(object sender, RoutedEventArgs e)
        {
            // Null when no login is running.
            _loginSource?.Cancel();
        }
    }
}
