/*
 * Starts a live rendering sync. It chooses the view to render, puts a running RenderingState into
 * the shared CurrentRenderingStateProvider, starts the DocumentObserver at that view and returns a
 * session built by RevitRenderingSessionFactory. The view comes from RevitBestViewSuggestion,
 * which PreselectViewForNextStartAsync can set before a start. During the start, a non-3D active
 * view is temporarily replaced and is restored afterwards from _initiallyActiveView. Cancelling
 * the token resets the state to one that is not running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Eltador.Cad;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.SceneManagement;
using Eltador.Revit.Plugin.Revit;
using Eltador.Revit.Plugin.UpdateLogic;
using Eltador.Revit.Plugin.Views;
using Unity;
using View = Autodesk.Revit.DB.View;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Manages rendering synchronization for the Revit plugin.
    /// </summary>
    public class RevitRenderingSync : ICadRenderingSync
    {
        private readonly DocumentObserver _documentObserver;
        private readonly RevitBestViewSuggestion _bestViewSuggestion;
        private readonly IRevitApiDispatcher _apiDispatcher;
        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly RevitViews _views;
        private readonly UIApplication _application;
        /// <summary>
        /// Set by SetActiveViewIfNot3D and read by ResetActiveView. It is meaningful only between
        /// those two calls within one start.
        /// </summary>
        private View _initiallyActiveView;
        private readonly RevitRenderingSessionFactory _renderingSessionFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitRenderingSync" /> class.
        /// </summary>
        /// <param name="documentObserver">The <see cref="DocumentObserver" />.</param>
        /// <param name="bestViewSuggestion">The <see cref="RevitBestViewSuggestion" />.</param>
        /// <param name="apiDispatcher">The <see cref="IRevitApiDispatcher" />.</param>
        /// <param name="currentRenderingStateProvider">The <see cref="CurrentRenderingStateProvider" />.</param>
        /// <param name="views">The <see cref="RevitViews" />.</param>
        /// <param name="application">The <see cref="UIApplication" />.</param>
        /// <param name="renderingSessionFactory">The <see cref="RevitRenderingSessionFactory"/>.</param>
        public RevitRenderingSync(
            DocumentObserver documentObserver,
            RevitBestViewSuggestion bestViewSuggestion,
            IRevitApiDispatcher apiDispatcher,
            CurrentRenderingStateProvider currentRenderingStateProvider,
            RevitViews views,
            UIApplication application,
            RevitRenderingSessionFactory renderingSessionFactory)
        {
            _documentObserver = documentObserver;
            _bestViewSuggestion = bestViewSuggestion;
            _apiDispatcher = apiDispatcher;
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _views = views;
            _application = application;
            _renderingSessionFactory = renderingSessionFactory;
        }

        /// <inheritdoc />
        public event EventHandler<AsyncEventArgs> StartRendererRequested;

        /// <inheritdoc />
        public async Task<ICadRenderingSession> ExportAndStartLiveSyncAsync(ILiveViewport viewport, CancellationToken cancellationToken)
        {
            // On cancellation the state is replaced by a new RenderingState that keeps only the
            // camera sync and live camera toggles, so IsRunning and every other field fall back to
            // their defaults.
            cancellationToken.Register(() =>
            {
                _currentRenderingStateProvider.CurrentState = new RenderingState
                {
                    IsCameraSyncEnabled = _currentRenderingStateProvider.CurrentState.IsCameraSyncEnabled,
                    IsLiveCameraEnabled = _currentRenderingStateProvider.CurrentState.IsLiveCameraEnabled
                };
            });

            var session = await _apiDispatcher.InvokeAsync(
                () =>
                {
                    var session = _renderingSessionFactory.CreateRevitRenderingSession(viewport);
                    var view = _bestViewSuggestion.View;

                    // This must run before ResetActiveView, which restores the view recorded here.
                    // The method may reassign its own parameter, but the local view used below
                    // stays the suggested one.
                    SetActiveViewIfNot3D(view);

                    var revitView = _views.Get(view);

                    revitView.VerifyAccess();

                    // RenderedView and ReportedView both start as the suggested view, and the two
                    // user toggles carry over from the previous state.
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

                    // The cancellation token is passed to the observer as well as being used for
                    // the reset registered above.
                    _documentObserver.StartAtView(view, viewport, cancellationToken);

                    ResetActiveView();

                    return session;
                }, DispatchSource.External);

            return session;
        }

        /// <inheritdoc />
        public Task PreselectViewForNextStartAsync(ICadView view)
        {
            // Runs on the caller's thread, not through the dispatcher. The stored 3D view is read
            // by the next ExportAndStartLiveSyncAsync.
            var revitView = (RevitView)view;

            revitView.VerifyAccess();
            _bestViewSuggestion.View = revitView.View3D;

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public async Task RequestStartRendererAsync()
        {
            await StartRendererRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        private void SetActiveViewIfNot3D(View view)
        {
            // Recorded even when no switch happens, in which case ResetActiveView simply assigns
            // the same view again.
            _initiallyActiveView = _application.ActiveUIDocument.ActiveGraphicalView;

            if (_initiallyActiveView.ViewType == ViewType.ThreeD)
            {
                return;
            }

            // UIDocument.ActiveView accepts only views of its own document, so a suggested view
            // from another document is replaced by a 3D view from the active document.
            if (!Equals(view.Document, _application.ActiveUIDocument.Document))
            {
                view = GetActiveOrDefault3DViewFromActiveDocument();
            }

            _application.ActiveUIDocument.ActiveView = view;
        }

        private View GetActiveOrDefault3DViewFromActiveDocument()
        {
            // If the active view is not 3D, Revit's Default 3D View command is posted when
            // allowed. Posted commands are queued rather than run within this call, and the method
            // returns whichever graphical view is active at this point.
            if (_application.ActiveUIDocument.ActiveGraphicalView?.ViewType != ViewType.ThreeD)
            {
                var commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.Default3DView);

                if (_application.CanPostCommand(commandId))
                {
                    _application.PostCommand(commandId);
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
