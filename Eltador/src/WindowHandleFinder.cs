using System.ComponentModel;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Eltador;

/// <summary>
/// Finds the main top-level window of the current process.
/// </summary>
[SupportedOSPlatform("windows")]
public static class WindowHandleFinder
{
    private static readonly int CurrentProcessId = Process.GetCurrentProcess().Id;
    private const string ConsoleWindowClassName = "ConsoleWindowClass";
    /// <summary>
    /// Win32 calls return 0 on failure; GetLastWin32Error then holds the reason.
    /// </summary>
    private const int PINVOKE_ERROR_CODE = 0;

    [SupportedOSPlatform("windows5.0")]
    public static nint GetMainWindowHandle(ILogger logger)
    {
        var mainWindowHandle = nint.Zero;

        // The callback stops enumeration at the first match, so among several qualifying windows
        // only the first in enumeration order is returned.
        PInvoke.EnumWindows((hwnd, _) => 
            CheckForMainWindowHandle(hwnd, ref mainWindowHandle, logger), 
            nint.Zero);

        if (mainWindowHandle == nint.Zero)
        {
            // Also reached when no window matches, in which case the logged error code may not
            // relate to the search.
            logger.LogWarning($"{nameof(GetMainWindowHandle)}: {new Win32Exception(Marshal.GetLastWin32Error())}");
        }
        
        return mainWindowHandle;
    }

    [SupportedOSPlatform("windows5.0")]
    private static unsafe BOOL CheckForMainWindowHandle(HWND hwnd, ref nint mainWindowHandle, ILogger logger)
    {
        uint processId = 0;
        PInvoke.GetWindowThreadProcessId(hwnd, &processId);

        if (CurrentProcessId == processId && IsConsideredMainWindow(hwnd, logger))
        {
            // Console windows of the process would pass the IsConsideredMainWindow tests so we skip them.
            // The class name for such windows is 'ConsoleWindowClass'.

            // +1 for zero-terminated string.
            var nMaxCount = ConsoleWindowClassName.Length + 1;
            // The buffer holds just the console class name plus its terminator; longer class names
            // are cut off, so they never match it.
            var buffer = stackalloc char[nMaxCount];
            var className = new PWSTR(buffer);

            if (PInvoke.GetClassName(hwnd, className, nMaxCount) == PINVOKE_ERROR_CODE)
            {
                return false; // Stop enumeration because of error.
            }

            if (className.ToString() != ConsoleWindowClassName)
            {
                mainWindowHandle = hwnd;
                return false; // Stop enumeration as a window with a matching PID was found and set.
            }
        }
        return true; // Continue enumeration until a window with a matching PID was found.
    }

    [SupportedOSPlatform("windows5.0")]
    private static bool IsConsideredMainWindow(HWND hwnd, ILogger logger)
    {
        var hwndParent = PInvoke.GetWindow(hwnd, GET_WINDOW_CMD.GW_OWNER);
        var visible = PInvoke.IsWindowVisible(hwnd);
        // Only visible windows without an owner qualify; owned dialogs and tool windows are
        // excluded.
        return hwndParent == HWND.Null && visible;
    }
}
