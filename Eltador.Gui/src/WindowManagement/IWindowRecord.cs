using System;
using System.Windows;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// A window that other windows can be owned by or aligned to, known by its native handle.
    /// IntPtr.Zero means there is no such window.
    /// </summary>
    public interface IWindowRecord
    {
        IntPtr Handle { get; }

        /// <summary>
        /// The WPF window behind the handle when it is one of this process's WPF windows, else null.
        /// </summary>
        Window Window { get; }
    }
}
