/*
 * Creates and shows the preset management window, giving it a view model from the injected
 * delegate and placing it relative to the owner window.
 */
using System;
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Settings.Presets
{
    public class SettingsPresetManagementDialogFactory : WindowFactoryBase<SettingsPresetManagementDialog>
    {
        private readonly Func<SettingsPresetManagementViewModel> _viewModelFactory;

        public SettingsPresetManagementDialogFactory(Func<SettingsPresetManagementViewModel> viewModelFactory)
        {
            _viewModelFactory = viewModelFactory;
        }

        public SettingsPresetManagementDialog Show(IWindowRecord ownerWindowRecord)
        {
            return CreateAndShow(window =>
            {
                // The delegate is invoked once per Show call.
                window.DataContext = _viewModelFactory();
                window.SetOwnerByWindowRecord(ownerWindowRecord);
                window.AlignToOwner();
            });
        }
    }
}
