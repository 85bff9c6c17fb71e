namespace Eltador.Gui.Settings
{
    /// <summary>
    /// Opens the visual settings window.
    /// </summary>
    public interface IVisualSettingsWindowFactory
    {
        void Show();
    }
}
