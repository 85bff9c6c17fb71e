using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Settings.Visual
{
    /// <summary>
    /// Opens the one visual settings window over the renderer window, or brings the open one to the front.
    /// </summary>
    public class VisualSettingsWindowFactory : WindowFactoryBase<VisualSettingsWindow>, IVisualSettingsWindowFactory
    {
        public void Show()
        {
            CreateAndShow(window => window.AlignToOwner());
        }
    }
}
