/*
 * Keeps a live rendering viewport's camera in step with the active Revit 3D view. On each Idling
 * event, the update first checks that the rendering state allows syncing for the active document.
 * It then builds view data for the active 3D view and computes a camera from it. If that camera
 * differs from the last one sent beyond the tolerance, a SetCameraAsync call is published to the
 * event queue. Toggling camera sync clears the cached camera and view data and passes the new
 * state to the viewport. Exceptions from the update are logged rather than propagated into Revit.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Eltador.Async;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.CheckUpdate;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.RenderingSync;
using Eltador.Threading;
using Timer = System.Threading.Timer;

namespace Eltador.Revit.Plugin.Views
{
    public partial class RevitCameraSync
    {
        /// <summary>
        /// Tolerance passed to RevitCameraUtils.ApproximatelyEquals; a camera within it of the last
        /// sent camera is not sent again.
        /// </summary>
        private const float CameraTolerance = 0.001f;

        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly UIApplication _application;
        private readonly ICameraExporter _cameraExporter;
        private readonly ISynchronizedEventQueue _eventQueue;
        private readonly ILogger _logger;
        private readonly ICadDispatcher _dispatcher;

        /// <summary>
        /// Mirrors the last seen IsCameraSyncEnabled value, so only an actual flip resets the
        /// caches.
        /// </summary>
        private bool _isCameraSyncEnabled;
        private Camera _lastCamera;
        private ExportedViewData _currentExportedViewData;

        public RevitCameraSync(CurrentRenderingStateProvider currentRenderingStateProvider, UIApplication application, ICameraExporter cameraExporter, ISynchronizedEventQueue eventQueue, ICadDispatcher dispatcher, ILogger logger)
        {
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _application = application;
            _cameraExporter = cameraExporter;
            _eventQueue = eventQueue;
            _logger = logger;
            _dispatcher = dispatcher;
            // The handler runs on every state change but acts only when the sync flag flips.
            // Clearing _lastCamera and the cached export means later updates neither compare
            // against nor reuse data from before the switch.
            _currentRenderingStateProvider.CurrentStateChanged += (sender, state) =>
            {
                if (state.IsCameraSyncEnabled != _isCameraSyncEnabled)
                {
                    _lastCamera = null;
                    _currentExportedViewData = null;
                    _isCameraSyncEnabled = state.IsCameraSyncEnabled;
                    state.LiveViewport?.SetCameraSyncState(_eventQueue, _isCameraSyncEnabled);
                }
            };

            _application.Idling += (sender, args) => UpdateCameraSafe();
            _application.Application.DocumentChanged += OnDocumentChanged;
        }

        /// <summary>
        /// Any exception from the update is logged and dropped here, for example one thrown by
        /// Single when the active view has no matching open UI view.
        /// </summary>
        private void UpdateCameraSafe()
        {
            try
            {
                UpdateCamera();
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
        }

        private void UpdateCamera()
        {
            if (!DoesRenderingStateAllowCameraSync())
            {
                return;
            }

            if (!TryGetCurrentViewData(out var viewData))
            {
                return;
            }

            if (!TryGetChangedCamera(viewData, out var camera))
            {
                return;
            }

            SendCamera(camera);
        }

        private bool DoesRenderingStateAllowCameraSync()
        {
            var state = _currentRenderingStateProvider.CurrentState;

            if (!state.IsCameraSyncEnabled || !state.IsRunning)
            {
                return false;
            }

            // The rendered view's document must be a RevitDocument that is still valid and is the
            // active document; otherwise this idle tick does nothing.
            var d1 = ((RevitDocument)state.RenderedView.Document).Document;
            if (!d1.IsValidObject)
            {
                return false;
            }

            var d2 = _application.ActiveUIDocument.Document;
            if (!d1.Equals(d2))
            {
                return false;
            }

            return true;
        }

        private bool TryGetCurrentViewData(out ViewData viewData)
        {
            if (!TryGetActiveView3D(out var activeView))
            {
                viewData = null;
                return false;
            }

            // Perspective views go through CameraExporter, and the result is cached by view id, so
            // the export reruns only when the active view changes. Other views are described by
            // their open UIView instead.
            if (activeView.IsPerspective)
            {
                if (_currentExportedViewData?.CameraInfo?.ViewId != activeView.Id)
                {
                    _currentExportedViewData = _cameraExporter.ExportView(activeView);
                }

                viewData = _currentExportedViewData;
            }
            else
            {
                // Single throws unless exactly one open UI view carries the active view's id.
                var uiView = _application.ActiveUIDocument.GetOpenUIViews().Single(v => v.ViewId == activeView.Id);
                viewData = new UIViewData()
                {
                    View3D = activeView,
                    UIView = uiView,
                };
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

            if (RevitCameraUtils.ApproximatelyEquals(camera, _lastCamera, CameraTolerance))
            {
                return false;
            }

            return true;
        }

        private void SendCamera(Camera camera)
        {
            // The camera is recorded when it is queued, not when the viewport applies it, so later
            // comparisons are made against the last camera queued.
            _lastCamera = camera;

            // The viewport is read here and captured by the lambda, so the queued call targets the
            // viewport current at publish time.
            var liveViewport = _currentRenderingStateProvider.CurrentState.LiveViewport;
            _eventQueue.Publish(async () =>
            {
                await liveViewport.SetCameraAsync(camera);
            });
        }
    }
}
