using System;
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Hands a Guid[] to the host as one block of 16-byte ids (GetToolIdsCallback); the count goes
    /// in its own parameter. The block is freed when the call returns.
    /// </summary>
    public sealed class GuidArrayMarshaler : ICustomMarshaler
    {
        private static readonly int Size = Marshal.SizeOf<Guid>();

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            throw new NotSupportedException();
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            var ids = (Guid[])managedObj;
            IntPtr ptr = Marshal.AllocHGlobal(Math.Max(1, Size * ids.Length));

            for (int index = 0; index < ids.Length; index++)
            {
                Marshal.StructureToPtr(ids[index], ptr + (Size * index), false);
            }

            return ptr;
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
            return -1;
        }

        public static ICustomMarshaler GetInstance(string cookie)
        {
            return new GuidArrayMarshaler();
        }
    }
}
