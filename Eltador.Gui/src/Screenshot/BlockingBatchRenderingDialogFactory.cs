/*
 * Shows the base batch-rendering dialog with the main window disabled. The using block ends the
 * disable scope when the dialog returns or throws.
 */
using Eltador.Cad.Views;
using Eltador.Gui.WindowManagement;
using Eltador.Screenshot;
using System.Collections.Generic;

namespace Eltador.Gui.Screenshot
{
    public class BlockingBatchRenderingDialogFactory : BatchRenderingDialogFactory
    {
        private readonly MainWindowManager _mainWindowManager;

        public BlockingBatchRenderingDialogFactory(MainWindowManager mainWindowManager)
        {
            _mainWindowManager = mainWindowManager;
        }

        public override bool ShowDialog(out IEnumerable<ICadView> viewsToRender, out BatchRenderingType batchRenderingType)
        {
            // Create scope Mainwindow disable scope.
            using (_mainWindowManager.BeginDisableScope(nameof(BlockingBatchRenderingDialogFactory)))
            {
                // The result and both out values come straight from the base dialog.
                return base.ShowDialog(out viewsToRender, out batchRenderingType);
            }
        }
    }
}
