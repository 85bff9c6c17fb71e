/*
 * Carries one mode of a toolbar tool across a native boundary. The fields are laid out in
 * declaration order, text values are raw pointers, and the enabled and checked flags are single
 * bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltador.Sollavex.Plugin.Toolbar
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    [Serializable]
    internal struct SollavexToolModeDefinitionMarshalingData
    {
        /// <summary>
        /// The index and mode identifier both travel with the mode, so the receiver can place it by
        /// position or look it up by its Guid.
        /// </summary>
        public readonly int Index;
        public readonly Guid ModeId;
        /// <summary>
        /// An enum field is marshaled as its underlying integral type, so the native declaration
        /// must use a field of the same size.
        /// </summary>
        public readonly Commands.CommandType CommandType;

        public readonly IntPtr HelpText;
        public readonly IntPtr Message;
        public readonly IntPtr Title;
        public readonly IntPtr IconName;

        /// <summary>
        /// These one-byte flags replace bool so that each keeps exactly one byte in the sequential
        /// layout.
        /// </summary>
        public readonly byte IsEnabled;
        public readonly byte IsChecked;

        public SollavexToolModeDefinitionMarshalingData(
            int index,
            Guid modeId,
            Commands.CommandType commandType,
            IntPtr helpText,
            IntPtr message,
            IntPtr title,
            IntPtr iconName,
            byte isEnabled,
            byte isChecked)
        {
            Index = index;
            ModeId = modeId;
            CommandType = commandType;
            HelpText = helpText;
            Message = message;
            Title = title;
            IconName = iconName;
            IsEnabled = isEnabled;
            IsChecked = isChecked;
        }
    }
}
