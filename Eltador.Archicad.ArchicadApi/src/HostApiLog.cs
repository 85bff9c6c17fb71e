/*
 * Declares the cdecl callback shape that receives a log level and a UTF-16 message string;
 * IHostApi.RegisterLogger takes it.
 */
using System.Runtime.InteropServices;

namespace Eltador.Archicad.ArchicadApi;

public static class HostApiLog
{
    // ReSharper disable once RedundantUnsafeContext
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void LogMethod(
        LogLevel level,
        [MarshalAs(UnmanagedType.LPWStr)] string message
    );
}
