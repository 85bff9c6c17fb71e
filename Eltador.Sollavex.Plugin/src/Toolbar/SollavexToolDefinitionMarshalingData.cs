/*
 * Carries one toolbar tool definition across a native boundary. The fields are laid out in
 * declaration order, and each text value is passed as a raw pointer that the struct copies but
 * never allocates or releases.
 */
using Eltador.Localization;
using System;
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Toolbar
{
    /// <summary>
    /// Sequential layout fixes the field order, so the native struct must declare its fields in
    /// this same order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    [Serializable]
    internal struct SollavexToolDefinitionMarshalingData
    {
        public readonly Guid Id;

        /// <summary>
        /// This is a byte rather than a bool so that it takes exactly one byte in the layout, since
        /// the default marshaler maps bool to four bytes.
        /// </summary>
        public readonly byte HasModes;

        public readonly IntPtr Message;
        public readonly IntPtr Title;
        public readonly IntPtr UniversalName;

        public readonly IntPtr HelpText;
        public readonly IntPtr IconName;

        public SollavexToolDefinitionMarshalingData(
            Guid id,
            byte hasModes,
            IntPtr message,
            IntPtr title,
            IntPtr universalName,
            IntPtr helpText,
            IntPtr iconName)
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
