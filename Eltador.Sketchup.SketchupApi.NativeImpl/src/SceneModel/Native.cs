/*
 * Declares the managed side of calls into SketchUpAPI.dll. It provides a custom marshaler that
 * passes strings to native code as null-terminated UTF-8, handle wrappers, plain data structs, and
 * enums such as ResultCode and TypedValueType that native calls return or fill. TypedValue ties
 * these together: Create obtains a native handle, its instance methods pass that handle back, and
 * its string conversion borrows a temporary SketchUpString that is released even if a step fails.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace SceneModel
{
     public class Utf8StringMarshaler: ICustomMarshaler
     {
		 public Utf8StringMarshaler() {}

		 public object MarshalNativeToManaged(IntPtr pNativeData)
		 {
			 throw new NotSupportedException();
		 }

		 /// <summary>
		 /// Encodes the string as UTF-8 and copies it into unmanaged memory with one extra zero
		 /// byte, so native code receives a C string. For "héllo", the 6 encoded bytes go into a
		 /// 7-byte block. A null object gives a null pointer, and any non-string object throws.
		 /// </summary>
		 public IntPtr MarshalManagedToNative(object managedObj)
		 {
			 if (null == managedObj) return IntPtr.Zero;
			 string value = managedObj as string;
			 if (null == value) throw new MarshalDirectiveException(string.Format("Can only marshal type {0}", "string"));

			 byte[] buf = Encoding.UTF8.GetBytes(value);
			 IntPtr p = Marshal.AllocHGlobal(buf.Length + 1);
			 Marshal.Copy(buf, 0, p, buf.Length);
			 Marshal.WriteByte(p, buf.Length, 0);
			 return p;
		 }

		 /// <summary>
		 /// Frees the block allocated by MarshalManagedToNative. The null pointer produced for a
		 /// null string is skipped.
		 /// </summary>
		 public void CleanUpNativeData(IntPtr pNativeData)
		 {
			 if(pNativeData!=IntPtr.Zero)
				Marshal.FreeHGlobal(pNativeData);
		 }

		 public void CleanUpManagedData(object managedObj) {}
		 /// <summary>
		 /// Returning -1 tells the interop layer that the native data has no fixed size.
		 /// </summary>
		 public int GetNativeDataSize() { return -1; }
		 /// <summary>
		 /// The cookie is ignored. Each call returns a new instance, which holds no state.
		 /// </summary>
		 public static ICustomMarshaler GetInstance(string cookie)
		 {
			 return new Utf8StringMarshaler();
		 }
    }

	public struct NativeHandle
	{
		// Fields
		private IntPtr ptr;

		// Properties
		public IntPtr Handle { get => ptr; set => ptr = value;}
	}

	public struct TypedValue
	{
		// Fields
		private IntPtr ptr;

		// Properties
		public IntPtr Handle { get => ptr; set => ptr = value;}

		[DllImport("SketchUpAPI.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern ResultCode SUTypedValueCreate(out TypedValue tv);

		[DllImport("SketchUpAPI.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern ResultCode SUTypedValueRelease(ref TypedValue tv);

		[DllImport("SketchUpAPI.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern ResultCode SUTypedValueGetType(TypedValue tv, out TypedValueType type);

		[DllImport("SketchUpAPI.dll", CallingConvention=CallingConvention.Cdecl)]
		static extern ResultCode SUTypedValueGetString(TypedValue tv, ref SketchUpString str);

		public static TypedValue Create()
		{
			TypedValue tv;
			SUTypedValueCreate(out tv);
			return tv;
		}

		public void Release()
		{
			// Passing this by reference lets the native call update this variable's handle.
			// Because TypedValue is a struct, other copies keep their own handle value.
			SUTypedValueRelease(ref this);
		}

		public TypedValueType GetValueType()
		{
			TypedValueType result;
			SUTypedValueGetType(this, out result);
			return result;
		}

		/// <summary>
		/// Creates a temporary SketchUpString, lets native code fill it from the value, and
		/// converts it to a managed string. The finally block releases it whether or not the
		/// conversion throws.
		/// </summary>
		public static explicit operator string(TypedValue typedValue)
		{
			var str = SketchUpString.Create();
			try
			{
				SUTypedValueGetString(typedValue, ref str);
				return str.ToString();
			}
			finally
			{
				str.Release();
			}
		}
	}

	public struct Transformation
	{
		// Fields
		public double    M11, M12, M13, M14,
						 M21, M22, M23, M24,
						 M31, M32, M33, M34,
						 M41, M42, M43, M44;
	}

	public struct PackedFlags
	{
		// Fields
		public int Value;
		/// <summary>
		/// Each bool is marshaled as a single byte instead of the default four-byte Win32 BOOL,
		/// which sets the struct's native layout.
		/// </summary>
		[MarshalAs(UnmanagedType.I1)]
		public bool IsEnabled;
		[MarshalAs(UnmanagedType.I1)]
		public bool IsVisible;
		[MarshalAs(UnmanagedType.I1)]
		public bool IsLocked;
		public long Tag;
	}

	public enum TriState {
		Off = 0,
		On = 1,
		Automatic = 2,
	}

	public enum TypedValueType {
		Unknown = 0,
		Boolean = 1,
		Integer = 2,
		Double = 3,
		String = 4,
		Color = 5,
		Point = 6,
		Vector = 7,
		Entity = 8,
		Array = 9,
		Dictionary = 10,
		Image = 11,
	}

	public enum ResultCode {
		Success = 0,
		GenericError = 1,
		InvalidArgument = 2,
		InvalidInput = 3,
		NullPointer = 4,
		OutOfRange = 5,
		IndexOutOfRange = 6,
		InsufficientSize = 7,
		InvalidObject = 8,
		Unsupported = 9,
		FileNotFound = 10,
		FileWriteFailed = 11,
		NotFound = 12,
		InvalidState = 13,
		Timeout = 14,
	}

	public static class SketchUpNative
	{
		public const string LibraryName = "SketchUpAPI.dll";

		[DllImport("SketchUpAPI.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern void SUInitialize();

		[DllImport("SketchUpAPI.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern void SUTerminate();

		[DllImport("SketchUpAPI.dll", CallingConvention=CallingConvention.Cdecl)]
		public static extern void SUGetAPIVersion(out long major, out long minor);
	}
}
