/*
 * StdCall log callback registered through IPluginApi.RegisterLogMethod, in which the length of the
 * message array comes from messageCount, the parameter at zero-based index 2.
 */
using System;
using System.Runtime.InteropServices;

namespace MaterialConversion {
    public static class LoggingDelegates {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void LogMessageDelegate(
            LogLevel level,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] string[] messages,
            UIntPtr messageCount
        );
    }
}
