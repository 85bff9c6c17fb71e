/*
 * A class handler for Window.Loaded adds every window whose type carries LicenseRequiredAttribute
 * to _windows, and the window's Closed event removes it again. Only windows that load after an
 * instance is constructed are tracked. A licence change runs UpdateAll, which copies the tracked
 * windows under the lock and queues Update on each window's dispatcher. Update compares whether an
 * overlay is present with whether one is needed, and adds or removes the notice.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Eltador.Gui.WindowManagement;
using Eltador.License;

namespace Eltador.Gui.Licensing
{
    /// <summary>
    /// Covers every open window marked <see cref="LicenseRequiredAttribute"/> with a notice while
    /// the selected licence allows no content features (neither a held seat nor a valid trial, as
    /// the licence reports it), and uncovers them when the licence changes to one that does.
    /// </summary>
    public class WindowLicense
    {
        /// <summary>
        /// The default is Vertical. The value is read only when a notice is built, so a later
        /// change affects only the next notice.
        /// </summary>
        public static readonly DependencyProperty OverlayOrientationProperty = DependencyProperty.RegisterAttached(
            "OverlayOrientation", typeof(Orientation), typeof(WindowLicense), new PropertyMetadata(Orientation.Vertical));

        private readonly IEltadorLicense _license;
        /// <summary>
        /// The keys are the tracked windows, and each value is the overlay shown now, or null when
        /// the window is uncovered. Every access happens under a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<Window, OverlayAdorner> _windows = new Dictionary<Window, OverlayAdorner>();

        public WindowLicense(IEltadorLicense license)
        {
            _license = license;
            // The handler runs for every Loaded event of any Window, including reloads. The
            // ContainsKey check below keeps a window from being added twice.
            EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, new RoutedEventHandler(Window_Loaded));
            _license.SelectedLicenseChanged += (sender, args) => UpdateAll();
        }

        /// <summary>
        /// How the notice lays out its parts in the window (e.g. horizontal for a wide, low window).
        /// </summary>
        public static void SetOverlayOrientation(DependencyObject element, Orientation value)
        {
            element.SetValue(OverlayOrientationProperty, value);
        }

        public static Orientation GetOverlayOrientation(DependencyObject element)
        {
            return (Orientation)element.GetValue(OverlayOrientationProperty);
        }

        /// <summary>
        /// The same rule as <see cref="EltadorLicenseExtension.VerifyContentFeatureAvailability"/>.
        /// </summary>
        public bool IsContentAvailable => _license.OccupiesSeat() || _license.IsTrialValid();

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var window = (Window)sender;
            if (window.GetType().GetCustomAttribute<LicenseRequiredAttribute>() == null)
            {
                return;
            }
            lock (_windows)
            {
                if (_windows.ContainsKey(window))
                {
                    return;
                }
                // A null value means the window is tracked but not covered yet, and Update then
                // decides.
                _windows.Add(window, null);
            }
            window.Closed += Window_Closed;
            Update(window);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            var window = (Window)sender;
            // Removing the handler means a closed window no longer holds a reference to this
            // instance.
            window.Closed -= Window_Closed;
            lock (_windows)
            {
                _windows.Remove(window);
            }
        }

        private void UpdateAll()
        {
            Window[] windows;
            lock (_windows)
            {
                // Update is queued from a copy of the keys, so the lock is not held while queuing,
                // and windows that close meanwhile do not break the loop.
                windows = new Window[_windows.Count];
                _windows.Keys.CopyTo(windows, 0);
            }
            foreach (Window window in windows)
            {
                // The update is queued on the window's own dispatcher. A window that closes first
                // is gone from the dictionary by then, so Update does nothing.
                window.Dispatcher.BeginInvoke(new Action(() => Update(window)));
            }
        }

        /// <summary>
        /// Runs on the window's thread.
        /// </summary>
        private void Update(Window window)
        {
            bool covered = !IsContentAvailable;
            lock (_windows)
            {
                // This returns when the window is untracked or the overlay already matches. For
                // example, when covered is true and an overlay exists, the test is true == true
                // and nothing changes.
                if (!_windows.TryGetValue(window, out OverlayAdorner overlay) || (overlay != null) == covered)
                {
                    return;
                }
                overlay?.Remove();
                // The orientation is read from the window at this moment, when the new notice is
                // built.
                _windows[window] = covered ? OverlayAdorner.Show(window, CreateNotice(GetOverlayOrientation(window))) : null;
            }
        }

        private static FrameworkElement CreateNotice(Orientation orientation)
        {
            var panel = new StackPanel { Orientation = orientation, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            panel.Children.Add(new TextBlock
            {
                Text = Localization.Licensing.WindowLicense_StatusPending_Body,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                MaxWidth = 400,
                Margin = new Thickness(8)
            });
            return panel;
        }
    }
}
