/*
 * Wraps the Win32 call that lets the given process set the foreground window.
 */
using System.Runtime.Versioning;
using Windows.Win32;

namespace Eltador;

public static class RendererWindowingTools
{
    [SupportedOSPlatform("windows5.0")]
    public static bool AllowSetForegroundWindow(int rendererProcessId)
    {
        return (bool)PInvoke.AllowSetForegroundWindow((uint)rendererProcessId);
    }
}
