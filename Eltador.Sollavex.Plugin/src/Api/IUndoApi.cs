/*
 * Runs a callback inside a named undo scope; the callback is the native-marshaled delegate type,
 * so it must return an UndoResult.
 */
namespace Eltador.Sollavex.Plugin.Api;

public interface IUndoApi
{
    void ExecuteInUndoScope(string undoName, Eltador.Sollavex.Plugin.Api.Marshaling.NativeUndoApi.UndoableCallback undoableCallback);
}
