namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// The main-window record a host gets when it registers none of its own: the main window of
    /// this process.
    /// </summary>
    public class ExplicitMainWindowRecord : ProcessMainWindowRecord
    {
        public ExplicitMainWindowRecord(ILogger logger) : base(logger)
        {
        }
    }
}
