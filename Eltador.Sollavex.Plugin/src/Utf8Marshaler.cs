/*
 * Implements ICustomMarshaler for UTF-8 strings. The instance methods delegate to static helpers
 * that can also be called directly, and native memory made by ToUnmanagedString comes from
 * AllocHGlobal and is released by CleanUpNativeData.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// Converts null-terminated native strings to Unicode .NET Strings and vice versa,
    /// using UTF8 encoding.
    /// </summary>
    public class Utf8Marshaler : ICustomMarshaler
    {
        public object MarshalNativeToManaged(IntPtr nativeData)
        {
            return ToManagedString(nativeData);
        }

        public static string ToManagedString(IntPtr nativeData)
        {
            if (nativeData == IntPtr.Zero)
            {
                return null;
            }

            // Counts bytes up to the first zero byte; for bytes 0x68 0x69 0x00, len ends at 2 and
            // only those two bytes are copied and decoded.
            int len = 0;
            while (Marshal.ReadByte(nativeData, len) != 0)
            {
                ++len;
            }

            var buffer = new byte[len];
            Marshal.Copy(nativeData, buffer, 0, len);

            return Encoding.UTF8.GetString(buffer);
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            return ToUnmanagedString(managedObj);
        }

        public static IntPtr ToUnmanagedString(object managedObj)
        {
            if (managedObj == null)
            {
                return IntPtr.Zero;
            }

            // Any non-null input that is not a string throws instead of being marshaled.
            if (!(managedObj is string managedString))
            {
                throw new MarshalDirectiveException("Utf8Marshaler can only be used on strings");
            }

            var buffer = Encoding.UTF8.GetBytes(managedString);

            // The extra byte holds the zero terminator; the length counts UTF-8 bytes, so a string
            // of one two-byte character needs 3 bytes.
            var nativeData = Marshal.AllocHGlobal(buffer.Length + 1);
            Marshal.Copy(buffer, 0, nativeData, buffer.Length);
            Marshal.WriteByte(nativeData, buffer.Length, 0);

            return nativeData;
        }

        /// <summary>
        /// Frees only non-zero pointers, matching the AllocHGlobal in ToUnmanagedString.
        /// </summary>
        public void CleanUpNativeData(IntPtr nativeData)
        {
            if (nativeData != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(nativeData);
            }
        }

        /// <summary>
        /// There is nothing to release, because the managed side holds only a garbage-collected
        /// string.
        /// </summary>
        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }

        /// <summary>
        /// The cookie is ignored and each call returns a new instance.
        /// </summary>
        public static ICustomMarshaler GetInstance(string cookie)
        {
            return new Utf8Marshaler();
        }
    }
}
