/*
 * Creates the import dialog owned by and centred over the renderer host window, and reports
 * whether it ended with a true DialogResult.
 */
using Eltador.Gui.WindowManagement;
using Eltador.Gui.Renderer;
using System.Windows;

namespace Eltador.Gui.SiteModels {
    public class SiteModelImportDialogFactory : WindowFactoryBase<SiteModelImportDialog> {
        private readonly RendererWindowHostWindowRecord _rendererWindowHost;

        public SiteModelImportDialogFactory(RendererWindowHostWindowRecord rendererWindowHost) {
            _rendererWindowHost = rendererWindowHost;
        }

        public bool ShowDialog() {
            var importDialog = CreateAndShowDialog(window => {
                window.Owner = _rendererWindowHost.Window;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }, null);

            // Read on the dialog's dispatcher; a null or false result both yield false.
            return importDialog.Dispatcher.Invoke(() => importDialog.DialogResult == true);
        }
    }
}
