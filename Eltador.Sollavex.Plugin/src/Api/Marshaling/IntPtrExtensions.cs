/*
 * Reads a struct from a native pointer and treats a null pointer as absent.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public static class IntPtrExtensions
    {
        public static bool TryGetValue<T>(
            this IntPtr ptr,
            out T outValue) where T: struct
        {
            // Zero gives default(T) and false, instead of calling PtrToStructure on address zero.
            if (ptr == IntPtr.Zero)
            {
                outValue = default;
                return false;
            }
            
            outValue = Marshal.PtrToStructure<T>(ptr);
            return true;
        }
    }
}
