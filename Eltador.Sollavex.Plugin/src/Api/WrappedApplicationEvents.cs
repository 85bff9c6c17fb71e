/*
 * Bridges four host application notifications to .NET events. The callback container's lambdas
 * each route to Raise, which logs subscriber exceptions instead of letting them reach native code.
 * Registration and unregistration with the host both run through the CAD dispatcher.
 */
using System;
using Eltador.Sollavex.Plugin.Api.LowLevel;
using Eltador.Sollavex.Plugin.Api.Marshaling.Delegates;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Registers the application callbacks with the host and raises them as events.
    /// </summary>
    public class WrappedApplicationEvents : UnmanagedCallbackHandler<ApplicationDelegateContainer>, IWrappedApplicationEvents
    {
        private readonly IHostApi _hostApi;
        private readonly ICadDispatcher _cadDispatcher;
        private readonly ILogger _logger;

        public event EventHandler ApplicationShutdown;
        public event EventHandler AfterPendingUpdate;
        public event EventHandler Edit;
        public event EventHandler WorksharingRefreshed;

        public WrappedApplicationEvents(IHostApi hostApi, ICadDispatcher cadDispatcher, ILogger logger)
        {
            _hostApi = hostApi;
            _cadDispatcher = cadDispatcher;
            _logger = logger;

            // The fields are assigned before this call, so the overrides it may invoke already
            // have the host API, dispatcher and logger.
            InitializeUnmanagedCallbacks();
        }

        /// <summary>
        /// Each lambda reads its event field when the host calls back, not when the container is
        /// built, so subscribers added later are still reached.
        /// </summary>
        protected override ApplicationDelegateContainer CreateCallbackContainer() =>
            new ApplicationDelegateContainer(
                () => Raise(ApplicationShutdown),
                () => Raise(AfterPendingUpdate),
                () => Raise(Edit),
                () => Raise(WorksharingRefreshed));

        /// <summary>
        /// Subscriber exceptions are logged, so none unwinds into the host.
        /// </summary>
        private void Raise(EventHandler handler)
        {
            try
            {
                // With no subscribers the handler is null and nothing is raised. A throwing
                // subscriber stops the subscribers after it.
                handler?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }

        protected override void RegisterCallbacks(ApplicationDelegateContainer callbacks) =>
            _cadDispatcher.Invoke(() => _hostApi.RegisterApplicationEvents(callbacks));

        protected override void UnregisterCallbacks() =>
            _cadDispatcher.Invoke(_hostApi.UnregisterApplicationEvents);
    }
}
