/*
 * Reads a Ruby data object's data pointer from offset 32, where Allocator's integer ids are found.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.Ruby
{
    internal class RData : RBasic
    {
        public RData(IntPtr value) : base(value)
        {
        }

        public IntPtr ExtractPointer()
        {
            return Marshal.ReadIntPtr(Value, 32);
        }
    }
}
