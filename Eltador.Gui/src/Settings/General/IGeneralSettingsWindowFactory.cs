namespace Eltador.Gui.Settings.General
{
    /// <summary>
    /// Opens the general settings window.
    /// </summary>
    public interface IGeneralSettingsWindowFactory
    {
        void Show();
    }
}
