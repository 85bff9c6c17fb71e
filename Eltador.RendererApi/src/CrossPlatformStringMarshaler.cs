/*
 * Custom marshaler that sends strings to native code as null-terminated wide text: UTF-32 in an
 * AllocHGlobal buffer on macOS, and UTF-16 through Marshal.StringToHGlobalUni elsewhere. Reading
 * back mirrors this, scanning 4-byte units up to a zero on macOS and using Marshal.PtrToStringUni
 * otherwise. Both kinds of native buffer come from the global heap, so CleanUpNativeData frees
 * them the same way.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Eltador.RendererApi
{
    public sealed class CrossPlatformStringMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// GetInstance returns this instance whatever cookie it is given; the instance holds no
        /// state.
        /// </summary>
        public static CrossPlatformStringMarshaler DefaultInstance = new CrossPlatformStringMarshaler();

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null)
            {
                return IntPtr.Zero;
            }

            if (!(managedObj is string s))
            {
                throw new MarshalDirectiveException(
                    $"{nameof(CrossPlatformStringMarshaler)} can only be used on strings");
            }

            if (OperatingSystem.IsMacOS())
            {
                int charSize = 4;
                // One 4-byte unit per UTF-16 char is enough, since a surrogate pair encodes to a
                // single UTF-32 unit. For example, "hi" needs 8 bytes plus 4 for the terminator.
                int length = s.Length * charSize;
                IntPtr ptr = Marshal.AllocHGlobal(length + charSize);
                unsafe
                {
                    int usedLength = Encoding.UTF32.GetBytes(s, new Span<byte>(ptr.ToPointer(), length));
                    // A zero unit placed right after the encoded bytes marks the end for native
                    // readers.
                    Marshal.WriteInt32(ptr, usedLength, 0);
                }

                return ptr;
            }

            return Marshal.StringToHGlobalUni(s);
        }

        public object MarshalNativeToManaged(IntPtr nativeData)
        {
            // Note: This function should only be used as a last resort
            // It requires an exact marshalling of the memory buffer (IntPtr.Zero termination)
            // which is not always possible
            if (OperatingSystem.IsMacOS())
            {
                if (nativeData == IntPtr.Zero)
                {
                    // The default for object is null, which matches the null-input path.
                    return default;
                }

                int strLength = 0;
                // Length is counted in 4-byte units, so the byte count passed to GetString is
                // strLength * 4.
                while (Marshal.ReadInt32(nativeData, strLength * 4) != 0)
                {
                    strLength++;
                }

                unsafe
                {
                    return Encoding.UTF32.GetString((byte*)nativeData.ToPointer(), strLength * 4);
                }
            }

            return Marshal.PtrToStringUni(nativeData);
        }

        /// <summary>
        /// Frees the buffer made by MarshalManagedToNative once the call is over.
        /// </summary>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            Marshal.FreeHGlobal(pNativeData);
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize() => -1;

        public static ICustomMarshaler GetInstance(string c)
        {
            return DefaultInstance;
        }
    }
}
