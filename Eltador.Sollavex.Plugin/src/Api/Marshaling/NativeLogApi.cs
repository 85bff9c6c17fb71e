/*
 * Binds a native log sink: SetCallback registers a managed delegate that receives a level and a
 * message span, and SetLogLevel passes the level to native code.
 */
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public static class NativeLogApi
{
    public delegate void LogCallback(LogLevel level, in UnmanagedSpan<char> message);

    /// <summary>
    /// Native code keeps only a function pointer, so the delegate instance must stay referenced on
    /// the managed side, or the garbage collector may reclaim it while callbacks can still arrive.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "LogApi_SetCallback")]
    public static extern void SetCallback(LogCallback callback);

    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "LogApi_SetLogLevel")]
    public static extern void SetLogLevel(LogLevel level);
}
