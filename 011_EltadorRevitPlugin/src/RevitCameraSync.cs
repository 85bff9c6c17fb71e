/*
 * Keeps the live viewport's camera in step with Revit's active 3D view. On each Idling event it
 * computes the active view's camera and sends it only when it differs from the last one sent by
 * more than a small tolerance. Perspective views use exported view data cached in
 * _currentExportedViewData. That cache is refreshed when the active view changes or when
 * DocumentChanged reports the view as modified. Other 3D views are read through their open UIView.
 * Toggling sync in the rendering state clears both caches and informs the viewport.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.Revit;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Synchronizes the Revit's 3D view active camera with the rendered camera.
    /// </summary>
    public class RevitCameraSync
    {
        /// <summary>
        /// This tolerance is passed to ApproximatelyEquals, and camera changes within it are not
        /// sent.
        /// </summary>
        private const float CameraTolerance = 0.001f;

        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly UIApplication _application;
        private readonly CameraExporter _cameraExporter;
        private readonly ILogger _logger;

        private bool _isCameraSyncEnabled;
        private Camera? _lastCamera;
        private ExportedViewData? _currentExportedViewData;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitCameraSync"/> class.
        /// </summary>
        public RevitCameraSync(CurrentRenderingStateProvider currentRenderingStateProvider, UIApplication application, CameraExporter cameraExporter, ILogger logger)
        {
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _application = application;
            _cameraExporter = cameraExporter;
            _logger = logger;

            _currentRenderingStateProvider.CurrentStateChanged += (_, state) =>
            {
                // Only an actual toggle resets state. Clearing _lastCamera makes the next idle
                // tick send the camera even if it has not moved.
                if (state.IsCameraSyncEnabled != _isCameraSyncEnabled)
                {
                    _lastCamera = null;
                    _currentExportedViewData = null;

                    // Ensure the camera does not diverge when camera sync is turned off.
                    _isCameraSyncEnabled = state.IsCameraSyncEnabled;
                    state.LiveViewport?.SetCameraSyncState(_isCameraSyncEnabled);
                }
            };

            _application.Idling += (_, args) =>
            {
                // Idling fires repeatedly while Revit is idle, so this serves as the polling loop.
                // Exceptions are logged instead of escaping into Revit's event.
                UpdateCameraSafe();
            };

            _application.Application.DocumentChanged += OnDocumentChanged;
        }

        private void OnDocumentChanged(object? sender, DocumentChangedEventArgs e)
        {
            if (!DoesRenderingStateAllowCameraSync() ||
                !TryGetActiveView3D(out var activeView3D))
            {
                return;
            }

            // Only perspective views use the cached export, so it is re-exported only when this
            // exact view was among the modified View3D elements.
            if (activeView3D.IsPerspective && e.GetModifiedElementIds(new ElementClassFilter(typeof(View3D)))
                                                .Contains(activeView3D.Id))
            {
                _currentExportedViewData = _cameraExporter.ExportView(activeView3D);
            }
        }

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
            if (DoesRenderingStateAllowCameraSync() &&
                TryGetCurrentViewData(out var currentViewData) &&
                TryGetChangedCamera(currentViewData, out var camera))
            {
                SendCamera(camera);
            }
        }

        private bool DoesRenderingStateAllowCameraSync()
        {
            var state = _currentRenderingStateProvider.CurrentState;
            // Sync requires both the enabled flag and a running renderer. After that, only the
            // rendered document is synced, and only while it is valid and is the active document.
            if (!state.IsCameraSyncEnabled || !state.IsRunning)
                return false;

            var view = (RevitDocument)state.RenderedView!.Document;
            if (!view.Document.IsValidObject)
                return false;

            var activeDocument = _application.ActiveUIDocument.Document;
            return view.Document.Equals(activeDocument);
        }

        private bool TryGetCurrentViewData(out ViewData? viewData)
        {
            if (!TryGetActiveView3D(out var activeView3D))
            {
                viewData = null;
                return false;
            }

            if (activeView3D.IsPerspective)
            {
                // The view is re-exported when the cache is empty or belongs to another view.
                // Otherwise the copy kept current by OnDocumentChanged is reused.
                if (_currentExportedViewData?.CameraInfo.ViewId != activeView3D.Id)
                {
                    _currentExportedViewData = _cameraExporter.ExportView(activeView3D);
                }

                viewData = _currentExportedViewData;
            }
            else
            {
                // Single throws unless exactly one open UI view matches the active view id, and
                // UpdateCameraSafe logs that exception.
                var activeUIView = _application.ActiveUIDocument.GetOpenUIViews()
                    .Single(v => v.ViewId == activeView3D.Id);

                viewData = new UIViewData()
                {
                    View3D = activeView3D,
                    UIView = activeUIView
                };
            }

            return true;
        }

        private bool TryGetActiveView3D(out View3D? activeView3D)
        {
            var uiDocument = _application.ActiveUIDocument;

            activeView3D = uiDocument.ActiveGraphicalView as View3D;
            return activeView3D != null;
        }

        private bool TryGetChangedCamera(ViewData viewData, out Camera camera)
        {
            camera = RevitCameraUtils.CalculateCamera(viewData);

            // The camera counts as changed when it is not within CameraTolerance of the last
            // camera sent.
            return !RevitCameraUtils.ApproximatelyEquals(camera, _lastCamera, CameraTolerance);
        }

        private void SendCamera(Camera camera)
        {
            // The camera is recorded before sending, so the next idle comparison is made against
            // it.
            _lastCamera = camera;
            _currentRenderingStateProvider.CurrentState.LiveViewport!.SetCamera(camera);
        }
    }
}
