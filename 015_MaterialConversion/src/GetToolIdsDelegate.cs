/*
 * StdCall callback receiving an environment pointer and a Guid array with a pointer-sized count.
 */
using System;
using System.Runtime.InteropServices;
using size_t = System.UIntPtr;

namespace MaterialConversion {
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void GetToolIdsDelegate(IntPtr envPtr, Guid[] ids, size_t size);
}
