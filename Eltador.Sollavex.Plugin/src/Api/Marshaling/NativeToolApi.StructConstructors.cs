using System;

using Eltador.Marshaling;
using Eltador.Sollavex.Plugin.Commands;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;
/// <summary>
/// Helper class for tool callbacks
/// </summary>
public static partial class NativeToolApi
{
    /// <summary>
    /// The tool mode struct
    /// </summary>
    public readonly partial struct ToolMode
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="modes">the modes of a given tool</param>
        public ToolMode(int index, Guid modeId, CommandType commandType, ManagedSpan<char> message, ManagedSpan<char> title, ManagedSpan<char> iconName, ManagedSpan<char> helpText, Bool isEnabled, Bool isChecked, ManagedSpan<ManagedSpan<char>> dropDownMenuItems, ulong dropDownMenuSelection)
        {
            // The constructor assigns every field because a readonly struct can only set them
            // here; the assignment order does not matter.
            Index = index;
            ModeId = modeId;
            CommandType = commandType;
            HelpText = helpText;
            Message = message;
            Title = title;
            IconName = iconName;
            IsEnabled = isEnabled;
            IsChecked = isChecked;
            // The drop-down selection is a ulong, while items are a nested span of character
            // spans, one span per menu entry.
            DropDownMenuItems = dropDownMenuItems;
            DropDownMenuSelection = dropDownMenuSelection;
        }
    }

    /// <summary>
    /// The tool struct
    /// </summary>
    public readonly partial struct Tool
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Tool(Guid id, Bool hasModes, ManagedSpan<char> universalName, ManagedSpan<char> message, ManagedSpan<char> title, ManagedSpan<char> iconName, ManagedSpan<char> helpText)
        {
            Id = id;
            // HasModes tells the host whether to query this tool's modes through the GetToolModes
            // callback.
            HasModes = hasModes;
            Message = message;
            Title = title;
            UniversalName = universalName;
            HelpText = helpText;
            IconName = iconName;
        }
    }

    /// <summary>
    /// Struct that holds all the tools callbacks
    /// </summary>
    public readonly partial struct ToolCallbacks
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ToolCallbacks(GetTools getTools, GetToolModes getToolModes, OnToolModeExecute onToolModeExecute, OnToolExecute onToolExecute)
        {
            // All four callbacks are stored together so the host receives one struct holding every
            // tool entry point; each delegate must stay referenced for as long as native code may
            // call it.
            this.GetTools = getTools;
            this.GetToolModes = getToolModes;
            this.OnToolModeExecute = onToolModeExecute;
            this.OnToolExecute = onToolExecute;
        }
    }

}
