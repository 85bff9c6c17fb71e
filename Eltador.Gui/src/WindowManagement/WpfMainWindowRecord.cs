using System;
using System.Windows;
using System.Windows.Interop;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// The main window of the current WPF application, read on the application's thread each time
    /// it is asked for; IntPtr.Zero while there is no application or main window.
    /// </summary>
    public class WpfMainWindowRecord : IWindowRecord
    {
        public IntPtr Handle
        {
            get
            {
                Application application = Application.Current;
                if (application == null)
                {
                    return IntPtr.Zero;
                }
                return application.Dispatcher.Invoke(() => application.MainWindow == null ? IntPtr.Zero : new WindowInteropHelper(application.MainWindow).Handle);
            }
        }

        public Window Window
        {
            get
            {
                Application application = Application.Current;
                return application?.Dispatcher.Invoke(() => application.MainWindow);
            }
        }
    }
}
