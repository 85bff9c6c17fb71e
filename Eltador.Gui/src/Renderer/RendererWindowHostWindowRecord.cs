using System;
using System.Windows;
using System.Windows.Interop;
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// The renderer host window, shared by the dialogs that belong to it. It is empty until the
    /// host window is made (the host window's factory sets <see cref="Window"/>) and again after it
    /// is gone.
    /// </summary>
    public class RendererWindowHostWindowRecord : IWindowRecord
    {
        private volatile Window _window;

        public Window Window
        {
            get => _window;
            set => _window = value;
        }

        /// <summary>
        /// Read on the window's own UI thread; IntPtr.Zero while there is no window.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                Window window = _window;
                return window == null ? IntPtr.Zero : window.Dispatcher.Invoke(() => new WindowInteropHelper(window).Handle);
            }
        }

        /// <summary>
        /// Brings the host window to the front (restoring it when minimized) and returns it; null
        /// while there is no window.
        /// </summary>
        public Window GetAndActivateWindow()
        {
            Window window = _window;
            window?.Dispatcher.Invoke(() =>
            {
                if (window.WindowState == WindowState.Minimized)
                {
                    window.WindowState = WindowState.Normal;
                }
                window.Activate();
            });
            return window;
        }
    }
}
