/*
 * Converts a ToolbarCommand into a block of unmanaged memory holding a
 * SollavexToolDefinitionMarshalingData, working in one direction only. MarshalManagedToNative
 * casts its argument and calls MarshalCommand. MarshalCommand turns each text field into a pointer
 * through StringPointerHelper, allocates the struct with AllocHGlobal and copies it in.
 * CleanUpNativeData later releases that block with FreeHGlobal.
 */
using System;
using System.Runtime.InteropServices;
using Eltador.Sollavex.Plugin.Toolbar;

namespace MaterialConversion
{
    public sealed class ToolDefinitionMarshaler : ICustomMarshaler
    {
        private static readonly Int32 NativeSize = Marshal.SizeOf<SollavexToolDefinitionMarshalingData>();

        /// <summary>
        /// Native data is never turned back into a ToolbarCommand.
        /// </summary>
        public Object MarshalNativeToManaged(IntPtr pNativeData)
        {
            throw new NotSupportedException();
        }

        public IntPtr MarshalManagedToNative(Object managedObj) =>
            this.MarshalCommand((ToolbarCommand)managedObj);

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            if (pNativeData != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(pNativeData);
            }
        }

        public void CleanUpManagedData(Object managedObj)
        {
        }

        /// <summary>
        /// Returns -1, the value that marks the managed side as a reference type, here
        /// ToolbarCommand.
        /// </summary>
        public Int32 GetNativeDataSize() => -1;

        /// <summary>
        /// Ignores the cookie and returns a new marshaler on each call; the marshaler holds no
        /// per-instance state.
        /// </summary>
        public static ICustomMarshaler GetInstance(String cookie) => new ToolDefinitionMarshaler();

        internal IntPtr MarshalCommand(ToolbarCommand toolbarCommand)
        {
            // The Message slot is filled from FixedHelpText, while HelpText fills its own slot.
            // HasModes is sent as a single byte.
            var bt = new SollavexToolDefinitionMarshalingData(
                toolbarCommand.Command.Id,
                BoolToByte(toolbarCommand.HasModes),
                StringPointerHelper.StringToPointer(toolbarCommand.Command.FixedHelpText),
                StringPointerHelper.StringToPointer(toolbarCommand.Command.Title),
                StringPointerHelper.StringToPointer(toolbarCommand.Command.UniversalName),
                StringPointerHelper.StringToPointer(toolbarCommand.Command.HelpText),
                StringPointerHelper.StringToPointer(toolbarCommand.Command.IconName));

            var x = Marshal.AllocHGlobal(NativeSize);
            Marshal.StructureToPtr(bt, x, true);
            return x;
        }

        internal static Byte BoolToByte(Boolean value) => (Byte)(value ? 1 : 0);
    }
}
