/*
 * Shows the shared save-confirmation dialog with the localized unsaved-changes caption and body,
 * owned by the given window's handle, and returns the dialog's nullable result unchanged.
 */
using Eltador.ContentTooling.Localization;
using Eltador.Gui;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Eltador.ContentTooling.Common.Gui
{
    public static class SharedDialogs
    {
        public static bool? ShowSaveConfirmationDialog(InteropWindow window)
        {
            return CommonDialogs.ShowSaveConfirmationDialog(d => { d.Caption = Localization.Common.UnsavedChanges_Title; d.InstructionText = Localization.Common.UnsavedChanges_Body; d.OwnerWindowHandle = window.Handle; });
        }
    }
}
