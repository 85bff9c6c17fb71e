/*
 * Converts tool and tool-mode models into native structs by wrapping each string in a UTF-16
 * ManagedSpan. It also defines the execution-event payload and the callback delegates that native
 * code invokes. RefreshTool passes a single tool id to native code.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Eltador.Sollavex.Plugin.Commands;
using Eltador.Sollavex.Plugin.Models;
using ScriptApi = Eltador.Sollavex.Plugin.Api.Marshaling.NativeScriptApi;
using Eltador.Marshaling;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public static partial class NativeToolApi
{
	[DllImport(ScriptApi.LibName, EntryPoint = $"{nameof(ToolApi)}_{nameof(RefreshTool)}")]
	public static extern void RefreshTool(in Guid id);

	public static ToolMode Marshal(this Models.ToolMode mode)
	{
		// Every CreateUtf16 call reads data.Length, so a null text field or a null menu item
		// throws NullReferenceException before anything is returned.
		var command = mode.Command;
		var fixedHelpText = ManagedSpan.CreateUtf16(command.FixedHelpText);
		var title = ManagedSpan.CreateUtf16(command.Title);
		var iconName = ManagedSpan.CreateUtf16(command.IconName);
		var helpText = ManagedSpan.CreateUtf16(command.HelpText);
		// Each menu item becomes its own span first, and then the array of those span structs is
		// wrapped again, giving a span of spans; for example, two items yield three spans.
		var dropDownMenuItems = ManagedSpan.Create(
			command.DropDownMenuItems.Select(ManagedSpan.CreateUtf16).ToArray());
		return new ToolMode(mode.Index, command.Id, command.CommandType, fixedHelpText, title, iconName, helpText,
			command.IsEnabled, command.IsChecked, dropDownMenuItems, command.DropDownMenuSelection);
	}

	public static Tool Marshal(this Models.Tool tool)
	{
		var command = tool.Command;
		var universalName = ManagedSpan.CreateUtf16(command.UniversalName);
		var fixedHelpText = ManagedSpan.CreateUtf16(command.FixedHelpText);
		var title = ManagedSpan.CreateUtf16(command.Title);
		var iconName = ManagedSpan.CreateUtf16(command.IconName);
		var helpText = ManagedSpan.CreateUtf16(command.HelpText);
		return new Tool(command.Id, tool.HasModes, universalName, fixedHelpText, title, iconName, helpText);
	}

	/// <summary>
	/// This struct has no constructor and is filled by native code. Unmarshal copies its fields
	/// into the model in declaration order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct ToolModeExecutedEventArgs
	{
		public readonly Guid ToolModeId;
		public readonly ulong ModeGroupId;

		/// <summary> The index of the new button that will be active after the tool execution. </summary>
		public readonly ulong NewButtonId;

		/// <summary> The index of the old button that will be inactive after the tool execution. </summary>
		public readonly ulong OldButtonId;

		public readonly ulong DropDownMenuSelection;

		public Models.ToolModeExecutedEventArgs Unmarshal() => new(ToolModeId, ModeGroupId, NewButtonId, OldButtonId,
			DropDownMenuSelection);
	}

	public delegate void OnToolExecute(in Guid toolId);

	public delegate void OnToolModeExecute(in ToolModeExecutedEventArgs args);
}
