using System;
using System.Windows;
using System.Windows.Interop;
using Eltador.Localization;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// Task dialogs owned by a WPF window, with the button sets the GUI uses. The buttons close the
    /// dialog with a standard result: OK gives Ok, save gives Yes, discard gives No, cancel (or
    /// closing the dialog) gives Cancel.
    /// </summary>
    public static class SharedDialogs
    {
        public static TaskDialogResult ShowDialog(Window owner, string title, string body, Func<TaskDialog, TaskDialogButton[]> getButtons)
        {
            using (var dialog = new TaskDialog
            {
                Caption = title,
                Text = body,
                Cancelable = true,
                OwnerWindowHandle = owner == null ? IntPtr.Zero : new WindowInteropHelper(owner).Handle,
                StartupLocation = TaskDialogStartupLocation.CenterOwner
            })
            {
                foreach (TaskDialogButton button in getButtons(dialog))
                {
                    dialog.Controls.Add(button);
                }
                return dialog.Show();
            }
        }

        public static TaskDialogButton[] GetOkButton(TaskDialog dialog)
        {
            TaskDialogButton ok = CreateButton(dialog, "ok", Miscellaneous.Generic_OK_Button, TaskDialogResult.Ok);
            ok.Default = true;
            return new[] { ok };
        }

        public static TaskDialogButton[] GetOkCancelButtons(TaskDialog dialog, string okText)
        {
            return new[]
            {
                CreateButton(dialog, "ok", okText, TaskDialogResult.Ok),
                CreateCancelButton(dialog)
            };
        }

        public static TaskDialogButton[] GetSaveDiscardCancelButtons(TaskDialog dialog, string saveText, string discardText)
        {
            TaskDialogButton save = CreateButton(dialog, "save", saveText, TaskDialogResult.Yes);
            save.Default = true;
            return new[]
            {
                save,
                CreateButton(dialog, "discard", discardText, TaskDialogResult.No),
                CreateCancelButton(dialog)
            };
        }

        private static TaskDialogButton CreateCancelButton(TaskDialog dialog)
        {
            return CreateButton(dialog, "cancel", Miscellaneous.Generic_Cancel_Button, TaskDialogResult.Cancel);
        }

        private static TaskDialogButton CreateButton(TaskDialog dialog, string name, string text, TaskDialogResult result)
        {
            var button = new TaskDialogButton(name, text);
            button.Click += (sender, args) => dialog.Close(result);
            return button;
        }
    }
}
