/*
 * Shows the save dialog modally next to its owner and turns a confirmed result into
 * SettingsPresetParams. The caller gets the name and document through the out parameter and true,
 * or null and false.
 */
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Settings.Presets
{
    public class SettingsPresetSaveDialogFactory : WindowFactoryBase<SettingsPresetSaveDialog>
    {
        public bool Show(IWindowRecord ownerWindowRecord, out SettingsPresetParams presetParams)
        {
            presetParams = null;
            var window = CreateAndShowDialog(w =>
            {
                w.SetOwnerByWindowRecord(ownerWindowRecord);
                w.AlignToOwner();
            });
            // DialogResult is nullable, and only an explicit true produces parameters. A window
            // closed any other way leaves presetParams null.
            if(window.DialogResult == true)
                presetParams = new SettingsPresetParams
                {
                    PresetName = window.ViewModel.SelectedEmbeddedSettingName,
                    DocumentInfo = window.ViewModel.SelectedOpenDocument
                };
            // A null result counts as false.
            return window.DialogResult.GetValueOrDefault();
        }
    }
}
