/*
 * Converts managed string arrays to native, null terminated arrays of UTF-8 string pointers and
 * back, and frees those arrays. It also frees the buffers of the UTF-8 StringBuilder marshaler.
 * The three array methods share one layout: MarshalNativeToManaged and CleanUpNativeData stop at
 * the first zero pointer, which MarshalManagedToNative always writes after the last string.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.RendererApi
{
	public sealed partial class CrossPlatformUTF8StringBuilderMarshaler
	{
		/// <summary>
		/// Forgets the builder of this buffer and frees the buffer once the call is over.
		/// </summary>
		public void CleanUpNativeData(nint pNativeData)
		{
			stringBuilders.TryRemove(pNativeData, out _);
			// The entry is dropped before the free, so a lookup cannot hit the address after it
			// may be reused.
			Marshal.FreeCoTaskMem(pNativeData);
		}
	}

	public sealed partial class CrossPlatformUTF8StringArrayMarshaller
	{
		/// <summary>
		/// Builds a null terminated array of pointers to zero terminated UTF-8 strings.
		/// </summary>
		public nint MarshalManagedToNative(object managedObj)
		{
			if (managedObj is null)
				return IntPtr.Zero;

			if (!(managedObj is string[] strings))
				throw new MarshalDirectiveException(
					$"{nameof(CrossPlatformUTF8StringArrayMarshaller)} can only be used on string arrays");

			// One slot more than there are strings, for the closing zero pointer: three strings in
			// a 64-bit process take 4 × 8 = 32 bytes.
			var array = Marshal.AllocCoTaskMem(IntPtr.Size * (strings.Length + 1));
			for (var i = 0; i < strings.Length; i++)
				Marshal.WriteIntPtr(array, i * IntPtr.Size, MarshalManagedToNativeString(strings[i] ?? string.Empty));
			Marshal.WriteIntPtr(array, strings.Length * IntPtr.Size, IntPtr.Zero);
			return array;
		}

		public object MarshalNativeToManaged(nint pNativeData)
		{
			if (pNativeData == IntPtr.Zero)
				return null;

			var strings = new System.Collections.Generic.List<string>();
			// strings.Count doubles as the slot index, so each read moves one pointer further,
			// stopping at the first zero slot.
			for (nint item; (item = Marshal.ReadIntPtr(pNativeData, strings.Count * IntPtr.Size)) != IntPtr.Zero;)
				strings.Add(Marshal.PtrToStringUTF8(item));
			return strings.ToArray();
		}

		public void CleanUpNativeData(nint pNativeData)
		{
			if (pNativeData == IntPtr.Zero)
				return;

			// Frees each string written by MarshalManagedToNativeString up to the closing zero,
			// then the pointer array itself.
			for (var i = 0; Marshal.ReadIntPtr(pNativeData, i * IntPtr.Size) is var item && item != IntPtr.Zero; i++)
				Marshal.FreeCoTaskMem(item);
			Marshal.FreeCoTaskMem(pNativeData);
		}
	}
}
