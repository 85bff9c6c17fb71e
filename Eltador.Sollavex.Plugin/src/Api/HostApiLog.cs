using System.Runtime.InteropServices;

using nuint = System.UIntPtr;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// The log callback the native host calls with its messages (see IHostApi.RegisterLogMethod).
    /// </summary>
    public static class HostApiLog
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LogMethod(
            LogLevel level,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] string[] messages,
            nuint messageCount);
    }
}
