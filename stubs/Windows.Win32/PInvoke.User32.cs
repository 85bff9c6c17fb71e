// Stands in for the CsWin32-generated PInvoke members (user32) that Eltador calls; the generator is not served
// here. Each forwards to the exported user32 function, so they work on Windows only.
using global::System;
using global::System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32
{
    public static unsafe partial class PInvoke
    {
        private const string User32 = "user32.dll";

        [DllImport(User32, EntryPoint = "RegisterClassExW", ExactSpelling = true, SetLastError = true)]
        public static extern ushort RegisterClassEx(in WNDCLASSEXW param0);

        /// <summary>
        /// Creates a window. <paramref name="hMenu"/> and <paramref name="hInstance"/> may be null.
        /// </summary>
        public static HWND CreateWindowEx(WINDOW_EX_STYLE dwExStyle, string lpClassName, string lpWindowName,
            WINDOW_STYLE dwStyle, int X, int Y, int nWidth, int nHeight, HWND hWndParent, SafeHandle hMenu,
            SafeHandle hInstance, void* lpParam = null)
        {
            fixed (char* className = lpClassName)
            fixed (char* windowName = lpWindowName)
            {
                // In this stub the handles of hMenu and hInstance are read without DangerousAddRef
                // and DangerousRelease. The CsWin32-generated overload holds a reference on each
                // SafeHandle for the whole call. In both, a null handle gives zero.
                return CreateWindowExW((uint)dwExStyle, className, windowName, (uint)dwStyle, X, Y, nWidth, nHeight,
                    hWndParent, hMenu?.DangerousGetHandle() ?? 0, hInstance?.DangerousGetHandle() ?? 0, lpParam);
            }
        }

        [DllImport(User32, ExactSpelling = true, SetLastError = true)]
        private static extern HWND CreateWindowExW(uint dwExStyle, char* lpClassName, char* lpWindowName,
            uint dwStyle, int X, int Y, int nWidth, int nHeight, HWND hWndParent, nint hMenu, nint hInstance,
            void* lpParam);

        [DllImport(User32, EntryPoint = "DefWindowProcW", ExactSpelling = true)]
        public static extern LRESULT DefWindowProc(HWND hWnd, uint Msg, WPARAM wParam, LPARAM lParam);

        [DllImport(User32, EntryPoint = "PostMessageW", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL PostMessage(HWND hWnd, uint Msg, WPARAM wParam, LPARAM lParam);

        [DllImport(User32, ExactSpelling = true, SetLastError = true)]
        public static extern BOOL EnumWindows(WNDENUMPROC lpEnumFunc, LPARAM lParam);

        [DllImport(User32, ExactSpelling = true, SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(HWND hWnd, uint* lpdwProcessId);

        [DllImport(User32, EntryPoint = "GetClassNameW", ExactSpelling = true, SetLastError = true)]
        public static extern int GetClassName(HWND hWnd, PWSTR lpClassName, int nMaxCount);

        [DllImport(User32, ExactSpelling = true, SetLastError = true)]
        public static extern HWND GetWindow(HWND hWnd, GET_WINDOW_CMD uCmd);

        [DllImport(User32, ExactSpelling = true)]
        public static extern BOOL IsWindowVisible(HWND hWnd);

        [DllImport(User32, ExactSpelling = true, SetLastError = true)]
        public static extern BOOL AllowSetForegroundWindow(uint dwProcessId);
    }
}
