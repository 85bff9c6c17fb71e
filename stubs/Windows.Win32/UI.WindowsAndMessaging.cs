// Stands in for the CsWin32-generated declarations (Windows.Win32.UI.WindowsAndMessaging) that Eltador uses;
// the generator is not served here. Layouts follow the Win32 headers (winuser.h).
using global::System;
using global::System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32.UI.WindowsAndMessaging
{
    /// <summary>A window procedure.</summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate LRESULT WNDPROC(HWND hWnd, uint msg, WPARAM wParam, LPARAM lParam);

    /// <summary>The callback of EnumWindows; returning false stops the enumeration.</summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    public delegate BOOL WNDENUMPROC(HWND hWnd, LPARAM lParam);

    /// <summary>A window class for RegisterClassEx.</summary>
    public struct WNDCLASSEXW
    {
        public uint cbSize;
        public uint style;
        public WNDPROC lpfnWndProc;
        public int cbClsExtra;
        public int cbWndExtra;
        public HINSTANCE hInstance;
        public nint hIcon;
        public nint hCursor;
        public nint hbrBackground;
        public PCWSTR lpszMenuName;
        public PCWSTR lpszClassName;
        public nint hIconSm;
    }

    /// <summary>Extended window styles.</summary>
    [Flags]
    public enum WINDOW_EX_STYLE : uint
    {
        WS_EX_LEFT = 0,
    }

    /// <summary>Window styles.</summary>
    [Flags]
    public enum WINDOW_STYLE : uint
    {
        WS_OVERLAPPED = 0,
    }

    /// <summary>The relation GetWindow follows.</summary>
    public enum GET_WINDOW_CMD : uint
    {
        GW_OWNER = 4,
    }
}
