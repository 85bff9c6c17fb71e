/*
 * Shows Revit task dialogs on the thread of the dispatcher passed to the constructor, and blocks
 * the caller until the user answers. Each method writes the dialog result into a local variable
 * inside the Invoke lambda. It reads that variable only after Invoke returns, then turns it into a
 * bool or runs the callback of the chosen command link.
 */
using System;
using System.Windows.Threading;
using Autodesk.Revit.UI;

namespace App
{
    internal class DispatchedTaskDialogService : DialogServiceBase
    {
        public DispatchedTaskDialogService(Dispatcher dispatcher, DialogContext context) : base(context, dispatcher)
        {
        }

        public override bool ConfirmYesNo(string title, string mainContent)
        {
            // Starts as None, so any outcome other than Yes, including a dismissed dialog, returns
            // false.
            TaskDialogResult result = TaskDialogResult.None;
            Dispatcher.Invoke(new Action(() =>
            {
                result = TaskDialog.Show(title, mainContent, TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No);
            }));
            return result == TaskDialogResult.Yes;
        }

        public override bool ConfirmOkCancel(string title, string mainContent)
        {
            TaskDialogResult result = TaskDialogResult.None;
            Dispatcher.Invoke(new Action(() =>
            {
                result = TaskDialog.Show(title, mainContent, TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel);
            }));
            return result == TaskDialogResult.Ok;
        }

        public override void ShowMessage(string title, string mainContent)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                TaskDialog.Show(title, mainContent, TaskDialogCommonButtons.Ok);
            }));
        }

        public override void ShowChoices(string title, string mainContent, params Tuple<string, Action>[] choices)
        {
            TaskDialogResult result = TaskDialogResult.None;
            Dispatcher.Invoke(new Action(() =>
            {
                TaskDialog dialog = new TaskDialog(title) { MainContent = mainContent };
                for (int i = 0; i < choices.Length; i++)
                {
                    // Command link ids are consecutive from CommandLink1, so choice i gets
                    // CommandLink1 + i; for example, the third choice (i = 2) becomes
                    // CommandLink3.
                    dialog.AddCommandLink((TaskDialogCommandLinkId)((int)TaskDialogCommandLinkId.CommandLink1 + i), choices[i].Item1);
                }
                result = dialog.Show();
            }));
            // Only a command-link result runs a callback, and the index is the reverse of the
            // mapping above: CommandLink2 gives index 1. Any other result runs nothing. The
            // callback runs on the calling thread after Invoke returns, not on the dispatcher
            // thread.
            if (result >= TaskDialogResult.CommandLink1 && result <= TaskDialogResult.CommandLink4)
            {
                int index = (int)result - (int)TaskDialogResult.CommandLink1;
                choices[index].Item2();
            }
        }
    }
}
