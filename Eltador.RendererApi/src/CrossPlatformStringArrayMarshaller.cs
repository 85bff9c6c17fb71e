/*
 * Converts between managed string arrays and native arrays of string pointers that end with a null
 * pointer. Each element is encoded and decoded by CrossPlatformStringMarshaler.DefaultInstance.
 * CleanUpNativeData frees each element buffer and then the array, walking the same layout that
 * MarshalManagedToNative builds.
 */
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Marshaler for string arrays: a null terminated array of pointers to native strings.
    /// </summary>
    public sealed class CrossPlatformStringArrayMarshaller : ICustomMarshaler
    {
        public static readonly CrossPlatformStringArrayMarshaller DefaultInstance =
            new CrossPlatformStringArrayMarshaller();

        /// <summary>
        /// Builds a null terminated array of pointers, each to a string made by
        /// <see cref="CrossPlatformStringMarshaler"/>.
        /// </summary>
        public IntPtr MarshalManagedToNative(object managedObj)
        {
            if (managedObj == null)
            {
                return IntPtr.Zero;
            }

            if (!(managedObj is string[] strings))
            {
                throw new MarshalDirectiveException(
                    $"{nameof(CrossPlatformStringArrayMarshaller)} can only be used on string arrays");
            }

            // One slot more than the string count holds the closing null pointer; three strings on
            // a 64-bit process take 4 * 8 = 32 bytes.
            IntPtr array = Marshal.AllocHGlobal(IntPtr.Size * (strings.Length + 1));
            for (int i = 0; i < strings.Length; i++)
            {
                // Null elements are sent as empty strings, so no slot before the end is zero and
                // readers and cleanup see every element.
                Marshal.WriteIntPtr(array, i * IntPtr.Size, CrossPlatformStringMarshaler.DefaultInstance.MarshalManagedToNative(strings[i] ?? string.Empty));
            }
            Marshal.WriteIntPtr(array, strings.Length * IntPtr.Size, IntPtr.Zero);
            return array;
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
            {
                return null;
            }

            var strings = new System.Collections.Generic.List<string>();
            // The read offset comes from the list's count, so reading stops at the first zero
            // slot; an array without that terminator would be read past its end.
            for (IntPtr item; (item = Marshal.ReadIntPtr(pNativeData, strings.Count * IntPtr.Size)) != IntPtr.Zero;)
            {
                strings.Add((string)CrossPlatformStringMarshaler.DefaultInstance.MarshalNativeToManaged(item));
            }
            return strings.ToArray();
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData == IntPtr.Zero)
            {
                return;
            }

            // This stops at the same null slot, so only element buffers written before the
            // terminator are freed, and the array itself is freed last.
            for (int i = 0; Marshal.ReadIntPtr(pNativeData, i * IntPtr.Size) is var item && item != IntPtr.Zero; i++)
            {
                Marshal.FreeHGlobal(item);
            }
            Marshal.FreeHGlobal(pNativeData);
        }

        public void CleanUpManagedData(object managedObj)
        {
        }

        public int GetNativeDataSize() => -1;

        /// <summary>
        /// The cookie string is ignored; every call site shares one instance.
        /// </summary>
        public static ICustomMarshaler GetInstance(string c) => DefaultInstance;
    }
}
