using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.Views;
using Eltador.Gui.WindowManagement;
using Eltador.Screenshot;
using Eltador.Threading;

namespace Eltador.Gui.Screenshot
{
    /// <summary>
    /// Represents a factory that knows how to open the batch rendering settings dialog
    /// </summary>
    public class BatchRenderingDialogFactory : WindowFactoryBase<BatchRenderingDialog>, IBatchRenderingDialogFactory
    {
        /// <summary>
        /// Shows the dialog to the user so that he may configure batch rendering
        /// </summary>
        /// <returns>
        ///   <c>true</c> if batch rendering should continue; otherwise <c>false</c> .
        /// </returns>
        public virtual bool ShowDialog(out IEnumerable<ICadView> viewsToRender, out BatchRenderingType batchRenderingType)
        {
            IEnumerable<ICadView> viewsToRenderSelection = null;
            BatchRenderingType renderType = default;
            var result = false;
            // Everything runs through the dispatcher so the dialog can be created from any thread;
            // results are copied out through locals because out parameters cannot be captured by a
            // lambda.
            EltadorDispatcher.Invoke(() =>
            {
                var dialog = CreateAndShowDialog(w =>
                {
                    // The view list fills asynchronously, so the empty check is only meaningful
                    // after the update task finishes.
                    WaitForViews(w);
                    if (w.ViewModel.Views.Count == 0)
                    {
                        throw new InvalidOperationException("There are no views to render");
                    }
                    // Restores the size and position remembered from the last time this dialog was
                    // shown, if any.
                    LastWindowState?.ApplyToWindow(w);
                });
                if (dialog.DialogResult == true)
                {
                    // Waits again so the selection is read from a finished view list and not from
                    // one still being updated.
                    WaitForViews(dialog);
                    viewsToRenderSelection = dialog.ViewModel.Views.Where(v => v.IsSelected).Select(v => v.View).ToArray();
                    renderType = dialog.ViewModel.BatchRenderingType;
                    result = true;
                }
            });
            viewsToRender = viewsToRenderSelection;
            batchRenderingType = renderType;
            return result;
        }

        private static void WaitForViews(BatchRenderingDialog w)
        {
            // Pumps the current dispatcher while waiting, so UI work the task depends on can still
            // run instead of deadlocking.
            w.ViewModel.ViewUpdateTask.RunCurrentDispatcherUntilTaskCompletes();
        }
    }
}
