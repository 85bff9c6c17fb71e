using System.Windows;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// Owner windows for dialogs, topmost windows and the scope in which modal dialogs may open.
    /// </summary>
    public interface IWindowService : IModalDialogManager
    {
        /// <summary>
        /// The host application's main window.
        /// </summary>
        IWindowRecord MainWindow { get; }

        /// <summary>
        /// The window of the invoker when it has one (an <see cref="IWindowInteractionProvider"/>),
        /// else the main window.
        /// </summary>
        IWindowRecord GetInvokerWindow(IInteractionProvider invoker);

        /// <summary>
        /// Keeps the window above the host windows while it is open.
        /// </summary>
        void AddTopmostWindow(Window window);
    }
}
