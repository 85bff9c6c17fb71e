using System;
using System.Windows;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// No owner window: windows created with it stand on their own.
    /// </summary>
    public class NullWindowRecord : IWindowRecord
    {
        public IntPtr Handle => IntPtr.Zero;

        public Window Window => null;
    }
}
