using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// The main window of the current process, looked up each time it is asked for. Hosts that know
    /// their main window better override <see cref="Handle"/>.
    /// </summary>
    public class ProcessMainWindowRecord : IExplicitMainWindowRecord
    {
        private readonly ILogger _logger;

        public ProcessMainWindowRecord(ILogger logger)
        {
            _logger = logger;
        }

        public virtual IntPtr Handle
        {
            get
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    IntPtr handle = process.MainWindowHandle;
                    if (handle == IntPtr.Zero)
                    {
                        _logger?.LogWarning("The process has no main window.");
                    }
                    return handle;
                }
            }
        }

        /// <summary>
        /// Null when the main window is not a WPF window of this thread's reach (e.g. a native host
        /// window).
        /// </summary>
        public Window Window
        {
            get
            {
                IntPtr handle = Handle;
                return handle == IntPtr.Zero ? null : HwndSource.FromHwnd(handle)?.RootVisual as Window;
            }
        }
    }
}
