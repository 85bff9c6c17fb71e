/*
 * Reads the elements of a Ruby array directly from its object memory, handling both layouts the
 * flags select: elements embedded in the object or held in a separate buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.Ruby
{
    internal class RArray : RBasic
    {
        private const RubyValue.Flags EMBED_FLAG = RubyValue.Flags.USER1;
        private const RubyValue.Flags EMBED_LEN_MASK = RubyValue.Flags.USER3 | RubyValue.Flags.USER4;
        private const int EMBED_LEN_SHIFT = 15;

        public RArray(IntPtr value) : base(value)
        {
        }

        public RubyValue[] ExtractArray()
        {
            var flags = Flags;

            int length;
            IntPtr ptr;
            // With the embed flag set, the length is packed into the flag bits under
            // EMBED_LEN_MASK, and elements start at offset 16, right after the flags and class
            // words RBasic reads. Otherwise, a 32-bit length sits at offset 16 and the element
            // pointer at offset 32.
            if ((flags & EMBED_FLAG) != 0)
            {
                // For example, if the shifted mask is 3 and the two length bits hold binary 10,
                // the length is 2.
                length = (((int) flags) >> EMBED_LEN_SHIFT) & ((int) EMBED_LEN_MASK >> EMBED_LEN_SHIFT);
                ptr = Value + 16;
            }
            else
            {
                length = Marshal.ReadInt32(Value, 16);
                ptr = Marshal.ReadIntPtr(Value, 32);
            }

            var result = new RubyValue[length];
            for (var i = 0; i < length; i++)
            {
                // Each element is read as one 8-byte value, so the code relies on 64-bit Ruby
                // values.
                result[i] = new RubyValue(Marshal.ReadInt64(ptr, i * 8));
            }
            return result;
        }
    }
}
