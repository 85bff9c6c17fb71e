using System.Runtime.InteropServices;
using Eltador.Sollavex.Plugin.Models;
using Eltador.Sollavex.Plugin.Api.Delegates;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

/// <summary>
/// Runs managed edits inside a native undo scope.
/// </summary>
public static class NativeUndoApi
{
    /// <summary>
    /// The returned result tells the native side how to finish the undo step.
    /// </summary>
    public delegate UndoResult UndoableCallback();

    /// <summary>
    /// The callback is invoked synchronously inside this call, so it is safe to keep it only on the
    /// stack.
    /// </summary>
    [DllImport("EltadorVWXXXX.vlb", EntryPoint = "UndoApi_ExecuteInUndoScope")]
    public static extern void ExecuteInUndoScope(
        in UnmanagedSpan<char> undoName,
        UndoableCallback undoableCallback);
}
