using Eltador.Gui.WindowManagement;

namespace Eltador.CustomAssetEditor
{
    /// <summary>
    /// Shows the editor's main window; the Bootstrapper gives it no owner (NullWindowRecord).
    /// </summary>
    public class MainWindowFactory : WindowFactoryBase<MainWindow>
    {
        public MainWindow Show()
        {
            return CreateAndShow(window => { });
        }
    }
}
