/*
 * Shows the disclaimer as a task dialog built and shown inside a call through the UI dispatcher,
 * then acts on the result captured by the lambda. Its buttons come from the shared
 * save/discard/cancel helper: Yes stands for OK, No for "do not show again", and both let the
 * export go on. No also turns the prompt setting off. EltadorDispatcher and WindowRecord are
 * settable properties, and ShowDialog uses both.
 */
using Eltador.EltadorSettings;
using Eltador.Gui.WindowManagement;
using Eltador.Localization;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Eltador.Gui.VrayScene
{
    /// <summary>
    /// Shows the scene export disclaimer on the renderer window's thread. "Do not show again"
    /// continues the export and turns the PromptToVraySceneExport setting off.
    /// </summary>
    public class VrayExportLimitationsDialogFactory : IVrayExportLimitationsDialogFactory
    {
        private readonly ISettingsDataProvider _settingsDataProvider;

        public VrayExportLimitationsDialogFactory(ISettingsDataProvider settingsDataProvider)
        {
            _settingsDataProvider = settingsDataProvider;
        }

        public IEltadorUiDispatcher EltadorDispatcher { get; set; }

        public IWindowRecord WindowRecord { get; set; }

        public bool ShowDialog()
        {
            // Stays Cancel unless the dialog returns something else, and Cancel leads to false.
            TaskDialogResult result = TaskDialogResult.Cancel;
            EltadorDispatcher.Invoke(() =>
            {
                using var dialog = new TaskDialog
                {
                    Caption = Localization.Commands.VraySceneExport_Disclaimer_Title,
                    Text = Localization.Commands.VraySceneExport_Disclaimer_Body,
                    Cancelable = true,
                    OwnerWindowHandle = WindowRecord?.Handle ?? System.IntPtr.Zero,
                    StartupLocation = TaskDialogStartupLocation.CenterOwner
                };
                // The OK and "do not show again" texts take the first two of the helper's buttons.
                foreach (var button in SharedDialogs.GetSaveDiscardCancelButtons(dialog, Miscellaneous.Generic_OK_Button,
                             Localization.Commands.VraySceneExport_Disclaimer_DoNotShow_Body))
                {
                    dialog.Controls.Add(button);
                }

                result = dialog.Show();
            });

            if (result == TaskDialogResult.No)
            {
                // Written after the dispatched call returns, so the setting changes only after the
                // dialog has closed.
                _settingsDataProvider.CurrentSettingsData.SetValue<Setting.PromptToVraySceneExport, bool>(false);
            }

            // Cancel, or closing the dialog, returns false, so the export does not go on.
            return result == TaskDialogResult.Yes || result == TaskDialogResult.No;
        }
    }
}
