/*
 * Starts and controls live rendering sync for Revit. A start runs on the CAD dispatcher and wraps
 * the caller's viewport on the shared event queue. It then opens a session, briefly switches the
 * active view, points the document observer at the preselected view and records a running state.
 * PreselectViewForNextStartAsync stores the view that the next start reads. The state lives in the
 * shared provider, and every rewrite here keeps the camera-sync, live-camera and graphics-override
 * toggles. The last started session is kept so StopAllLiveSyncAsync can stop it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Eltador.Cad.RenderingSync;
using Eltador.Revit.Plugin.DependencyInjection;
using Eltador.Revit.Plugin.Views;
using Eltador.Threading;

namespace Eltador.Revit.Plugin.RenderingSync
{
    /// <summary>
    /// Implementation of rendering sync. Manages preselected suggested view, initial and resulting document.
    /// </summary>
    public class RevitRenderingSync : ICadRenderingSync
    {
        private readonly IDocumentObserver _documentObserver;
        private readonly RevitBestViewSuggestion _bestViewSuggestion;
        private readonly ICadDispatcher _dispatcher;
        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly UIApplication _application;
        /// <summary>
        /// Written by SetActiveViewIfNot3D and restored by ResetActiveView, so these two calls must
        /// run in that order within one start.
        /// </summary>
        private View _initiallyActiveView;
        private readonly RevitRenderingSessionFactory _renderingSessionFactory;
        private readonly ISynchronizedEventQueue _eventQueue;
        /// <summary>
        /// Set only after StartAtView returns, so it stays null until the first start succeeds.
        /// </summary>
        private RevitRenderingSession _session;

        public event EventHandler<AsyncEventArgs> StartRendererRequested;
        public event EventHandler<AsyncEventArgs> OpenDocumentPanelRequested;

        /// <inheritdoc cref="RevitRenderingSync"/>
        public RevitRenderingSync(
            IDocumentObserver documentObserver,
            RevitBestViewSuggestion bestViewSuggestion, ICadDispatcher dispatcher,
            CurrentRenderingStateProvider currentRenderingStateProvider, UIApplication application,
            RevitRenderingSessionFactory renderingSessionFactory,
            ISynchronizedEventQueue eventQueue)
        {
            _documentObserver = documentObserver;
            _bestViewSuggestion = bestViewSuggestion;
            _dispatcher = dispatcher;
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _application = application;
            _renderingSessionFactory = renderingSessionFactory;
            _eventQueue = eventQueue;
        }

        /// <inheritdoc/>
        public async Task<ICadRenderingSession> ExportAndStartLiveSyncAsync(ILiveViewport viewport, CancellationToken cancellationToken) =>
            await _dispatcher.InvokeAndFlushAsync(_eventQueue, () =>
            {
                // The wrapper uses the same queue that InvokeAndFlushAsync receives; the session
                // and the observer get the wrapper, while the state records the unwrapped
                // viewport.
                var synchronizedViewport = new SynchronizedLiveViewport(viewport, _eventQueue);
                var session = _renderingSessionFactory.CreateRevitRenderingSession(synchronizedViewport);
                // Without a preselected view the start fails here, before any view switch or state
                // change.
                var view = _bestViewSuggestion.View ??
                    throw new InvalidOperationException("No valid view available for export.");

                SetActiveViewIfNot3D(view.View3D);
                view.VerifyAccess();

                // The state marks rendering as running, with the same view rendered and reported;
                // the three toggles are copied so a restart keeps the user's choices.
                _currentRenderingStateProvider.CurrentState = new RenderingState
                {
                    IsRunning = true,
                    AreLiveUpdatesPossible = true,
                    AreLiveUpdatesRequested = true,
                    RenderedView = view,
                    ReportedView = view,
                    LiveViewport = viewport,
                    IsCameraSyncEnabled = _currentRenderingStateProvider.CurrentState.IsCameraSyncEnabled,
                    IsLiveCameraEnabled = _currentRenderingStateProvider.CurrentState.IsLiveCameraEnabled,
                    AreGraphicsOverridesEnabled = _currentRenderingStateProvider.CurrentState.AreGraphicsOverridesEnabled,
                };

                // Cancelling the session cancels this token too, while the catch below can cancel
                // this side alone.
                var linkedCancellationTokenSource = CancellationTokenSource
                    .CreateLinkedTokenSource(session.CancellationToken);
                try
                {
                    _documentObserver.StartAtView(view, synchronizedViewport, cancellationToken, linkedCancellationTokenSource.Token);
                }
                catch (OperationCanceledException)
                {
                    // The state drops back to not running with only the toggles kept, and the
                    // rethrow leaves _session at its previous value.
                    linkedCancellationTokenSource.Cancel();
                    _currentRenderingStateProvider.CurrentState = new RenderingState
                    {
                        IsCameraSyncEnabled = _currentRenderingStateProvider.CurrentState.IsCameraSyncEnabled,
                        IsLiveCameraEnabled = _currentRenderingStateProvider.CurrentState.IsLiveCameraEnabled,
                        AreGraphicsOverridesEnabled = _currentRenderingStateProvider.CurrentState.AreGraphicsOverridesEnabled,
                    };
                    throw;
                }

                ResetActiveView();

                _session = session;
                return session;
            });

        /// <summary>
        /// Sets the specified view as an active one for the active document.
        /// </summary>
        /// <param name="view">The 3D or the 2D measurement view to try to set as an active one.</param>
        private void SetActiveViewIfNot3D(View view)
        {
            // Captured before the early return, so ResetActiveView has a view to restore even when
            // nothing is switched.
            _initiallyActiveView = _application.ActiveUIDocument.ActiveGraphicalView;

            // If the user is already in a 3D view, the suggested view is not activated.
            if (_initiallyActiveView.ViewType == ViewType.ThreeD)
                return;

            // A suggested view from another document is replaced by a view taken from the active
            // document.
            if (!(view.Document).Equals(_application.ActiveUIDocument.Document))
                view = GetActiveOrDefault3DViewFromActiveDocument();

            _application.ActiveUIDocument.ActiveView = view;
        }

        /// <summary>
        /// Gets the active view from the currently open document depending on the <see cref="Autodesk.Revit.UI.UIApplication.ActiveUIDocument"/> property.
        /// </summary>
        /// <returns>The active graphical view of the active document, after requesting the default 3d view
        /// if the current one isn't a 3d view.</returns>
        private View GetActiveOrDefault3DViewFromActiveDocument()
        {
            var currentGraphicalView = _application.ActiveUIDocument.ActiveGraphicalView;
            if (currentGraphicalView is null || currentGraphicalView.ViewType != ViewType.ThreeD)
            {
                // Revit runs posted commands only after the current API call returns, so the view
                // returned below is still the one active now.
                var command = RevitCommandId.LookupPostableCommandId(PostableCommand.Default3DView);
                if (_application.CanPostCommand(command))
                {
                    _application.PostCommand(command);
                }
            }
            return _application.ActiveUIDocument.ActiveGraphicalView;
        }

        /// <summary>
        /// Resets the active view to the initial one, which the user has before the starting of the plugin.
        /// </summary>
        private void ResetActiveView()
        {
            _application.ActiveUIDocument.ActiveView = _initiallyActiveView;
        }

        /// <inheritdoc/>
        public Task PreselectViewForNextStartAsync(Cad.Views.ICadView view)
        {
            // A view of any other type throws InvalidCastException; the method skips the
            // dispatcher and completes synchronously.
            var revitView = (RevitView) view;
            revitView.VerifyAccess();

            _bestViewSuggestion.View = revitView;

            return Task.CompletedTask;
        }

        /// <inheritdoc cref="ICadRenderingSync.SetGraphicsOverrideStateAsync"/>
        public Task SetGraphicsOverrideStateAsync(bool isEnabled) =>
            _dispatcher.InvokeAndFlushAsync(_eventQueue, () =>
            {
                var currentRenderingState = _currentRenderingStateProvider.CurrentState;
                // Setting the same value again does nothing, so no re-export happens.
                if (currentRenderingState.AreGraphicsOverridesEnabled == isEnabled)
                {
                    return;
                }

                _currentRenderingStateProvider.CurrentState = currentRenderingState with
                {
                    AreGraphicsOverridesEnabled = isEnabled,
                };

                // Re-exports only while rendering runs; the state read before the update has the
                // same IsRunning value.
                if (currentRenderingState.IsRunning)
                {
                    _documentObserver.ExportCurrentWorld();
                }
            });

        /// <summary>
        /// Stops the session started last while it still runs (a stopped session leaves the state not running).
        /// </summary>
        public async Task StopAllLiveSyncAsync()
        {
            // Only the last started session is stopped, and only while the state says rendering
            // runs.
            if (_session != null && _currentRenderingStateProvider.CurrentState.IsRunning)
            {
                await _session.StopLiveSyncAsync();
            }
        }

        /// <inheritdoc cref="ICadRenderingSync.RequestStartRendererAsync"/>
        public async Task RequestStartRendererAsync() =>
            await StartRendererRequested.InvokeAsync(this, new AsyncEventArgs());
    }
}
