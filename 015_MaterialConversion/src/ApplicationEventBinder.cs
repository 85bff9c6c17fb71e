/*
 * Forwards three host application callbacks to ordinary .NET events. CreateTarget wraps OnLoaded,
 * OnSaved and OnClosed in an ApplicationDelegateContainer. BindTarget hands that container to
 * RegisterApplicationEvents, and ReleaseTargetResources calls UnregisterApplicationEvents; both
 * calls go through the dispatcher cast to ITaskRunner. Each callback raises its matching event and
 * sends any subscriber exception to ExceptionReporter.
 */
using Eltador.Sollavex.Plugin.Api.Delegates;
using System;

namespace MaterialConversion
{
    public class ApplicationEventBinder : ManagedHandleBase<ApplicationDelegateContainer>, IDocumentLifecycle
    {
        private readonly IPluginApi _applicationService;
        private readonly CommandRouter _dispatcher;
        private readonly Logger _logger;

        public event EventHandler Loaded;

        public event EventHandler Saved;

        public event EventHandler Closed;

        public ApplicationEventBinder(IPluginApi applicationService, CommandRouter dispatcher, Logger logger)
        {
            _applicationService = applicationService;
            _dispatcher = dispatcher;
            _logger = logger;
            // Kept last, so the fields that the overrides below read are already set.
            AllocateHandle();
        }

        #region ApplicationEvents Top-Level-Methods handling invocation
        private void OnLoaded()
        {
            try
            {
                // With no subscribers the null-conditional call does nothing. If one subscriber
                // throws, the ones after it in the list are skipped, and the exception is logged
                // instead of reaching the host.
                Loaded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                ExceptionReporter.HandleApiException(_logger, e);
            }
        }

        private void OnSaved()
        {
            try
            {
                Saved?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                ExceptionReporter.HandleApiException(_logger, e);
            }
        }

        private void OnClosed()
        {
            try
            {
                Closed?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                ExceptionReporter.HandleApiException(_logger, e);
            }
        }
        #endregion

        protected override ApplicationDelegateContainer CreateTarget()
        {
            // The handlers are wrapped in the order loaded, saved, closed, all with the same
            // ShutdownCallback type.
            return new ApplicationDelegateContainer(new ShutdownCallback(OnLoaded), new ShutdownCallback(OnSaved), new ShutdownCallback(OnClosed));
        }

        protected override void BindTarget(ApplicationDelegateContainer container)
        {
            ((ITaskRunner)_dispatcher).ExecuteOnMainThreadBlocked(() => _applicationService.RegisterApplicationEvents(container));
        }

        protected override void ReleaseTargetResources()
        {
            ((ITaskRunner)_dispatcher).ExecuteOnMainThreadBlocked(_applicationService.UnregisterApplicationEvents);
        }
    }
}
