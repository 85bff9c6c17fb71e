using System;
using System.Windows;
using Unity;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// Owner windows for dialogs and the topmost windows. A modal dialog shown inside
    /// <see cref="AllowModalDialog"/> is not covered by the topmost windows.
    /// </summary>
    public class WindowService : IWindowService
    {
        private readonly TopmostWindowManager _topmostWindowManager;

        public WindowService([Dependency("MainWindow")] IWindowRecord mainWindow, TopmostWindowManager topmostWindowManager)
        {
            MainWindow = mainWindow;
            _topmostWindowManager = topmostWindowManager;
        }

        public IWindowRecord MainWindow { get; }

        public IWindowRecord GetInvokerWindow(IInteractionProvider invoker)
        {
            return (invoker as IWindowInteractionProvider)?.WindowRecord ?? MainWindow;
        }

        public void AddTopmostWindow(Window window)
        {
            _topmostWindowManager.AddTopmostWindow(window);
        }

        public IDisposable AllowModalDialog()
        {
            return _topmostWindowManager.SuspendTopmost();
        }
    }
}
