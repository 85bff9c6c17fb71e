/*
 * Runs every render queue registration call on the CAD dispatcher and passes the host's boolean
 * result or version back unchanged.
 */
using System;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using VgsDelegateContainer = Eltador.Sollavex.Plugin.Api.Marshaling.Delegates.VgsDelegateContainer;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Registers render queues (their scene-change callbacks) with the host, on the CAD dispatcher.
    /// </summary>
    public class WrappedVgsRegisterApi : IWrappedVgsRegisterApi
    {
        private readonly IHostApi _hostApi;
        private readonly ICadDispatcher _cadDispatcher;

        public WrappedVgsRegisterApi(IHostApi hostApi, ICadDispatcher cadDispatcher)
        {
            _hostApi = hostApi;
            _cadDispatcher = cadDispatcher;
        }

        public bool Register(Guid renderQueueId, out int renderQueueViewPaneId, VgsDelegateContainer delegates, VgsVersion version)
        {
            // A lambda cannot capture an out parameter, so the view pane id goes through a local
            // that the dispatched call writes. Reading it right after Invoke relies on the
            // dispatcher running the call before it returns, as the returned bool already does.
            int viewPaneId = 0;
            var registered = _cadDispatcher.Invoke(() => _hostApi.RegisterVgs(renderQueueId, out viewPaneId, delegates, version));
            renderQueueViewPaneId = viewPaneId;
            return registered;
        }

        public bool Unregister(Guid renderQueueId) => _cadDispatcher.Invoke(() => _hostApi.UnregisterVgs(renderQueueId));

        public bool IsRegistered(Guid renderQueueId) => _cadDispatcher.Invoke(() => _hostApi.IsRegisteredVgs(renderQueueId));

        public bool UnregisterForClosedQueue(Guid renderQueueId) => _cadDispatcher.Invoke(() => _hostApi.UnregisterVgsForClosedQueue(renderQueueId));

        /// <summary>
        /// The host's upgraded version is returned as the dispatched call produced it.
        /// </summary>
        public VgsVersion UpgradeVgsVersion() => _cadDispatcher.Invoke(_hostApi.UpgradeVgsVersion);
    }
}
