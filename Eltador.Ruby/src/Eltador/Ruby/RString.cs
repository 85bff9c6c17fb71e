/*
 * Copies a Ruby string's bytes out of its object memory and decodes them as UTF-8, handling both
 * the embedded and the separate-buffer layout chosen by the NOEMBED flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Eltador.Ruby
{
    internal class RString : RBasic
    {
        private const RubyValue.Flags NOEMBED = RubyValue.Flags.USER1;
        private const RubyValue.Flags EMBED_LEN_MASK = RubyValue.Flags.USER2 | RubyValue.Flags.USER3 | RubyValue.Flags.USER4 | RubyValue.Flags.USER5 | RubyValue.Flags.USER6;
        private const int EMBED_LEN_SHIFT = 14;

        public RString(IntPtr value) : base(value)
        {
        }

        public byte[] ExtractRawBytes()
        {
            var flags = Flags;

            int length;
            IntPtr ptr;
            // With NOEMBED set, a 32-bit length lies at offset 16 and the byte pointer at offset
            // 24. Otherwise, the length is packed into the flags, shifted right by 14 under
            // EMBED_LEN_MASK, and the bytes start at offset 16.
            if ((flags & NOEMBED) != 0)
            {
                length = Marshal.ReadInt32(Value, 16);
                ptr = Marshal.ReadIntPtr(Value, 24);
            }
            else
            {
                length = (((int)flags) >> EMBED_LEN_SHIFT) & ((int)EMBED_LEN_MASK >> EMBED_LEN_SHIFT);
                ptr = Value + 16;
            }
            var result = new byte[length];
            Marshal.Copy(ptr, result, 0, length);
            return result;
        }

        public string ExtractString()
        {
            // Decoding is always UTF-8, whatever encoding the Ruby string carries; invalid
            // sequences become replacement characters.
            return Encoding.UTF8.GetString(ExtractRawBytes());
        }
    }
}
