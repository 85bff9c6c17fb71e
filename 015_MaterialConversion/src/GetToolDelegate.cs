/*
 * StdCall callback taking a tool Guid, an environment pointer and a ToolCallback, registered
 * through RegisterGetTool.
 */
using System;
using System.Runtime.InteropServices;

namespace MaterialConversion {
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void GetToolDelegate(Guid toolId, IntPtr envPtr, ToolCallback callback);
}
