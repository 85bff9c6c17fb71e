using System;
using System.Collections.Generic;
using System.Windows;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// Keeps windows above the host windows while they are open. While a modal dialog is allowed
    /// (see <see cref="SuspendTopmost"/>) they step back, so the dialog is not hidden behind them.
    /// </summary>
    public class TopmostWindowManager
    {
        private readonly List<Window> _windows = new List<Window>();
        private int _suspendCount;

        public void AddTopmostWindow(Window window)
        {
            bool topmost;
            lock (_windows)
            {
                _windows.Add(window);
                topmost = _suspendCount == 0;
            }
            window.Closed += Window_Closed;
            window.Topmost = topmost;
        }

        /// <summary>
        /// Takes the windows out of the topmost band until the returned scope is disposed; scopes
        /// may nest.
        /// </summary>
        public IDisposable SuspendTopmost()
        {
            lock (_windows)
            {
                _suspendCount++;
                if (_suspendCount == 1)
                {
                    SetTopmost(false);
                }
            }
            return new Scope(this);
        }

        private void Resume()
        {
            lock (_windows)
            {
                _suspendCount--;
                if (_suspendCount == 0)
                {
                    SetTopmost(true);
                }
            }
        }

        /// <summary>
        /// Each window is changed on its own UI thread.
        /// </summary>
        private void SetTopmost(bool topmost)
        {
            foreach (Window window in _windows)
            {
                window.Dispatcher.BeginInvoke(new Action(() => window.Topmost = topmost));
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            var window = (Window)sender;
            window.Closed -= Window_Closed;
            lock (_windows)
            {
                _windows.Remove(window);
            }
        }

        private sealed class Scope : IDisposable
        {
            private TopmostWindowManager _manager;

            public Scope(TopmostWindowManager manager)
            {
                _manager = manager;
            }

            public void Dispose()
            {
                _manager?.Resume();
                _manager = null;
            }
        }
    }
}
