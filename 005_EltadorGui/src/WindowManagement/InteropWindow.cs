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
