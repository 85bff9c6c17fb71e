/*
 * Loads an embedded resource once, decrypts it into one byte array, and reads length-prefixed
 * UTF-16 strings from it by byte offset. Callers such as MaterialParameter pass fixed offsets.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Reflection;
using System.IO;

namespace RendererInterop
{
    class StringTable
    {
        static StringTable()
        {
            if (Data == null)
            {
                string resourceName = @"RW5zY2FwZS5SZW5kZXJlckFwaSQ=";
                byte[] bytes = Convert.FromBase64String(resourceName);
                resourceName = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                
                Data = ResourceDecryptor.Decrypt(97L, stream);
            }
        }

        // At the first access the resource will be loaded into this byte array.
        internal static readonly byte[] Data;
        internal static string ReadString(int index)
        {
            int length = 0;
            
            // Prefix sizes: a clear top bit gives a one-byte length up to 127, top bits 10 give a
            // 14-bit length over two bytes, and top bits 11 give a 30-bit length over four bytes.
            // Example: 0x81 0x02 gives 258.
            if ((Data[index] & 128) == 0)
            {
                length = Data[index];
                index++;
            }
            else if ((Data[index] & 64) == 0)
            {
                length = (Data[index] & ~128) << 8;
                length |= Data[index + 1];
                index += 2;
            }
            else
            {
                length = (Data[index] & ~192) << 24;
                length |= Data[index + 1] << 16;
                length |= Data[index + 2] << 8;
                length |= Data[index + 3];
                index += 4;
            }

            if (length < 1)
            {
                return string.Empty;
            }

            // The length counts bytes, so 258 bytes yield 129 UTF-16 characters. Interning lets
            // repeated reads of one offset share a single string.
            string text = Encoding.Unicode.GetString(Data, index, length);

            return string.Intern(text);
        }
    }
}
