using System;
using System.Collections.Concurrent;
using System.Text;
using System.Runtime.InteropServices;


namespace Eltador.RendererApi
{
	/// <summary>
	/// Custom marshaler intended to replace <see cref="UnmanagedType.LPUTF8Str"/>.
	/// </summary>
	public sealed partial class CrossPlatformUTF8StringBuilderMarshaler : ICustomMarshaler
	{

		public static readonly CrossPlatformUTF8StringBuilderMarshaler DefaultInstance = new CrossPlatformUTF8StringBuilderMarshaler();

		/// <summary>
		/// This map is concurrent because GetInstance hands every caller the same single instance.
		/// </summary>
		private readonly ConcurrentDictionary<nint, StringBuilder> stringBuilders = new ConcurrentDictionary<nint, StringBuilder>();

		public unsafe nint MarshalManagedToNative(object managedObj)
		{
			if (managedObj is null)
				return IntPtr.Zero;

			if (!(managedObj is StringBuilder stringBuilder))
				throw new MarshalDirectiveException(
					$"{nameof(CrossPlatformUTF8StringBuilderMarshaler)} can only be used on {nameof(StringBuilder)}");

			var str = stringBuilder.ToString();
			// The buffer gets the larger of Capacity and the encoded length plus a terminator, so
			// native code may write up to Capacity bytes. For example, "abc" with capacity 16
			// allocates 16 bytes.
			var byteCount = Math.Max(stringBuilder.Capacity, checked(Encoding.UTF8.GetByteCount(str) + 1));
			// Need extra 1 byte for null terminator
			var ptr = Marshal.AllocCoTaskMem(byteCount);
			var byteSpan = new Span<byte>((void*)ptr, byteCount);
			var realByteCount = Encoding.UTF8.GetBytes(str, byteSpan);
			byteSpan[realByteCount] = 0; // Write null terminator
			// The builder is remembered by pointer so MarshalNativeToManaged can refill that same
			// instance.
			stringBuilders[ptr] = stringBuilder;

			return ptr;
		}

		public unsafe object MarshalNativeToManaged(nint nativeData)
		{
			// A null pointer maps back to null.
			if (nativeData == IntPtr.Zero)
				return null;

			// No way to directly compute string length from the encoding (which might actually
			// be multibyte anyway), so user `nativeData` as container until we reach the null terminator 
			int nativeLength = 0; // index of null terminator
			// charStep is 1, so nativeLength counts bytes, not characters.
			int charStep = /*UTF-8=>1 byte each + null terminator*/ 1;
			var encoding = Encoding.UTF8;
			// Native data must be zero-terminated, because scanning stops only at the first zero
			// byte.
			while (Marshal.ReadByte(nativeData, nativeLength * charStep) != 0)
				nativeLength++;

			var str = encoding.GetString((byte*)nativeData, nativeLength * charStep);
			// Only pointers produced by MarshalManagedToNative map back to a caller's builder. Any
			// other pointer gets a new StringBuilder.
			if (stringBuilders.TryGetValue(nativeData, out var sb))
			{
				sb.Clear();
				sb.Append(str);
				return sb;
			}
			return new StringBuilder(str);
		}

		public void CleanUpManagedData(object managedObj)
		{
			// GC handles that
		}

		public int GetNativeDataSize()
		{
			return -1; // Dynamic data size, according to the helptext
		}

		public static ICustomMarshaler GetInstance(string cookie)
		{
			// The cookie is ignored, so all call sites share one instance and one builder map.
			return DefaultInstance;
		}
	}

	/// <summary>
	/// Custom marshaler intended to replace <see cref="UnmanagedType.LPArray"/>.
	/// </summary>
	public sealed partial class CrossPlatformUTF8StringArrayMarshaller : ICustomMarshaler
	{
		public static readonly CrossPlatformUTF8StringArrayMarshaller DefaultInstance = new CrossPlatformUTF8StringArrayMarshaller();

		public unsafe nint MarshalManagedToNativeString(object managedObj)
		{
			if (managedObj is null)
				return IntPtr.Zero;

			if (!(managedObj is string str))
				throw new MarshalDirectiveException(
					$"{nameof(CrossPlatformUTF8StringArrayMarshaller)} can only be used on string arrays");


			// Need extra 1 byte for null terminator
			var ptr = Marshal.AllocCoTaskMem(checked(Encoding.UTF8.GetByteCount(str) + 1));
			// For example, "ä" encodes to 2 bytes, so 3 bytes are allocated, with the last one
			// holding the terminator.
			var span = new Span<byte>((void*)ptr, checked(Encoding.UTF8.GetByteCount(str) + 1));
			var realByteCount = Encoding.UTF8.GetBytes(str, span);
			span[realByteCount] = 0; // Write null terminator

			return ptr;
		}


		public void CleanUpManagedData(object managedObj)
		{
			// GC handles that
		}

		public int GetNativeDataSize()
		{
			return -1; // Dynamic data size, according to the helptext
		}

		public static ICustomMarshaler GetInstance(string cookie)
		{
			return DefaultInstance;
		}
	}
}
