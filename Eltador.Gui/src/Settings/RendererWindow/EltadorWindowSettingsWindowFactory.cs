/*
 * Opens the renderer window settings window through the shared factory base, applying the last
 * recorded window state when one exists.
 */
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Settings.RendererWindow
{
    public class EltadorWindowSettingsWindowFactory : WindowFactoryBase<EltadorWindowSettings>
    {
        public EltadorWindowSettings Show()
        {
            return CreateAndShow(window =>
            {
                LastWindowState?.ApplyToWindow(window);
            });
        }
    }
}
