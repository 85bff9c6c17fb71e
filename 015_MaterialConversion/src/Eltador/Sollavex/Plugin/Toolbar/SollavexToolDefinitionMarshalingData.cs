/*
 * Holds one tool definition in the field order the native side reads. ToolDefinitionMarshaler
 * fills it and copies it into unmanaged memory.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Toolbar
{
    /// <summary>
    /// Sequential layout makes the declaration order the native layout, so reordering, adding or
    /// retyping fields changes what the native side reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential), Serializable]
    internal struct SollavexToolDefinitionMarshalingData
    {
        public readonly Guid Id;
        /// <summary>
        /// Set to 1 for true and 0 for false by ToolDefinitionMarshaler.BoolToByte.
        /// </summary>
        public readonly byte HasModes;
        public readonly IntPtr Message;
        public readonly IntPtr Title;
        public readonly IntPtr UniversalName;
        public readonly IntPtr HelpText;
        public readonly IntPtr IconName;

        public SollavexToolDefinitionMarshalingData(Guid id, byte hasModes, IntPtr message, IntPtr title, IntPtr universalName,
            IntPtr helpText, IntPtr iconName)
        {
            Id = id;
            HasModes = hasModes;
            Message = message;
            Title = title;
            UniversalName = universalName;
            HelpText = helpText;
            IconName = iconName;
        }
    }
}
