/*
 * Moves actions onto the thread that created the dispatcher by posting messages to a hidden
 * message-only window. The constructor registers a uniquely named window class and creates the
 * window under HWND_MESSAGE. Invoke pins the action in a GCHandle and posts its pointer as the
 * lParam of a custom message. When that thread pumps messages, WndProc frees the handle and runs
 * the action.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Eltador.Threading;

[SupportedOSPlatform("windows5.1.2600")]
public class WindowsDispatcher : IOperatingSystemDispatcher
{
    private static readonly uint Message = 0x400;
    
    /// <summary>
    /// Keeps the delegate in a static field so the garbage collector cannot collect it while
    /// Windows still holds its function pointer.
    /// </summary>
    private static readonly WNDPROC WndProcDelegate = WndProc;
    private readonly HWND _hwnd;

    public unsafe WindowsDispatcher()
    {
        // The GUID makes the class name unique for each instance, so a second dispatcher does not
        // clash with a class name that is already registered.
        var className = $"HwndWrapper[Eltador.Plugin;;{Guid.NewGuid()}]";
        fixed (char* lpClassName = className)
        {
            var cls = new WNDCLASSEXW
            {
                cbSize = (uint) Marshal.SizeOf<WNDCLASSEXW>(),
                lpfnWndProc = WndProcDelegate,
                hInstance = (HINSTANCE) PInvoke.GetModuleHandle(default(PCWSTR)), 
                lpszClassName = lpClassName
            };
            
            PInvoke.RegisterClassEx(cls);
        }

        _hwnd = PInvoke.CreateWindowEx(
            WINDOW_EX_STYLE.WS_EX_LEFT,
            className,
            null,
            WINDOW_STYLE.WS_OVERLAPPED,
            0,
            0,
            0,
            0,
            HWND.HWND_MESSAGE,
            null,
            null
        );

        // ThrowOnFailure throws only when the last Win32 error maps to a failing HRESULT. If it
        // does not, the generic exception below is thrown instead.
        if (_hwnd == HWND.Null)
        {
            var hresult = new HRESULT(Marshal.GetHRForLastWin32Error());
            hresult.ThrowOnFailure();
            
            throw new Exception($"Failed to create window for dispatcher ({Marshal.GetLastWin32Error()})");
        }
    }
    
    private static LRESULT WndProc(HWND hwnd, uint msg, WPARAM wParam, LPARAM lParam)
    {
        if (msg == Message)
        {
            // lParam carries the pointer created in Invoke. Each posted message's handle is freed
            // exactly once here, before the action runs.
            var handle = GCHandle.FromIntPtr(lParam);  // Retrieve the context (our Action handle)
            var action = (Action)handle.Target!;
            handle.Free(); // Free the GCHandle to prevent memory leaks
            action(); // Call the action directly
        }

        // Every message, including the custom one, is still passed to the default window
        // procedure.
        return PInvoke.DefWindowProc(hwnd, msg, wParam, lParam);
    }
    
    public void Invoke(Action action)
    {
        var handle = GCHandle.Alloc(action);
        PInvoke.PostMessage(_hwnd, Message, 0, GCHandle.ToIntPtr(handle));
    }
}
