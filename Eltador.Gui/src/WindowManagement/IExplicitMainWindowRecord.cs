namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// The host application's main window as the host names it; plug-in hosts register their own
    /// record for it, and the "MainWindow" record resolves to it there.
    /// </summary>
    public interface IExplicitMainWindowRecord : IWindowRecord
    {
    }
}
