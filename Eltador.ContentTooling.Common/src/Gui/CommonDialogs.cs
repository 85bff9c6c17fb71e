using System;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Eltador.Gui
{
    /// <summary>
    /// Task dialogs shared by the content tools.
    /// </summary>
    public static class CommonDialogs
    {
        /// <summary>
        /// Asks whether unsaved changes are to be saved: true for yes, false for no, null when the user cancels.
        /// The caller sets the texts and the owner window through <paramref name="configure"/>.
        /// </summary>
        public static bool? ShowSaveConfirmationDialog(Action<TaskDialog> configure)
        {
            using var dialog = new TaskDialog
            {
                StandardButtons = TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No | TaskDialogStandardButtons.Cancel,
                Icon = TaskDialogStandardIcon.Warning,
                Cancelable = true
            };
            configure(dialog);

            return dialog.Show() switch
            {
                TaskDialogResult.Yes => true,
                TaskDialogResult.No => false,
                _ => null
            };
        }
    }
}
