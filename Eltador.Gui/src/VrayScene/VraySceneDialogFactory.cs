/*
 * Shows the export dialog modally on the Eltador dispatcher and returns the views the user
 * selected. While setting up the window, it waits for the first view refresh, fails when there is
 * nothing to export, and restores the last window state. After export is confirmed it waits again,
 * since a refresh may have run while the dialog was open. It then snapshots the selected views
 * into an array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.Execution;
using Eltador.Gui.Screenshot;
using Eltador.Gui.WindowManagement;
using Eltador.Threading;

namespace Eltador.Gui.VrayScene
{
    public class VraySceneDialogFactory : WindowFactoryBase<VraySceneDialog>, IVraySceneDialogFactory
    {
        [SuppressMessage("Design", "CA1045:Do not pass types by reference")]
        public virtual bool ShowDialog(out IEnumerable<ICadView> viewsToExport)
        {
            // Out parameters cannot be used inside a lambda, so the results go through these
            // locals. viewsToExport stays null when the dialog is cancelled.
            IEnumerable<ICadView>? viewsToExportSelection = null;
            bool result = false;
            EltadorDispatcher.Invoke(() =>
            {
                var window = CreateAndShowDialog
                (
                    setWindowOptions: w =>
                                      {
                                          WaitForViews(w);

                                          if (w.ViewModel.Views.Count == 0)
                                          {
                                              // Thrown before the dialog appears, so an empty list
                                              // never shows an empty window.
                                              throw new InvalidOperationException("There are no views to export");
                                          }

                                          LastWindowState?.ApplyToWindow(w);
                                      }
                );

                if (window.DialogResult == true)
                {
                    WaitForViews(window);

                    // ToArray fixes the selection so later refreshes cannot change what is
                    // returned.
                    viewsToExportSelection = window.ViewModel.Views.Where(v => v.IsSelected).Select(v => v.View).ToArray();
                    result = true;
                }
            });

            viewsToExport = viewsToExportSelection;
            return result;
        }

        private static void WaitForViews(VraySceneDialog w)
        {
            DispatcherUtilities.RunCurrentDispatcherUntilTaskCompletes(w.ViewModel.ViewUpdateTask);
        }
    }
}
