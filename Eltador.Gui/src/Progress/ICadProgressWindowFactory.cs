namespace Eltador.Gui.Progress
{
    /// <summary>
    /// Shows the progress of an operation in the CAD's window.
    /// </summary>
    public interface ICadProgressWindowFactory
    {
        /// <summary>
        /// Shows the progress and keeps the CAD blocked until it completes or is cancelled.
        /// </summary>
        void ShowBlocking(IProgressInfo progressInfo);
    }
}
