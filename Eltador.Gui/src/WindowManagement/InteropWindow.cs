using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui
{
    /// <summary>
    /// A WPF window that can be owned by a native window (the host application's or another UI
    /// thread's), known only by its handle, and placed relative to it.
    /// </summary>
    public class InteropWindow : Window
    {
        private IntPtr _ownerHandle;

        /// <summary>
        /// The native handle of this window; created on first use.
        /// </summary>
        public IntPtr Handle => new WindowInteropHelper(this).EnsureHandle();

        /// <summary>
        /// Makes the record's window the owner of this one. A record without a window
        /// (IntPtr.Zero) leaves the window unowned.
        /// </summary>
        public void SetOwnerByWindowRecord(IWindowRecord windowRecord)
        {
            _ownerHandle = windowRecord?.Handle ?? IntPtr.Zero;
            // A WPF owner from an earlier call would take precedence over the native one.
            Owner = null;
            new WindowInteropHelper(this).Owner = _ownerHandle;
        }

        /// <summary>
        /// Centres the window on its owner.
        /// </summary>
        public void AlignToOwner()
        {
            if (TryGetOwnerBounds(out Rect owner))
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = owner.Left + (owner.Width - Width) / 2;
                Top = owner.Top + (owner.Height - Height) / 2;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        /// <summary>
        /// Places the window at the given offset from its owner's top-left corner.
        /// </summary>
        public void AlignToOwner(double offsetX, double offsetY)
        {
            if (TryGetOwnerBounds(out Rect owner))
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = owner.Left + offsetX;
                Top = owner.Top + offsetY;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        /// <summary>
        /// The owner's bounds in device-independent units: the WPF owner's, else the native
        /// owner's.
        /// </summary>
        private bool TryGetOwnerBounds(out Rect bounds)
        {
            if (Owner != null)
            {
                bounds = new Rect(Owner.Left, Owner.Top, Owner.ActualWidth, Owner.ActualHeight);
                return true;
            }

            IntPtr ownerHandle = new WindowInteropHelper(this).Owner;
            if (ownerHandle == IntPtr.Zero)
            {
                ownerHandle = _ownerHandle;
            }
            if (ownerHandle == IntPtr.Zero || !GetWindowRect(ownerHandle, out NativeRect rect))
            {
                bounds = Rect.Empty;
                return false;
            }

            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            bounds = new Rect(rect.Left / dpi.DpiScaleX, rect.Top / dpi.DpiScaleY,
                (rect.Right - rect.Left) / dpi.DpiScaleX, (rect.Bottom - rect.Top) / dpi.DpiScaleY);
            return true;
        }

        /// <summary>
        /// True once the window has closed; a closed window can no longer own a message box.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// When set, the owner window is activated once this window has closed.
        /// </summary>
        public bool ActivateOwnerOnClosed { get; set; }

        protected override void OnClosed(EventArgs e)
        {
            IsClosed = true;
            base.OnClosed(e);
            if (ActivateOwnerOnClosed)
            {
                Owner?.Activate();
            }
        }

        /// <summary>
        /// Greys out the title bar's close button (and Alt+F4's system menu entry) while a step
        /// that must not be interrupted runs.
        /// </summary>
        public void SetCloseButtonEnabled(bool enabled)
        {
            IntPtr systemMenu = GetSystemMenu(Handle, false);
            if (systemMenu != IntPtr.Zero)
            {
                EnableMenuItem(systemMenu, ScClose, MfByCommand | (enabled ? MfEnabled : MfGrayed));
            }
        }

        private const uint ScClose = 0xF060;
        private const uint MfByCommand = 0x0;
        private const uint MfEnabled = 0x0;
        private const uint MfGrayed = 0x1;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, [MarshalAs(UnmanagedType.Bool)] bool revert);

        [DllImport("user32.dll")]
        private static extern int EnableMenuItem(IntPtr menu, uint item, uint enable);

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeRect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowRect(IntPtr hWnd, out NativeRect rect);
    }
}
