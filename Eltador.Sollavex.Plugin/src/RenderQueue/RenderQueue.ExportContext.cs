using Eltador.Sollavex.Plugin.RenderQueue.Export;

namespace Eltador.Sollavex.Plugin.RenderQueue
{
    public partial class RenderQueue
    {
        private IExportContext _handedOutExportContext;

        /// <summary>
        /// The export context the transaction observer records into: a pending full, view or asset
        /// export gets the next transactions (once); otherwise, and once that one is used up,
        /// a diff context that passes camera changes on.
        /// </summary>
        private IExportContext CreateExportContext()
        {
            lock (_exportLock)
            {
                if (_exportContextState != RenderQueueExportState.Idle && _exportContext != null &&
                    !ReferenceEquals(_exportContext, _handedOutExportContext))
                {
                    _handedOutExportContext = _exportContext;
                    return _exportContext;
                }

                return new DiffExportContext(_timerFactory(), cameras => InvokeCameraDiffUpdate(cameras.OldCamera, cameras.NewCamera), _logger);
            }
        }
    }
}
