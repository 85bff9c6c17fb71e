/*
 * Turns a Ruby string VALUE into a .NET string. The flags from the base class choose where the
 * bytes are: either a length and data pointer read from the object, or a run of bytes held inside
 * the object itself. The selected bytes are copied out and decoded as UTF-8.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RubyInterop
{
    /// <summary>
    /// Wraps over VALUE which is something like a pointer to an external value introduced by Ruby.
    /// </summary>
    internal class NativeStringObject : NativeStructBase
    {
        private const RubyValue.ObjectFlags NotEmbeddedFlag
            = RubyValue.ObjectFlags.ExtendedIvars;

        private const RubyValue.ObjectFlags ReservedFlags =
            RubyValue.ObjectFlags.Finalizer |
            RubyValue.ObjectFlags.Shared |
            RubyValue.ObjectFlags.Exivar |
            RubyValue.ObjectFlags.Embedded |
            RubyValue.ObjectFlags.Flagged;

        private const int EmbeddedLengthShift = 14;


        public NativeStringObject(
            IntPtr value)
            : base(value)
        {
        }

        public string ReadString()
        {
            RubyValue.ObjectFlags flags = Flags;

            int len;

            IntPtr ptr;

            // When NotEmbeddedFlag is set, the length and data pointer come from fields of the
            // object; otherwise the bytes are inside it.
            if ((flags & NotEmbeddedFlag)
                != 0)
            {
                len = Marshal.ReadInt32(Value, 16);

                ptr = Marshal.ReadIntPtr(Value, 24);
            }
            else
            {
                // The length is bits 14 to 18 of the flags, so it ranges from 0 to 31; for
                // example, flags 0x14000 shifted right by 14 give 5, and the mask keeps 5.
                len = (int)((long)flags
                            >> EmbeddedLengthShift)
                      & 0x1F;

                // Inline bytes begin 16 bytes past Value.
                ptr = Value + 16;
            }

            var buffer = new byte[len];

            // A zero length copies nothing and yields an empty string.
            Marshal.Copy(ptr, buffer, 0, len);

            return Encoding.UTF8.GetString(buffer);
        }
    }
}
