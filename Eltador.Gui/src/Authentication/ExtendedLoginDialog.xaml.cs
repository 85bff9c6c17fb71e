/*
 * Code-behind for a login dialog. The password box copies its password into the view model. The
 * login command is enabled only while both username and password are non-empty. Running it locks
 * the window, awaits the view model's authentication, and sets DialogResult to true on success.
 * The hyperlink command passes its string parameter to Process.Start, and the close command closes
 * the window.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Eltador.Gui.Authentication
{
    public partial class ExtendedLoginDialog
    {
        public static RoutedCommand LoginCommand { get; } = new RoutedCommand();

        public ExtendedLoginDialogViewModel ViewModel => (ExtendedLoginDialogViewModel) DataContext;

        public ExtendedLoginDialog()
        {
            InitializeComponent();
        }

        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property and cannot be data-bound, so the
            // handler copies it by hand on each change.
            ViewModel.Password = ((PasswordBox) sender).Password;
        }

        private void LoginCommand_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null-conditional reads keep this working when CanExecute is queried before a
            // DataContext is assigned.
            e.CanExecute = !(string.IsNullOrEmpty(ViewModel?.Username) || string.IsNullOrEmpty(ViewModel?.Password));
            e.Handled = true;
        }

        private async void LoginCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The wait cursor and disabled window block a second login while one is running. The
            // finally block restores both even if authentication throws, and puts focus back on
            // the user name box.
            Mouse.OverrideCursor = Cursors.Wait;
            IsEnabled = false;
            try
            {
                ErrorInfo.Visibility = Visibility.Collapsed;
                if (await ViewModel.Authenticate_Async())
                {
                    DialogResult = true;
                }
                ErrorInfo.Visibility = Visibility.Visible;
            }
            finally
            {
                IsEnabled = true;
                Mouse.OverrideCursor = null;
                Keyboard.Focus(UserNameTextBox);
            }
        }

        private void HyperLink_OnExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Process.Start(e.Parameter as string);
        }

        private void HyperLink_OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is enabled only for a string parameter, so Process.Start always receives
            // the link text.
            e.CanExecute = e.Parameter is string;
        }

        private void Close_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
    }
}
