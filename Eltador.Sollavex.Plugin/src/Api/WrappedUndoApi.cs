using Eltador.Sollavex.Plugin.Api.Delegates;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Runs a callback inside one undo step of the host, on the CAD dispatcher.
    /// </summary>
    public class WrappedUndoApi : IWrappedUndoApi
    {
        private readonly IHostApi _hostApi;
        private readonly ICadDispatcher _cadDispatcher;

        public WrappedUndoApi(IHostApi hostApi, ICadDispatcher cadDispatcher)
        {
            _hostApi = hostApi;
            _cadDispatcher = cadDispatcher;
        }

        public void ExecuteInUndoScope(string undoName, UndoableCallback undoableCallback)
        {
            _cadDispatcher.Invoke(() => _hostApi.ExecuteInUndoScope(undoName, undoableCallback));
        }
    }
}
