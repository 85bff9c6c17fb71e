/*
 * Opens the account settings window through the base factory, applying the last window state when
 * one exists; the upload variant also selects the upload management tab.
 */
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Settings.Account
{
    public class AccountSettingsWindowFactory : WindowFactoryBase<AccountSettingsWindow>
    {
        public AccountSettingsWindow Show()
        {
            return CreateAndShow(
                window => LastWindowState?.ApplyToWindow(window),
                null);
        }

        public AccountSettingsWindow ShowUploadManagement()
        {
            return CreateAndShow(
                window => LastWindowState?.ApplyToWindow(window),
                window => window.Tabs.SelectedItem = window.UploadManagementTab);
        }
    }
}
