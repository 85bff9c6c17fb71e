/*
 * Custom marshaler that passes a StringBuilder to native code as a null-terminated wide-character
 * buffer, UTF-32 on macOS and UTF-16 elsewhere, and copies the native text back into the same
 * builder. MarshalManagedToNative allocates the buffer and records the buffer-to-builder pair in a
 * shared dictionary. MarshalNativeToManaged decodes the buffer and refills that builder if the
 * entry still exists. CleanUpNativeData drops the entry and frees the buffer, so it must come
 * after the read-back.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;

namespace Eltador.RendererApi
{
    public sealed class CrossPlatformStringBuilderMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// GetInstance hands out this one instance for every cookie, so all marshalling calls share
        /// one dictionary.
        /// </summary>
        public static readonly CrossPlatformStringBuilderMarshaler DefaultInstance =
            new CrossPlatformStringBuilderMarshaler();

        /// <summary>
        /// Maps each live native buffer to the builder it came from; it is concurrent because the
        /// shared instance can be used from several threads at once.
        /// </summary>
        private readonly ConcurrentDictionary<IntPtr, StringBuilder> stringBuilders =
            new ConcurrentDictionary<IntPtr, StringBuilder>();

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null)
            {
                return IntPtr.Zero;
            }

            if (!(managedObj is StringBuilder sb))
            {
                throw new MarshalDirectiveException(
                    $"{nameof(CrossPlatformStringBuilderMarshaler)} can only be used on StringBuilder");
            }

            int charSize;
            Encoding encoding;
            if (!OperatingSystem.IsMacOS())
            {
                // Win / Linux are UTF-16
                encoding = Encoding.Unicode;
                charSize = 2;
            }
            else
            {
                // MacOS is UTF-32
                encoding = Encoding.UTF32;
                charSize = 4;
            }

            // The size comes from Capacity rather than Length, so native code can write up to
            // Capacity characters. Since Capacity is at least Length, the encoded text always
            // fits, because a surrogate pair becomes one 4-byte UTF-32 unit. Example: Capacity 16
            // on Windows gives 32 bytes.
            int length = sb.Capacity * charSize;
            // Four extra bytes hold the zero terminator written after the text.
            IntPtr ptr = Marshal.AllocHGlobal(length + 4);
            unsafe
            {
                int usedLength = encoding.GetBytes(sb.ToString(), new Span<byte>(ptr.ToPointer(), length));
                // Writes a 32-bit zero right after the encoded bytes, which ends the string for
                // both 2-byte and 4-byte scanners.
                Marshal.WriteInt32(ptr, usedLength, 0);
            }

            // Indexer assignment overwrites any old entry if AllocHGlobal returns an address it
            // used before.
            stringBuilders[ptr] = sb;

            return ptr;
        }

        public object MarshalNativeToManaged(IntPtr nativeData)
        {
            // Note: This function should only be used as a last resort
            // It requires an exact marshalling of the memory buffer (IntPtr.Zero termination)
            // which is not always possible
            if (nativeData == IntPtr.Zero)
            {
                return null;
            }

            int strLength = 0;

            // mac use wchar_32 aka UTF32
            int charSize = 2;
            Encoding encoding = Encoding.Unicode;
            if (!OperatingSystem.IsMacOS())
            {
                // Counts 16-bit units until a zero unit. For example, "ab" is 61 00 62 00 00 00,
                // giving strLength 2 and 4 bytes to decode.
                while (Marshal.ReadInt16(nativeData, strLength * charSize) != 0)
                {
                    strLength++;
                }
            }
            else
            {
                charSize = 4;
                encoding = Encoding.UTF32;
                while (Marshal.ReadInt32(nativeData, strLength * charSize) != 0)
                {
                    strLength++;
                }
            }

            string managedStr;
            unsafe
            {
                managedStr = encoding.GetString((byte*)nativeData.ToPointer(), strLength * charSize);
            }

            // When the buffer came from MarshalManagedToNative, the original builder is refilled
            // in place so the caller sees the native output in its own object; otherwise a new
            // builder is returned.
            if (stringBuilders.TryGetValue(nativeData, out var stringBuilder))
            {
                stringBuilder.Clear();
                stringBuilder.Append(managedStr);
                return stringBuilder;
            }

            return new StringBuilder(managedStr);
        }

        /// <summary>
        /// Forgets the builder of this buffer and frees the buffer once the call is over.
        /// </summary>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            // Removing the entry before freeing keeps a reused address from mapping to the old
            // builder.
            stringBuilders.TryRemove(pNativeData, out _);
            Marshal.FreeHGlobal(pNativeData);
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        /// <summary>
        /// A value of -1 tells the runtime the native data has no fixed size.
        /// </summary>
        public int GetNativeDataSize() => -1;

        public static ICustomMarshaler GetInstance(string c)
        {
            return DefaultInstance;
        }
    }
}
