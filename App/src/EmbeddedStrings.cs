/*
 * Loads one manifest resource in the static constructor and decodes it into a byte array.
 * GetString then reads length-prefixed UTF-16 strings from that array at a given byte offset and
 * interns each result.
 */
using System;
using System.Reflection;
using System.Text;

namespace App
{
    internal class EmbeddedStrings
    {
        internal static readonly Byte[] ResourceBytes;
        static EmbeddedStrings()
        {
            if (ResourceBytes == null)
            {
                var resourceName = "RW5zY2FwZS5SZXZpdC5QbHVnaW4k";
                var nameBytes = System.Convert.FromBase64String(resourceName);
                resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
                var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                ResourceBytes = EmbeddedResourceReader.DecodeWithFallback(97, stream);
            }
        }

        internal static string GetString(int offset)
        {
            Int32  length;
            // If the top bit is clear, one byte holds a length of 0 to 127.
            if ((ResourceBytes[offset] & 0x80) == 0)
            {
                length = ResourceBytes[offset];
                offset++;
            }
            else
            if ((ResourceBytes[offset] & 0x40) == 0)
            {
                length = (ResourceBytes[offset] & ~0x80) <<  8;
                length |= ResourceBytes[offset + 1];
                offset += 2;
            }
            else
            {
                length = (ResourceBytes[offset] & ~0xC0) << 24;
                length |= ResourceBytes[offset + 1] << 16;
                length |= ResourceBytes[offset + 2] <<  8;
                length |= ResourceBytes[offset + 3];
                offset += 4;
            }
            if (length < 1)
            {
                return String.Empty;
            }
            // The length counts bytes, not characters, so 260 bytes decode to 130 UTF-16
            // characters.
            String value = Encoding.Unicode.GetString(ResourceBytes, offset, length);
            // Interning makes repeated reads of the same offset return one shared instance.
            return String.Intern(value);
        }
    }
}
