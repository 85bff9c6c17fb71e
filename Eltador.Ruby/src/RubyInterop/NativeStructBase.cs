/*
 * Reads the fixed header of a native Ruby object: the first 64-bit word is its flags and the
 * second is its class.
 */
using System;
using System.Runtime.InteropServices;

namespace RubyInterop
{
    internal class NativeStructBase
    {
        private readonly IntPtr pointer;

        public NativeStructBase(IntPtr pointer)
        {
            this.pointer = pointer;
        }

        protected IntPtr Value
        {
            get { return pointer; }
        }

        public RubyValue.ObjectFlags Flags
        {
            get { return (RubyValue.ObjectFlags)Marshal.ReadInt64(Value); }
        }

        public RubyValue Klass
        {
            get { return new RubyValue(Marshal.ReadInt64(Value, 8)); }
        }

        public RubyValue.TypeTag TypeTag
        {
            // Only the low five bits of the flags form the type tag, so flags ending in 0x27 give
            // 0x27 & 31 = 7.
            get { return (RubyValue.TypeTag)(int)((long)Flags & 31L); }
        }
    }
}
