/*
 * Turns the host's multi-view callback into MultiViewStateChanged, passing on the state and the
 * active view pane id. Registration and unregistration go through the CAD dispatcher. The
 * constructor sets its fields before InitializeUnmanagedCallbacks, so the overrides find them
 * ready.
 */
using System;
using Eltador.Sollavex.Plugin.Api.Delegates;
using Eltador.Sollavex.Plugin.Api.LowLevel;
using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Registers the multi-view callback with the host and raises it as an event.
    /// </summary>
    public class WrappedMultiViewEvents : UnmanagedCallbackHandler<MultiViewStateEventHandler>, IWrappedMultiViewEvents
    {
        private readonly IHostApi _hostApi;
        private readonly ICadDispatcher _cadDispatcher;
        private readonly ILogger _logger;

        public event EventHandler<MultiViewStateEventArgs> MultiViewStateChanged;

        public WrappedMultiViewEvents(IHostApi hostApi, ICadDispatcher cadDispatcher, ILogger logger)
        {
            _hostApi = hostApi;
            _cadDispatcher = cadDispatcher;
            _logger = logger;

            InitializeUnmanagedCallbacks();
        }

        /// <summary>
        /// The method group itself becomes the delegate registered with the host.
        /// </summary>
        protected override MultiViewStateEventHandler CreateCallbackContainer() => OnMultiViewStateChanged;

        private void OnMultiViewStateChanged(MultiViewState state, int activeViewPaneId)
        {
            try
            {
                // Subscriber exceptions are logged so they never reach the host, though one
                // throwing subscriber stops those after it.
                MultiViewStateChanged?.Invoke(this, new MultiViewStateEventArgs(state, activeViewPaneId));
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }

        protected override void RegisterCallbacks(MultiViewStateEventHandler callbacks) =>
            _cadDispatcher.Invoke(() => _hostApi.RegisterMultiViewEvents(callbacks));

        protected override void UnregisterCallbacks() =>
            _cadDispatcher.Invoke(_hostApi.UnregisterMultiViewEvents);
    }
}
