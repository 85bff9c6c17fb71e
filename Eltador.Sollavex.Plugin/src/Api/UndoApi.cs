/*
 * Runs a callback inside a named native undo scope, with a null name treated as empty.
 */
using System;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Models;
using Eltador.Sollavex.Plugin.Api.Delegates;

namespace Eltador.Sollavex.Plugin.Api
{
    public class UndoApi : IUndoApi
    {
        private readonly ILogger _logger;

        public UndoApi(ILogger logger)
        {
            _logger = logger;
        }

        public unsafe void ExecuteInUndoScope(string undoName, NativeUndoApi.UndoableCallback undoableCallback)
        {
            undoName ??= string.Empty;

            fixed (char* undoNamePtr = undoName)
            {
                var undoNameSpan = new UnmanagedSpan<char>(undoNamePtr, undoName.Length);
                // The callback is wrapped in SafeUndo, so an exception does not leave managed code
                // through the native call. It is logged, and the scope gets UndoResult.Cancel
                // instead.
                NativeUndoApi.ExecuteInUndoScope(in undoNameSpan, () => SafeUndo(undoableCallback));
            }
        }

        private UndoResult SafeUndo(NativeUndoApi.UndoableCallback undoableCallback)
        {
            try
            {
                return undoableCallback();
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
                return UndoResult.Cancel;
            }
        }
    }
}
