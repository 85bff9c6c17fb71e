/*
 * Describes a toolbar tool as a command plus optional mode commands, and converts it into a native
 * struct for unmanaged code. Marshaling works in one direction only, managed to native. The struct
 * holds the command Id, a byte flag for HasModes and five UTF-8 strings, and is written into a
 * buffer from AllocHGlobal that CleanUpNativeData frees. Each mode gets an index from its position
 * in the modes sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Commands;

namespace Eltador.Sollavex.Plugin.Toolbar;

/// <param name="command">The command that is executed when clicking the tool item</param>
/// <param name="modes">The commands that implement various modes of the tool</param>
public sealed class SollavexToolDefinition(ICommand command, IEnumerable<ICommand> modes)
{
    public bool                         HasModes { get; }        = modes.Any();
    /// <summary>
    /// Each mode's index is its position, e.g. the second mode gets index 1.
    /// </summary>
    public SollavexToolModeDefinition[] Modes    { get; }        = modes.Select((mode, index) => new SollavexToolModeDefinition(index, mode)).ToArray();
            
    public ICommand Command { get; } = command;

    /// <summary>
    /// Matches against the modes' command Ids, so it is false whenever there are no modes.
    /// </summary>
    public bool HasMode(Guid modeId)
    {
        return Modes.Any(m => m.Command.Id == modeId);
    }
}

public sealed class SollavexToolDefinitionMarshaler : ICustomMarshaler
{
    /// <summary>
    /// The struct size is computed once and reused for every allocation.
    /// </summary>
    private static readonly int Size = Marshal.SizeOf<SollavexToolDefinitionMarshalingData>();

    public object MarshalNativeToManaged(IntPtr pNativeData)
    {
        // Native-to-managed conversion always throws.
        throw new NotSupportedException();
    }

    public nint MarshalManagedToNative(object managedObj)
    {
        return MarshalManagedToNative((SollavexToolDefinition)managedObj);
    }

    public void CleanUpNativeData(IntPtr pNativeData)
    {
        if(pNativeData != IntPtr.Zero)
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

    /// <summary>
    /// The cookie is ignored and every call returns a new marshaler.
    /// </summary>
    public static ICustomMarshaler GetInstance(string cookie)
    {
        return new SollavexToolDefinitionMarshaler();
    }

    internal IntPtr MarshalManagedToNative(SollavexToolDefinition managedObj)
    {
        // Field order matches the struct's constructor: Id, HasModes flag, then fixed help text,
        // title, universal name, help text and icon name.
        var data = new SollavexToolDefinitionMarshalingData(
            managedObj.Command.Id,
            BoolToByte(managedObj.HasModes),
            Utf8Marshaler.ToUnmanagedString(managedObj.Command.FixedHelpText),
            Utf8Marshaler.ToUnmanagedString(managedObj.Command.Title),
            Utf8Marshaler.ToUnmanagedString(managedObj.Command.UniversalName),
            Utf8Marshaler.ToUnmanagedString(managedObj.Command.HelpText),
            Utf8Marshaler.ToUnmanagedString(managedObj.Command.IconName)
        );

        var pNativeData = Marshal.AllocHGlobal(Size);
        Marshal.StructureToPtr(data, pNativeData, true);
        return pNativeData;
    }

    internal static byte BoolToByte(bool value)
    {
        // Native code receives 1 for true and 0 for false.
        return value ? (byte)1 : (byte)0;
    }
}
