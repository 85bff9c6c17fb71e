using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// The host's main window: disabled while any disable scope is open (e.g. while a blocking
    /// dialog of the renderer is shown), enabled again when the last one ends.
    /// </summary>
    public class MainWindowManager
    {
        private readonly IExplicitMainWindowRecord _mainWindowRecord;
        private readonly List<string> _disableReasons = new List<string>();
        private IntPtr _handle;

        public MainWindowManager(IExplicitMainWindowRecord mainWindowRecord)
        {
            _mainWindowRecord = mainWindowRecord;
            _handle = mainWindowRecord.Handle;
        }

        /// <summary>
        /// Reads the main window's handle again, e.g. when the host has (re)created its window.
        /// </summary>
        public void RefreshWindowRecord()
        {
            lock (_disableReasons)
            {
                IntPtr handle = _mainWindowRecord.Handle;
                if (handle != _handle && _disableReasons.Count > 0)
                {
                    EnableWindow(_handle, true);
                    EnableWindow(handle, false);
                }
                _handle = handle;
            }
        }

        /// <summary>
        /// Disables the main window until the returned scope is disposed. <paramref name="reason"/>
        /// names the caller.
        /// </summary>
        public IDisposable BeginDisableScope(string reason)
        {
            lock (_disableReasons)
            {
                _disableReasons.Add(reason);
                if (_disableReasons.Count == 1)
                {
                    EnableWindow(_handle, false);
                }
            }
            return new DisableScope(this, reason);
        }

        private void EndDisableScope(string reason)
        {
            lock (_disableReasons)
            {
                _disableReasons.Remove(reason);
                if (_disableReasons.Count == 0)
                {
                    EnableWindow(_handle, true);
                }
            }
        }

        private static void EnableWindow(IntPtr handle, bool enable)
        {
            if (handle != IntPtr.Zero && OperatingSystem.IsWindows())
            {
                NativeEnableWindow(handle, enable);
            }
        }

        [DllImport("user32.dll", EntryPoint = "EnableWindow")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeEnableWindow(IntPtr hWnd, [MarshalAs(UnmanagedType.Bool)] bool enable);

        private sealed class DisableScope : IDisposable
        {
            private MainWindowManager _manager;
            private readonly string _reason;

            public DisableScope(MainWindowManager manager, string reason)
            {
                _manager = manager;
                _reason = reason;
            }

            public void Dispose()
            {
                _manager?.EndDisableScope(_reason);
                _manager = null;
            }
        }
    }
}
