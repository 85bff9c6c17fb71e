using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Unity;

namespace Eltador.Gui.WindowManagement
{
    /// <summary>
    /// Creates windows of one kind on the UI thread of <see cref="EltadorDispatcher"/>, owned by
    /// <see cref="WindowRecord"/>'s window. A modeless window is shown once: showing it again
    /// brings the open one to the front. The placement of the last closed window is kept in
    /// <see cref="LastWindowState"/>.
    /// </summary>
    public abstract class WindowFactoryBase<TWindow> where TWindow : Window
    {
        private readonly List<TWindow> _openWindows = new List<TWindow>();

        /// <summary>
        /// The UI thread the windows live on; without one they are made on the calling thread.
        /// </summary>
        [Dependency]
        public IEltadorUiDispatcher EltadorDispatcher { get; set; }

        /// <summary>
        /// The owner of the windows; the host's main window unless the registration gives another.
        /// </summary>
        [Dependency("MainWindow")]
        public IWindowRecord WindowRecord { get; set; }

        /// <summary>
        /// Builds the windows, so a window can take services in its constructor; without it the
        /// window's parameterless constructor is used.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Placement of the last window of this kind that closed; null before the first one closed.
        /// </summary>
        public WindowPlacement LastWindowState { get; protected set; }

        /// <summary>
        /// True while a window of this kind is open.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                lock (_openWindows)
                {
                    return _openWindows.Count > 0;
                }
            }
        }

        /// <summary>
        /// Makes a new window: owner first, then <paramref name="setWindowOptions"/>, then
        /// <paramref name="updateWindow"/>.
        /// </summary>
        protected TWindow Create(Action<TWindow> setWindowOptions, Action<TWindow> updateWindow = null)
        {
            return OnUiThread(() =>
            {
                var window = Container != null ? Container.Resolve<TWindow>() : Activator.CreateInstance<TWindow>();
                if (window is InteropWindow interopWindow && WindowRecord != null)
                {
                    interopWindow.SetOwnerByWindowRecord(WindowRecord);
                }
                window.Closed += Window_Closed;
                lock (_openWindows)
                {
                    _openWindows.Add(window);
                }
                setWindowOptions?.Invoke(window);
                updateWindow?.Invoke(window);
                return window;
            });
        }

        /// <summary>
        /// Shows the open window of this kind, or a new one. <paramref name="setWindowOptions"/>
        /// prepares a new window only; <paramref name="updateWindow"/> runs on the window shown
        /// either way.
        /// </summary>
        protected TWindow CreateAndShow(Action<TWindow> setWindowOptions, Action<TWindow> updateWindow = null)
        {
            return OnUiThread(() =>
            {
                TWindow window;
                lock (_openWindows)
                {
                    window = _openWindows.FirstOrDefault(w => w.IsLoaded);
                }
                if (window == null)
                {
                    window = Create(setWindowOptions);
                    window.Show();
                }
                else
                {
                    if (window.WindowState == WindowState.Minimized)
                    {
                        window.WindowState = WindowState.Normal;
                    }
                    window.Activate();
                }
                updateWindow?.Invoke(window);
                return window;
            });
        }

        /// <summary>
        /// Makes a new window and shows it modally; returns it once it has closed, so its
        /// DialogResult can be read.
        /// </summary>
        protected TWindow CreateAndShowDialog(Action<TWindow> setWindowOptions, Action<TWindow> updateWindow = null)
        {
            return OnUiThread(() =>
            {
                TWindow window = Create(setWindowOptions, updateWindow);
                window.ShowDialog();
                return window;
            });
        }

        /// <summary>
        /// Closes every open window of this kind.
        /// </summary>
        public void Close()
        {
            TWindow[] windows;
            lock (_openWindows)
            {
                windows = _openWindows.ToArray();
            }
            foreach (TWindow window in windows)
            {
                window.Dispatcher.Invoke(window.Close);
            }
        }

        protected virtual void OnWindowClosed(TWindow window)
        {
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            var window = (TWindow)sender;
            window.Closed -= Window_Closed;
            lock (_openWindows)
            {
                _openWindows.Remove(window);
            }
            LastWindowState = WindowPlacement.FromWindow(window);
            OnWindowClosed(window);
        }

        private T OnUiThread<T>(Func<T> func)
        {
            return EltadorDispatcher == null ? func() : EltadorDispatcher.Invoke(func);
        }
    }
}
