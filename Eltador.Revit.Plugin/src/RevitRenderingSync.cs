/*
 * Starts live rendering from Revit inside the dispatcher. It builds a synchronized live viewport
 * and a session for it, picks the suggested 3D view, records a running rendering state and starts
 * the document observer at that view. A view can be chosen beforehand for the next start, and the
 * renderer-start request is forwarded as an event. While starting, the active Revit view may be
 * switched to a 3D view. It is restored to the previously active view once the observer has
 * started.
 */
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.SceneManagement;
using Eltador.Revit.Plugin.UpdateLogic;
using Eltador.Threading;

namespace Eltador.Revit.Plugin
{
    public class RevitRenderingSync : ICadRenderingSync
    {
        private readonly DocumentObserver _documentObserver;
        private readonly RevitBestViewSuggestion _bestViewSuggestion;
        private readonly ICadDispatcher _dispatcher;
        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly RevitViews _views;
        private readonly Autodesk.Revit.UI.UIApplication _application;
        /// <summary>
        /// Active graphical view recorded by SetActiveViewIfNot3D and put back by ResetActiveView
        /// at the end of each start.
        /// </summary>
        private Autodesk.Revit.DB.View _initiallyActiveView;

        private readonly RevitRenderingSessionFactory _renderingSessionFactory;

        public event EventHandler<AsyncEventArgs> StartRendererRequested;
        public event EventHandler<AsyncEventArgs> OpenDocumentPanelRequested;

        private readonly ISynchronizedEventQueue _eventQueue;

        public RevitRenderingSync(
            DocumentObserver documentObserver,
            RevitBestViewSuggestion bestViewSuggestion,
            ICadDispatcher dispatcher,
            CurrentRenderingStateProvider currentRenderingStateProvider,
            RevitViews views,
            Autodesk.Revit.UI.UIApplication application,
            RevitRenderingSessionFactory renderingSessionFactory,
            ISynchronizedEventQueue eventQueue)
        {
            _documentObserver = documentObserver;
            _bestViewSuggestion = bestViewSuggestion;
            _dispatcher = dispatcher;
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _views = views;
            _application = application;
            _renderingSessionFactory = renderingSessionFactory;
            _eventQueue = eventQueue;
        }

        public async Task<ICadRenderingSession> ExportAndStartLiveSyncAsync(ILiveViewport viewport, CancellationToken cancellationToken)
        {
            // On cancellation the state is replaced by a default one that keeps only the camera
            // sync and live camera flags, which also clears IsRunning.
            cancellationToken.Register(() =>
            {
                _currentRenderingStateProvider.CurrentState = new RenderingState
                {
                    IsCameraSyncEnabled = _currentRenderingStateProvider.CurrentState.IsCameraSyncEnabled,
                    IsLiveCameraEnabled = _currentRenderingStateProvider.CurrentState.IsLiveCameraEnabled
                };
            });
            return await _dispatcher.InvokeAndFlushAsync(_eventQueue, () =>
            {
                var liveViewport = new SynchronizedLiveViewport(viewport, _eventQueue);
                var session = _renderingSessionFactory.CreateRevitRenderingSession(liveViewport);
                // Throws when no view has been suggested, before the state or the observer is
                // touched.
                var view = _bestViewSuggestion.View ?? throw new InvalidOperationException("No valid view available for export.");

                SetActiveViewIfNot3D(view);

                var revitView = _views.Get(view);
                revitView.VerifyAccess();

                // The fresh state marks rendering as running with live updates possible and
                // requested. It uses the chosen view as both the rendered and the reported view,
                // and carries over only the two camera flags from the previous state.
                _currentRenderingStateProvider.CurrentState = new RenderingState
                {
                    IsRunning = true,
                    AreLiveUpdatesPossible = true,
                    AreLiveUpdatesRequested = true,
                    RenderedView = revitView,
                    ReportedView = revitView,
                    LiveViewport = viewport,
                    IsCameraSyncEnabled = _currentRenderingStateProvider.CurrentState.IsCameraSyncEnabled,
                    IsLiveCameraEnabled = _currentRenderingStateProvider.CurrentState.IsLiveCameraEnabled
                };

                // The observer starts while the view set by SetActiveViewIfNot3D is active; the
                // original view is restored only afterwards.
                _documentObserver.StartAtView(view, liveViewport, cancellationToken);

                ResetActiveView();

                return session;
            });
        }

        public Task PreselectViewForNextStartAsync(ICadView view)
        {
            var revitView = (RevitView)view;
            revitView.VerifyAccess();
            // Stores the 3D view behind the given view, which the next ExportAndStartLiveSyncAsync
            // call then uses.
            _bestViewSuggestion.View = revitView.View3D;
            return Task.CompletedTask;
        }

        public async Task RequestStartRendererAsync()
        {
            await StartRendererRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        private void SetActiveViewIfNot3D(Autodesk.Revit.DB.View view)
        {
            // Recorded before the early return, so ResetActiveView restores the right view whether
            // or not a switch happens.
            _initiallyActiveView = _application.ActiveUIDocument.ActiveGraphicalView;

            if (_initiallyActiveView.ViewType == Autodesk.Revit.DB.ViewType.ThreeD)
            {
                return;
            }

            // When the suggested view belongs to another document, a 3D view of the active
            // document is activated instead.
            if (!Equals(view.Document, _application.ActiveUIDocument.Document))
            {
                view = GetActiveOrDefault3DViewFromActiveDocument();
            }

            _application.ActiveUIDocument.ActiveView = view;
        }

        private Autodesk.Revit.DB.View GetActiveOrDefault3DViewFromActiveDocument()
        {
            var activeView = _application.ActiveUIDocument.ActiveGraphicalView;

            // When the active view is missing or not 3D, the Default 3D View command is posted if
            // Revit allows it. The method then returns whatever the active graphical view is.
            if (activeView == null || activeView.ViewType != Autodesk.Revit.DB.ViewType.ThreeD)
            {
                var defaultThreeDimensionalView = Autodesk.Revit.UI.RevitCommandId.LookupPostableCommandId(Autodesk.Revit.UI.PostableCommand.Default3DView);
                if (_application.CanPostCommand(defaultThreeDimensionalView))
                {
                    _application.PostCommand(defaultThreeDimensionalView);
                }
            }
            return _application.ActiveUIDocument.ActiveGraphicalView;
        }

        private void ResetActiveView()
        {
            _application.ActiveUIDocument.ActiveView = _initiallyActiveView;
        }
    }
}
