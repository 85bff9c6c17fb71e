/*
 * Exposes the host's scene-view operations to managed code and runs every host call through the
 * CAD dispatcher. Reads come back through host callbacks or out values and are then copied into
 * managed results. The class also subscribes to the host's view events: the callback overrides
 * register OnViewListChanged with the host. Each such event, and each successful rename, raises
 * ViewListChanged with a fresh list of all views.
 */
using System;
using System.Collections.Generic;
using Eltador.Sollavex.Plugin.Api.Delegates;
using Eltador.Sollavex.Plugin.Api.LowLevel;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Dispatching;
using Eltador.Sollavex.Plugin.Geolocation;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api
{
    public class WrappedViewApi : UnmanagedCallbackHandler<ParameterlessEventHandler>, IWrappedViewApi
    {
        private readonly IHostApi _hostApi;
        private readonly ICadDispatcher _cadDispatcher;
        private readonly ILogger _logger;

        /// <summary>
        /// Triggers if any scene view has been modified.
        /// </summary>
        public event EventHandler<ViewChangeEventArgs>? ViewListChanged;

        public WrappedViewApi(IHostApi hostApi, ICadDispatcher cadDispatcher, ILogger logger)
        {
            _hostApi = hostApi;
            _cadDispatcher = cadDispatcher;
            _logger = logger;

            // Runs after the fields are set, because the callback overrides use _hostApi and
            // _cadDispatcher.
            InitializeUnmanagedCallbacks();
        }

        /// <inheritdoc />
        public ViewEntry[] GetAllViews()
        {
            var viewEntries = new List<ViewEntry>();
            // The host calls Add once per view it reports; when there are no views, the result is
            // an empty array.
            _cadDispatcher.Invoke(() => _hostApi.GetAllViews(viewEntries.Add));

            return viewEntries.ToArray();
        }

        /// <inheritdoc />
        public bool TryGetViewData(int viewId, out ViewData viewData)
        {
            // Lambdas cannot capture an out parameter, so the host writes into this local, which
            // is then copied to viewData.
            var viewDataMarshal = default(ViewData);
            var hasView = _cadDispatcher.Invoke<bool>(() => _hostApi.TryGetViewData(viewId, out viewDataMarshal));
            viewData = viewDataMarshal;
            return hasView;
        }

        /// <inheritdoc />
        public SollavexHeliodon? GetHeliodonForView(int viewId)
        {
            // Stays null if the host never invokes the callback; if the host invoked it more than
            // once, the last mapping would win.
            SollavexHeliodon? heliodon = null;

            _cadDispatcher.Invoke(() =>
            {
                _hostApi.TryGetHeliodon(viewId, (heli) =>
                {
                    heliodon = SollavexHeliodonMapper.MapHeliodonChange(heli);
                });
            });

            return heliodon;
        }

        public void CreateView(string name, ViewData viewData)
        {
            _cadDispatcher.Invoke(() => _hostApi.CreateView(name, viewData));
        }

        /// <inheritdoc />
        public bool TryRenameView(int viewId, string viewName)
        {
            var viewFound = _cadDispatcher.Invoke<bool>(() => _hostApi.TryRenameView(viewId, viewName));
            // Only a successful rename raises ViewListChanged here; CreateView and camera updates
            // do not.
            if (viewFound)
                OnViewListChanged();

            return viewFound;
        }

        /// <inheritdoc />
        public bool TryUpdateViewCamera(int viewId, ViewData viewData)
        {
            return _cadDispatcher.Invoke<bool>(() => _hostApi.TryUpdateViewCamera(viewId, viewData));
        }

        /// <inheritdoc />
        public double GetPerspectiveDistance()
        {
            return _cadDispatcher.Invoke<double>(_hostApi.GetPerspectiveDistance);
        }

        public void ActivateView(int viewId)
        {
            _cadDispatcher.Invoke(() => _hostApi.ActivateView(viewId));
        }

        public nint GetCurrentViewState()
        {
            // The handle is opaque here; RestoreViewState passes it back to the host's
            // RestoreAndDeleteView.
            return _cadDispatcher.Invoke<nint>(_hostApi.CreateCurrentView);
        }

        public void RestoreViewState(nint handle)
        {
            _cadDispatcher.Invoke(() => _hostApi.RestoreAndDeleteView(handle));
        }

        protected override ParameterlessEventHandler CreateCallbackContainer() =>
            OnViewListChanged;

        private void OnViewListChanged()
        {
            // Exceptions from GetAllViews or from a subscriber are logged and swallowed, so they
            // never reach the host callback and never make TryRenameView throw after the rename
            // has happened.
            try
            {
                ViewListChanged?.Invoke(this, new ViewChangeEventArgs(GetAllViews()));
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }

        protected override void RegisterCallbacks(ParameterlessEventHandler callbacks) =>
            _cadDispatcher.Invoke(() => _hostApi.RegisterViewEvents(callbacks));

        protected override void UnregisterCallbacks() =>
            _cadDispatcher.Invoke(_hostApi.UnregisterViewEvents);
    }
}
