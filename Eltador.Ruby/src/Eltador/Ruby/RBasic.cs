/*
 * Raw view of a Ruby object header: flags word at offset 0, class at offset 8, and built-in type
 * as the flags masked with TYPE_MASK.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.Ruby
{
    internal class RBasic
    {
        public RBasic(IntPtr value)
        {
            Value = value;
        }

        protected IntPtr Value { get; }
        public RubyValue.Flags Flags => (RubyValue.Flags)Marshal.ReadInt64(Value);
        public RubyValue Klass => new RubyValue(Marshal.ReadInt64(Value, 8));
        public RubyValue.ValueType BuiltinType => (RubyValue.ValueType)((int)Flags & (int)RubyValue.Flags.TYPE_MASK);
    }
}
