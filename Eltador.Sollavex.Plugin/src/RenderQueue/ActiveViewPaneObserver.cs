/*
 * Turns the host's multi-view state changes into two events for the render queue. A switch into
 * multi-view raises EnterMultiView and does nothing more. Any other state compares the pane of the
 * active render queue with the pane that is now active. When they differ, it raises
 * ExitMultiViewInWrongPane and then shows a localized message box through the CAD dispatcher. The
 * subscription to the host's events is made in the constructor.
 */
using System;
using Eltador.Localization;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Dispatching;

namespace Eltador.Sollavex.Plugin.RenderQueue
{
    public class ActiveViewPaneObserver : IActiveViewPaneObserver
    {
        private readonly ICurrentRenderingStateProvider _renderStateProvider;
        private readonly IHostApi _hostApi;
        private readonly ICadDispatcher _cadDispatcher;
        public event EventHandler ExitMultiViewInWrongPane;
        public event EventHandler EnterMultiView;

        public ActiveViewPaneObserver(
            ICurrentRenderingStateProvider renderStateProvider,
            IWrappedMultiViewEvents multiViewEvents,
            IHostApi hostApi,
            ICadDispatcher cadDispatcher)
        {
            _renderStateProvider = renderStateProvider;
            _hostApi = hostApi;
            _cadDispatcher = cadDispatcher;
            multiViewEvents.MultiViewStateChanged += OnMultiViewStateChanged;
        }

        private void OnMultiViewStateChanged(object sender, MultiViewStateEventArgs e)
        {
            if (e.MultiViewState == MultiViewState.MULTI_VIEW)
            {   
                EnterMultiView?.Invoke(this, EventArgs.Empty);
                return;
            }

            var renderQueue = _renderStateProvider.CurrentState.ActiveRenderQueue;
            // With no active render queue nothing is being rendered, so leaving multi-view gives
            // no warning. The warning also stays silent when the queue's pane is the one left
            // active.
            if (renderQueue != null && renderQueue.ViewPaneId != e.ActiveViewPaneId)
            {
                // The event is raised before the message box is queued, so listeners can react
                // without waiting on the user.
                ExitMultiViewInWrongPane?.Invoke(this, EventArgs.Empty);
                ShowMessageBox(Eltador.Localization.Sollavex.Integration_EltadorShowingHiddenViewPane_Title,
                               Eltador.Localization.Sollavex.Integration_EltadorShowingHiddenViewPane_Body);
            }
        }

        private void ShowMessageBox(string title, string body)
        {
            // The host call goes through the CAD dispatcher rather than being made straight from
            // the event handler.
            _cadDispatcher.Invoke(() => _hostApi.ShowMessageBox(title, body));
        }
    }
}
