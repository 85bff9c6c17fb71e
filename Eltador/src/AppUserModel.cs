using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Eltador;

/// <summary>
/// Reads and sets the explicit AppUserModelID of the current process, which groups its windows
/// on the taskbar.
/// </summary>
[SupportedOSPlatform("windows6.1")]
internal static class AppUserModel
{
    /// <summary>
    /// Returned by GetCurrentProcessExplicitAppUserModelID when no id was set.
    /// </summary>
    private const int E_FAIL = unchecked((int)0x80004005);

    public static string? GetAppUserModelId()
    {
        int result = GetCurrentProcessExplicitAppUserModelID(out nint id);
        if (result == E_FAIL)
        {
            return null;
        }

        Marshal.ThrowExceptionForHR(result);
        try
        {
            return Marshal.PtrToStringUni(id);
        }
        finally
        {
            Marshal.FreeCoTaskMem(id);
        }
    }

    public static void SetAppUserModelId(string? appId)
    {
        Marshal.ThrowExceptionForHR(SetCurrentProcessExplicitAppUserModelID(appId));
    }

    [DllImport("shell32", CharSet = CharSet.Unicode)]
    private static extern int GetCurrentProcessExplicitAppUserModelID(out nint appId);

    [DllImport("shell32", CharSet = CharSet.Unicode)]
    private static extern int SetCurrentProcessExplicitAppUserModelID(string? appId);
}
