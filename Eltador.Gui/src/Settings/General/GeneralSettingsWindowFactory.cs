using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Settings.General
{
    /// <summary>
    /// Opens the one general settings window, or brings the open one to the front.
    /// </summary>
    public class GeneralSettingsWindowFactory : WindowFactoryBase<GeneralSettingsWindow>, IGeneralSettingsWindowFactory
    {
        public void Show()
        {
            CreateAndShow(window => window.AlignToOwner());
        }

        /// <summary>
        /// Opens the window on its network tab.
        /// </summary>
        public void ShowNetworkSettings()
        {
            CreateAndShow(window => window.AlignToOwner(), window => window.SelectNetworkTab());
        }
    }
}
