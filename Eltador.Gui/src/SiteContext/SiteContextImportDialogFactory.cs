/*
 * Creates the site context import dialog, owned by and centered on the renderer host window, and
 * reports whether it ended with a true DialogResult.
 */
using Eltador.Gui.Renderer;
using Eltador.Gui.WindowManagement;
using System.Windows;

namespace Eltador.Gui.SiteContext
{
    public class SiteContextImportDialogFactory : WindowFactoryBase<SiteContextImportDialog>
    {
        private readonly RendererWindowHostWindowRecord _rendererWindowHost;

        public SiteContextImportDialogFactory(RendererWindowHostWindowRecord rendererWindowHost)
        {
            _rendererWindowHost = rendererWindowHost;
        }

        public bool ShowDialog()
        {
            var importDialog = CreateAndShowDialog(window =>
            {
                window.Owner = _rendererWindowHost.Window;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            });

            // Reads DialogResult on the dialog's dispatcher thread; null and false both yield
            // false.
            return importDialog.Dispatcher.Invoke(() => importDialog.DialogResult == true);
        }
    }
}
