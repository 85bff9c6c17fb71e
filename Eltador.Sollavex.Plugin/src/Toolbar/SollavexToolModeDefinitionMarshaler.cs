/*
 * A custom marshaler that turns an array of mode definitions into one unmanaged block of
 * fixed-size structures, one per mode. Each structure carries the index, command id, command type,
 * four UTF-8 strings and the enabled and checked flags as bytes. Only the managed-to-native
 * direction is supported. The block comes from AllocHGlobal and is released as a whole in
 * CleanUpNativeData. GetInstance returns a new marshaler for every cookie.
 */
using System;
using System.Runtime.InteropServices;
using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin.Toolbar
{
    public sealed class SollavexToolModeDefinitionMarshaler : ICustomMarshaler
    {
        /// <summary>
        /// Computed once from the marshaling struct layout and used as the stride between elements.
        /// </summary>
        private static readonly int Size = Marshal.SizeOf<SollavexToolModeDefinitionMarshalingData>();

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            throw new NotSupportedException();
        }

        public IntPtr MarshalManagedToNative(object managedObj)
        {
            return MarshalManagedToNative((SollavexToolModeDefinition[])managedObj);
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            // A zero pointer is skipped, so cleanup after a failed or empty marshal does not free
            // anything.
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
            // Reports no fixed native size, because the block length depends on the array length.
            return -1;
        }

        public static ICustomMarshaler GetInstance(string cookie)
        {
            return new SollavexToolModeDefinitionMarshaler();
        }

        private static IntPtr MarshalManagedToNative(SollavexToolModeDefinition[] array)
        {
            // One contiguous block for every element. If Size were 48, two modes would take 96
            // bytes, with mode 1 written at ptr + 48.
            IntPtr ptr = Marshal.AllocHGlobal(Size * array.Length);

            for (int index = 0; index < array.Length; index++)
            {
                SollavexToolModeDefinition modeDef = array[index];
                // Each element is written at its own offset, in the same order as the managed
                // array, so native code can index it by position.
                Marshal.StructureToPtr(new SollavexToolModeDefinitionMarshalingData(
                                           modeDef.Index, 
                                           modeDef.Command.Id, 
                                           modeDef.Command.CommandType, 
                                           Utf8Marshaler.ToUnmanagedString(modeDef.Command.HelpText), 
                                           Utf8Marshaler.ToUnmanagedString(modeDef.Command.FixedHelpText), 
                                           Utf8Marshaler.ToUnmanagedString(modeDef.Command.Title), 
                                           Utf8Marshaler.ToUnmanagedString(modeDef.Command.IconName), 
                                           SollavexToolDefinitionMarshaler.BoolToByte(modeDef.Command.IsEnabled), 
                                           SollavexToolDefinitionMarshaler.BoolToByte(modeDef.Command.IsChecked)), 
                                                        ptr + (Size * index), true);
            }

            return ptr;
        }
    }
}
