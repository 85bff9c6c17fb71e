/*
 * Keeps a live viewport's camera in step with Revit. On each Idling event, it first checks that
 * camera sync is enabled, rendering is running, and the rendered document is the active one. It
 * then computes the camera of the active 3D view and, if it moved beyond a tolerance, queues it
 * for the viewport. Perspective views get their camera data from a CustomExporter run that is
 * cached per view id. Other 3D views read it from their open UIView. Toggling sync clears the last
 * sent camera and the cached export.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Eltador.Async;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.RenderingSync;
using Eltador.Threading;

namespace Eltador.Revit.Plugin.Views
{
    public partial class RevitCameraSync
    {
        /// <summary>
        /// Tolerance handed to RevitCameraUtils.ApproximatelyEquals. Camera changes within it are
        /// not sent.
        /// </summary>
        private const float CameraTolerance = 0.001f;

        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly UIApplication _application;
        private readonly ICameraExporter _cameraExporter;
        private readonly ISynchronizedEventQueue _eventQueue;
        private readonly ILogger _logger;
        private readonly ICadDispatcher _dispatcher;

        private bool _isCameraSyncEnabled;
        private Camera _lastCamera;

        /// <summary>
        /// View data of the last custom view exported when camera
        /// synchronization was enabled.
        ///
        /// Cached since exporting the view is a costly operation.
        /// When switching between custom views, the cache is reset.
        /// </summary>
        private ExportedViewData _currentExportedViewData;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitCameraSync"/> class.
        /// </summary>
        public RevitCameraSync(CurrentRenderingStateProvider currentRenderingStateProvider, UIApplication application, ICameraExporter cameraExporter, ISynchronizedEventQueue eventQueue, ICadDispatcher dispatcher, ILogger logger)
        {
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _application = application;
            _cameraExporter = cameraExporter;
            _eventQueue = eventQueue;
            _logger = logger;
            _dispatcher = dispatcher;

            _currentRenderingStateProvider.CurrentStateChanged += (sender, state) =>
            {
                // Reacts only when the sync flag actually flips. It then drops the last sent
                // camera and the cached export so both are rebuilt, and tells the live viewport,
                // if there is one, the new sync state.
                if (state.IsCameraSyncEnabled != _isCameraSyncEnabled)
                {
                    _lastCamera = null;
                    _currentExportedViewData = null;
                    _isCameraSyncEnabled = state.IsCameraSyncEnabled;
                    state.LiveViewport?.SetCameraSyncState(_eventQueue, _isCameraSyncEnabled);
                }
            };

            // All polling happens on Idling, which Revit raises while it is idle. Camera movements
            // are picked up here and not through view events.
            _application.Idling += (sender, args) => UpdateCameraSafe();

            _application.Application.DocumentChanged += OnDocumentChanged;
        }

        /// <summary>
        /// Exceptions are logged and swallowed so that a failing tick never propagates out of
        /// Revit's Idling handler.
        /// </summary>
        private void UpdateCameraSafe()
        {
            try
            {
                UpdateCamera();
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
            }
        }


        private void UpdateCamera()
        {
            // Ordered from cheapest to most costly. The view export and the camera calculation run
            // only after the rendering state checks pass.
            if (DoesRenderingStateAllowCameraSync() &&
                TryGetCurrentViewData(out var viewData) &&
                TryGetChangedCamera(viewData, out var camera))
            {
                SendCamera(camera);
            }
        }

        private bool DoesRenderingStateAllowCameraSync()
        {
            var renderingState = _currentRenderingStateProvider.CurrentState;
            if (!renderingState.IsCameraSyncEnabled || !renderingState.IsRunning)
            {
                return false;
            }

            // Assumes the rendered view's document is a RevitDocument, and reads its Revit
            // Document.
            var renderedDocument = ((RevitDocument)renderingState.RenderedView.Document).Document;
            if (!renderedDocument.IsValidObject)
            {
                return false;
            }

            var activeDocument = _application.ActiveUIDocument.Document;
            // Cameras are sent only while the rendered document is also the active one. Views in
            // other open documents are ignored.
            return renderedDocument.Equals(activeDocument);
        }

        private bool TryGetCurrentViewData(out ViewData viewData)
        {
            if (!TryGetActiveView3D(out var activeView))
            {
                viewData = null;
                return false;
            }

            if (activeView.IsPerspective)
            {
                // Re-exports only when the cached data belongs to a different view id, or when
                // there is no cached data yet. Moving around within the same perspective view
                // reuses the cached export.
                if (_currentExportedViewData?.CameraInfo?.ViewId != activeView.Id)
                {
                    _currentExportedViewData = _cameraExporter.ExportView(activeView);
                }

                viewData = _currentExportedViewData;
            }
            else
            {
                // When rendering a 3D view in Revit, the plugin itself does not
                // expose its camera values, so the UIView is needed here.
                var activeUiView = _application.ActiveUIDocument.GetOpenUIViews().Single(v => v.ViewId == activeView.Id);
                // Single throws if the active view has no open UIView, or more than one matching
                // open UIView.
                viewData = new UIViewData { View3D = activeView, UIView = activeUiView };
            }

            return true;
        }

        private bool TryGetActiveView3D(out View3D activeView3D)
        {
            activeView3D = _application.ActiveUIDocument.ActiveGraphicalView as View3D;
            return activeView3D != null;
        }

        private bool TryGetChangedCamera(ViewData viewData, out Camera camera)
        {
            camera = RevitCameraUtils.CalculateCamera(viewData);
            // True when the new camera differs from the last sent one by more than
            // CameraTolerance, so a camera that does not move is sent only once.
            return !RevitCameraUtils.ApproximatelyEquals(camera, _lastCamera, CameraTolerance);
        }

        private void SendCamera(Camera camera)
        {
            // Recorded before publishing, so later ticks compare against this camera even while
            // the asynchronous set is still queued.
            _lastCamera = camera;
            var liveViewport = _currentRenderingStateProvider.CurrentState.LiveViewport;
            // The viewport is read now and captured, so the queued call targets the viewport that
            // was current at send time.
            _eventQueue.Publish(async () => await liveViewport.SetCameraAsync(camera));
        }
    }
}
