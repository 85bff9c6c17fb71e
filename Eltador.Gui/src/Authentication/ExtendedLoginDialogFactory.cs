/*
 * Creates the extended login dialog and shows it modally. The initializer passed to Create builds
 * a fresh view model, applies any hint text and the localized login-failure text, makes the model
 * the DataContext, and centers the window on the owner when one is given. The method returns true
 * only when the dialog result is true.
 */
using System;
using Eltador.Gui.WindowManagement;
using Eltador.Localization;
using Eltador.Execution;
using System.Windows;

namespace Eltador.Gui.Authentication
{
    public class ExtendedLoginDialogFactory : WindowFactoryBase<ExtendedLoginDialog>
    {
        private readonly Func<ExtendedLoginDialogViewModel> _viewModelFactory;

        public ExtendedLoginDialogFactory(Func<ExtendedLoginDialogViewModel> viewModelFactory)
        {
            _viewModelFactory = viewModelFactory;
        }

        public bool ShowDialog(object hintText = null, Window owner = null)
        {
            var loginDialog = Create(window =>
            {
                var viewModel = _viewModelFactory();
                // A null hint leaves whatever HintText the new view model already has.
                if (hintText != null)
                {
                    viewModel.HintText = hintText;
                }
                viewModel.LoginFailedText = Eltador.Localization.Authentication.Login_Error_Body;
                window.DataContext = viewModel;
                if (owner != null)
                {
                    window.Owner = owner;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }, null);

            // Runs the modal loop through EltadorDispatcher, so callers on other threads still
            // get the result.
            return EltadorDispatcher.Invoke(() => loginDialog.ShowDialog() == true);
        }
    }
}
