/*
 * Custom marshaler that works only from managed to native: it copies a Guid array into one
 * contiguous block from AllocHGlobal and frees that block in CleanUpNativeData. A null array
 * becomes IntPtr.Zero, which cleanup skips.
 */
using System;
using System.Runtime.InteropServices;

namespace MaterialConversion;

public sealed class GuidArrayMarshaler : ICustomMarshaler
{
	private static readonly int GuidSize = Marshal.SizeOf<Guid>();

	public object MarshalNativeToManaged(IntPtr pNativeData)
	{
		throw new NotSupportedException();
	}

	public IntPtr MarshalManagedToNative(object managedObj)
	{
		return MarshalGuidArray((Guid[])managedObj);
	}

	public void CleanUpNativeData(IntPtr pNativeData)
	{
		if (pNativeData != IntPtr.Zero)
		{
			Marshal.FreeHGlobal(pNativeData);
		}
	}

	public void CleanUpManagedData(object managedObj)
	{
	}

	public int GetNativeDataSize()
	{
		// A value of -1 tells the interop layer this is not a fixed-size value type.
		return -1;
	}

	public static ICustomMarshaler GetInstance(string cookie)
	{
		return new GuidArrayMarshaler();
	}

	internal IntPtr MarshalGuidArray(Guid[] guids)
	{
		if (guids == null)
		{
			return IntPtr.Zero;
		}
		// Guid is 16 bytes, so three Guids take 48 bytes, written at offsets 0, 16 and 32.
		IntPtr intPtr = Marshal.AllocHGlobal(GuidSize * guids.Length);
		for (int i = 0; i < guids.Length; i++)
		{
			Marshal.StructureToPtr(guids[i], IntPtr.Add(intPtr, GuidSize * i), fDeleteOld: true);
		}
		return intPtr;
	}
}
