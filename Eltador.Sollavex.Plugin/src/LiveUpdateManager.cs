using System;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// Pauses live updates while the host says live sync cannot run (a 2D view or a view pane
    /// outside the unified view in multi-view mode), and resumes them when it can again.
    /// </summary>
    public class LiveUpdateManager
    {
        private readonly IHostApi _hostApi;
        private readonly ICurrentRenderingStateProvider _renderingStateProvider;
        private readonly ILogger _logger;

        public LiveUpdateManager(IHostApi hostApi, IWrappedMultiViewEvents multiViewEvents,
            ICurrentRenderingStateProvider renderingStateProvider, ILogger logger)
        {
            _hostApi = hostApi;
            _renderingStateProvider = renderingStateProvider;
            _logger = logger;

            multiViewEvents.MultiViewStateChanged += OnMultiViewStateChanged;
        }

        private void OnMultiViewStateChanged(object sender, MultiViewStateEventArgs args)
        {
            try
            {
                UpdatePauseState();
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }

        public void UpdatePauseState()
        {
            var state = _renderingStateProvider.CurrentState;
            var isPaused = _hostApi.ShouldPauseLiveSync() != LiveSyncPauseReason.None;

            if (state.AreLiveUpdatesPausedBySollavex != isPaused)
            {
                _renderingStateProvider.CurrentState = state with { AreLiveUpdatesPausedBySollavex = isPaused };
            }
        }
    }
}
