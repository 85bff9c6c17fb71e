using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Localization;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.RenderingSync;
using Eltador.Async;
using Eltador.Threading;
using GlmSharp;

namespace Eltador.Revit.Plugin.Views
{
    public partial class RevitLiveCameraObserver
    {
        private readonly UIControlledApplication _application;

        private readonly ICadDispatcher _dispatcher;

        private readonly ILogger _logger;

        private readonly RevitLiveCamera _revitLiveCamera;
        
        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
        
        private readonly ISynchronizedEventQueue _eventQueue;

        private Camera _lastCamera;

        private FamilyInstance _cameraInstance;

        /// <summary>
        /// Position tolerance for spotting renderer camera movement.
        /// </summary>
        public const float MaxDelta = 0.01f;

        /// <summary>
        ///     Initializes the view change observer.
        /// </summary>
        public RevitLiveCameraObserver(
            UIControlledApplication application,
            ICadDispatcher dispatcher,
            ILogger logger,
            RevitLiveCamera revitLiveCamera,
            CurrentRenderingStateProvider currentRenderingStateProvider,
            ISynchronizedEventQueue eventQueue)
        {
            _application = application;
            _dispatcher = dispatcher;
            _logger = logger;
            _revitLiveCamera = revitLiveCamera;
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _eventQueue = eventQueue;

            // Events are bound in the constructor; Shutdown unbinds Idling and DocumentChanged but
            // not CurrentStateChanged.
            BindToEvents();
        }

        public ElementId RevitLiveCameraId
        {
            get
            {
                // A deleted or stale instance reports null in place of an id.
                if (_cameraInstance == null || !_cameraInstance.IsValidObject)
                {
                    return null;
                }

                return _cameraInstance.Id;
            }
        }

        public void Shutdown()
        {
            _application.Idling -= OnIdling;
            _application.ControlledApplication.DocumentChanged -= OnDocumentChanged;
        }

        /// <summary>
        ///     Binds to various Revit and Eltador events.
        /// </summary>
        private void BindToEvents()
        {
            _application.ControlledApplication.DocumentChanged += OnDocumentChanged;
            _application.Idling += OnIdling;
            _currentRenderingStateProvider.CurrentStateChanged += OnCurrentRendererStateChanged;
        }

        /// <summary>
        ///     Gets called when the Revit Application waits for user action after a complete task.
        /// </summary>
        private void OnIdling(object sender, IdlingEventArgs idlingEventArgs)
        {
            if (ReadEltadorCamera())
            {
                // Keeps Idling firing without delay while live sync is active, so the camera
                // follows the renderer closely.
                idlingEventArgs.SetRaiseWithoutDelay();
            }
        }

        /// <summary>
        ///     Read camera changes in Eltador and update the Revit Live Camera if necessary.
        /// </summary>
        private bool ReadEltadorCamera()
        {
            var renderingState = _currentRenderingStateProvider.CurrentState;

            if (!renderingState.IsLiveCameraEnabled || renderingState.LiveViewport == null)
            {
                return false;
            }

            // Check if there is an active camera instance.
            if (_cameraInstance == null || !_cameraInstance.IsValidObject)
            {
                return false;
            }

            Camera eltadorCamera;
            try
            {
                // Blocks the Revit thread until the capture completes; any failure skips this
                // tick.
                var frameInfo = renderingState.LiveViewport.CaptureCurrentViewportAsync().GetAwaiter().GetResult();
                eltadorCamera = frameInfo.Camera;
                var revitDocument = (RevitDocument) frameInfo.Document;
                // Frames from another document are ignored so the camera is never edited across
                // documents.
                if (!_cameraInstance.Document.Equals(revitDocument.Document))
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            
            // Let's only update if we've actually changed something
            if (HasCameraTransformationChanged(eltadorCamera))
            {
                // Stored before the write, so a failing transaction is not retried for the same
                // camera.
                _lastCamera = eltadorCamera;
                using (var transaction = new SafeTransaction(_cameraInstance.Document, Eltador.Localization.Revit.LiveCamera_Update_Name))
                {
                    _revitLiveCamera.SetCameraParams(_cameraInstance, eltadorCamera);
                    transaction.Commit();
                }
            }

            // True whenever sync is active, even without a change, so polling stays fast.
            return true;
        }

        /// <summary>
        ///     Gets called when the rendering mode changed.
        /// </summary>
        private void OnCurrentRendererStateChanged(object sender, RenderingState renderingState)
        {
            // Marshalled through the dispatcher because Revit documents can only be changed from
            // the API thread.
            _dispatcher.InvokeAsync(() => CreateOrDeleteLiveCameraInstance(renderingState.RenderedView.Document), DispatchSource.Internal).FireAndForget(e => _logger.LogException(e));
        }

        /// <summary>
        ///     Creates or deletes the Revit Live Camera in the current document, depending
        ///     on if Eltador is rendering and if it should be displayed.
        /// </summary>
        /// <param name="cadDocument">The current cad document.</param>
        private void CreateOrDeleteLiveCameraInstance(ICadDocument cadDocument)
        {
            // Check if the document is valid
            if (!((RevitDocument) cadDocument).Document.IsValidObject)
            {
                return;
            }

            // State is cleared first so that every early return leaves no stale instance for
            // idling to update.
            _cameraInstance = null;
            _lastCamera = null;

            var renderingState = _currentRenderingStateProvider.CurrentState;

            // Create if the live camera should be displayed.
            if (renderingState.IsLiveCameraEnabled && renderingState.LiveViewport != null)
            {
                Camera eltadorCamera;
                try
                {
                    var snapshot = renderingState.LiveViewport.CaptureCurrentViewportAsync().GetAwaiter().GetResult();
                    eltadorCamera = snapshot.Camera;
                    if (!cadDocument.Equals(snapshot.Document))
                    {
                        // The renderer shows another document, so this one loses its cameras.
                        _revitLiveCamera.RemoveAllCamerasFromDocument(cadDocument);
                        return;
                    }
                }
                catch (System.Exception)
                {
                    return;
                }
                _cameraInstance = _revitLiveCamera.EnsureOneCameraInDocument(cadDocument, eltadorCamera);
                _lastCamera = eltadorCamera;
                return;
            }

            // Delete if Eltador is not rendering or live camera is not enabled.
            _revitLiveCamera.RemoveAllCamerasFromDocument(cadDocument);
        }

        /// <summary>
        ///     Compares a camera with the last known camera and checks, if the 
        ///     transformation has changed.
        /// </summary>
        /// <param name="camera">Eltador's camera model.</param>
        /// <returns>Whether or not the camera transformation has changed</returns>
        private bool HasCameraTransformationChanged(Camera camera)
        {
            // A null last camera or a change of camera kind counts as changed.
            if (_lastCamera is PerspectiveCamera lastPerspectiveCamera && camera is PerspectiveCamera perspectiveCamera)
            {
                return !dvec3.ApproxEqual(lastPerspectiveCamera.Position, perspectiveCamera.Position, MaxDelta) ||
                       !(Math.Abs(dquat.Dot(lastPerspectiveCamera.Orientation, perspectiveCamera.Orientation)) > 0.99f);
            }

            if (_lastCamera is OrthogonalCamera lastOrthogonalCamera && camera is OrthogonalCamera orthogonalCamera)
            {
                // The ortho window is not compared, so a zoom change alone does not trigger an
                // update.
                return !(dvec3.ApproxEqual(lastOrthogonalCamera.Position, orthogonalCamera.Position, MaxDelta) &&
                       Math.Abs(dquat.Dot(lastOrthogonalCamera.Orientation, orthogonalCamera.Orientation)) > 0.99f);
            }

            return true;
        }
    }
}
