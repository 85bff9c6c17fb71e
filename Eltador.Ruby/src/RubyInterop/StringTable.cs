/*
 * Loads a byte table from one of this assembly's manifest resources, whose name is stored
 * Base64-encoded, decodes it through PayloadDecoder, and serves length-prefixed strings from it by
 * byte offset. The static constructor fills EmbeddedData before ReadEmbeddedString first reads it.
 */
using System;
using System.Reflection;
using System.Text;

namespace RubyInterop {
    class StringTable {
        internal static readonly byte[] EmbeddedData;
        
        static StringTable() {
            if (EmbeddedData == null) {
                var resourceName = "RW5zY2FwZS5SdWJ5QXBpJA==";
                var bytes = Convert.FromBase64String(resourceName);
                resourceName = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                EmbeddedData = PayloadDecoder.DecodeWithFallback(97, stream);
            }
        }

        /// <summary>
        /// The index is the byte offset of a length prefix: a clear top bit means one byte (0–127),
        /// top bits 10 mean two bytes with 14 length bits, and 11 means four bytes with 30; e.g.
        /// 0x81 0x02 gives length 258 and skips 2 bytes. The length counts bytes of UTF-16 text,
        /// and the result is interned.
        /// </summary>
        internal static string ReadEmbeddedString(int index) {
            int length = 0;

            if ((EmbeddedData[index] & 0x80) == 0) {
                length = EmbeddedData[index];
                index += 1;
            } else if ((EmbeddedData[index] & 0x40) == 0) {
                length = (EmbeddedData[index] & 0x7F) << 8;
                length |= EmbeddedData[index + 1];
                index += 2;
            } else {
                length = (EmbeddedData[index] & 0x3F) << 0x18;
                length |= EmbeddedData[index + 1] << 0x10;
                length |= EmbeddedData[index + 2] << 8;
                length |= EmbeddedData[index + 3];
                index += 4;
            }

            if (length < 1) {
                return string.Empty;
            }

            var text = Encoding.Unicode.GetString(EmbeddedData, index, length);
            return String.Intern(text);
        }
    }
}
