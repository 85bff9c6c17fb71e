using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.AboutBox
{
    /// <summary>
    /// Shows the about window modally over the main window.
    /// </summary>
    public class AboutBoxWindowFactory : WindowFactoryBase<AboutBox>, IAboutBoxWindowFactory
    {
        public void ShowDialog()
        {
            CreateAndShowDialog(window => window.AlignToOwner());
        }
    }
}
