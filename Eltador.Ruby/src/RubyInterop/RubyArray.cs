/*
 * Copies the elements of a native Ruby array into a managed array of RubyValue. It handles both
 * the form stored inline in the object and the form stored in a separate buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace RubyInterop
{
    internal class RubyArray : NativeStructBase
    {
        private const RubyValue.ObjectFlags EmbedFlag = RubyValue.ObjectFlags.ExtendedIvars;
        private const int EmbedLengthShift = 15;

        public RubyArray(IntPtr pointer) : base(pointer)
        {
        }

        public RubyValue[] GetElements()
        {
            RubyValue.ObjectFlags flags = Flags;
            int length;
            IntPtr elements;
            // When the flag bit is set, the elements sit inline right after the 16-byte header.
            // The length is then packed into two flag bits, so it ranges from 0 to 3.
            if ((flags & EmbedFlag) != 0)
            {
                // The cast binds first, so the int-cast flags are shifted and masked. Flags with
                // bits 15–16 equal to binary 10 give length 2.
                length = (int)(long)flags >> EmbedLengthShift & 3;
                elements = Value + 16;
            }
            else
            {
                // In the buffer form, the length is an int at offset 16 and the element pointer
                // sits at offset 32.
                length = Marshal.ReadInt32(Value, 16);
                elements = Marshal.ReadIntPtr(Value, 32);
            }

            RubyValue[] result = new RubyValue[length];
            for (int i = 0; i < length; i++)
            {
                // Each element is one 8-byte word, read at offset i * 8.
                result[i] = new RubyValue(Marshal.ReadInt64(elements, i * 8));
            }
            return result;
        }
    }
}
