/*
 * Applies camera parameters to the renderer through the camera API. It adjusts orthographic
 * requests when ortho is not allowed or when the view first enters it. Set and SetAsync both run
 * SetInternalAsync, but only SetAsync waits for fly-to transitions and reports how they ended.
 * While an aggregation context is open, every set call is merged into it instead of reaching the
 * renderer. Disposing the context sends the merged parameters in one SetAsync call. Only one
 * context may be open at a time, tracked by _aggregationContext.
 */
using Eltador.Hmd;
using Eltador.RendererApi;
using GlmSharp;
using System;
using System.Threading.Tasks;
using static Eltador.RendererApi.EltadorAPI;

namespace Eltador.Renderer
{
    public class RendererCameraSetter : IRendererCameraSetter
    {
        #region Private Fields

        private readonly IEltadorInstance _eltadorInstance;
        private readonly PanoramaCaptureState _panoramaCaptureState;
        private readonly IHmdState _hmdState;
        /// <summary>
        /// Resolved only when CanSetOrthographic reads GuiMode, which happens only if the HMD is
        /// off.
        /// </summary>
        private readonly Lazy<IApplicationState> _applicationState;
        private readonly INavigationState _navigationState;
        /// <summary>
        /// Non-null exactly while an aggregation context is open; SetInternalAsync checks it first
        /// and diverts calls into it.
        /// </summary>
        private CameraAggregationContext? _aggregationContext;

        #endregion

        #region Constructors

        public RendererCameraSetter(IEltadorInstance eltadorInstance, PanoramaCaptureState panoramaCaptureState,
            IHmdState hmdState, Lazy<IApplicationState> applicationState, INavigationState navigationState)
        {
            _eltadorInstance = eltadorInstance;
            _panoramaCaptureState = panoramaCaptureState;
            _hmdState = hmdState;
            _applicationState = applicationState;
            _navigationState = navigationState;
        }

        #endregion

        #region Public Methods

        public void Set(CameraParams camera, CameraTransitionFlags transitionFlags = CameraTransitionFlags.NONE)
        {
            // We want to set the camera synchronously, but not synchronously wait for the transition.
            // Because not waiteing while already doing that would be bad, we call the internal method explicitly here.
            SetInternalAsync(camera, transitionFlags).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Unlike Set, awaits fly-to transitions, so the task ends when the transition does and can
        /// report Interrupted or Failed.
        /// </summary>
        public Task<SetCameraResult> SetAsync(CameraParams camera,
            CameraTransitionFlags transitionFlags = CameraTransitionFlags.NONE)
        {
            return SetInternalAsync(camera, transitionFlags, true);
        }

        /// <summary>
        /// With awaitTransition false the camera is set without waiting, even for fly-to flags. No
        /// await is then reached, so the returned task is already complete and Set's GetResult
        /// returns at once.
        /// </summary>
        private async Task<SetCameraResult> SetInternalAsync(CameraParams camera,
            CameraTransitionFlags transitionFlags = CameraTransitionFlags.NONE, bool awaitTransition = false)
        {
            // While a context is open nothing reaches the renderer: changes merge and the caller
            // gets Aggregated. The real outcome comes later in the context's CameraResultTask.
            if (_aggregationContext != null)
            {
                _aggregationContext.AggregateCameraChanges(camera, transitionFlags);
                return SetCameraResult.Aggregated;
            }

            if (IsSwitchingToOrthographic(camera))
            {
                // Orthographic is refused under an HMD, in the video editor GUI, or during
                // panorama capture; the request is downgraded to perspective and the ortho window
                // zeroed.
                if (!CanSetOrthographic)
                {
                    camera.ProjectionType = ProjectionType.PERSPECTIVE;
                    camera.OrthoWindow = new vec4();
                }
                else if (!IsCurrentlyRenderingOrthographic())
                {
                    // Entering ortho from perspective replaces the caller's flags outright. An
                    // explicit ortho window applies instantly; otherwise the camera flies to
                    // target. Any other caller flags, SET_FLY_MODE included, are dropped here.
                    transitionFlags = camera.ActiveFields.HasFlag(CameraFlags.ORTHO_WINDOW)
                        ? CameraTransitionFlags.NONE
                        : CameraTransitionFlags.FLY_TO_TARGET;

                    camera.ProjectionType = ProjectionType.ORTHO;
                }
            }

            // Stays Complete if the camera API is unavailable or the call is not awaited.
            var result = SetCameraResult.Complete;
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                if (apiScope.TryGetCameraApi(out var api))
                {
                    // Only this branch waits for the renderer. For example, Set with FLY_TO_TARGET
                    // goes to SetCamera and returns Complete before the flight ends.
                    if ((transitionFlags.HasFlag(CameraTransitionFlags.FLY_TO_TARGET) || transitionFlags.HasFlag(CameraTransitionFlags.OPTIONAL_FLY_TO_TARGET)) && awaitTransition)
                    {
                        var transitionResult = await api.SetCameraWithTransitionResult(camera, transitionFlags);
                        result = GetResult(transitionResult);
                    }
                    else
                    {
                        api.SetCamera(camera, transitionFlags);
                    }
                }
            }

            // Runs after the camera call and only moves walk mode to fly mode; other modes are
            // left alone.
            if (transitionFlags.HasFlag(CameraTransitionFlags.SET_FLY_MODE))
            {
                if (_navigationState.ActiveMode == MovementMode.WALK_MODE)
                {
                    _navigationState.ActiveMode = MovementMode.FLY_MODE;
                }
            }
            return result;
        }

        private SetCameraResult GetResult(CameraTransitionResult transitionResult)
        {
            // A non-success API result outranks the transition state, so a failed call reports
            // Failed even if the transition says interrupted.
            if (transitionResult.EltadorResult != EltadorResult.SUCCESS)
            {
                return SetCameraResult.Failed;
            }
            if (transitionResult.TransitionResult == CameraTransitionEnded.INTERRUPTED)
            {
                return SetCameraResult.Interrupted;
            }
            return SetCameraResult.Complete;
        }

        /// <summary>
        /// True when the renderer is already ortho and the new params leave projection type unset,
        /// so the current ortho projection would carry over.
        /// </summary>
        private bool IsStayingInOrthographic(CameraParams camera)
        {
            return IsCurrentlyRenderingOrthographic() && !camera.ActiveFields.HasFlag(CameraFlags.PROJECTION_TYPE);
        }

        private static bool IsSwitchingToOrthographic(CameraParams camera)
        {
            return camera.ActiveFields.HasFlag(CameraFlags.PROJECTION_TYPE) && camera.ProjectionType == ProjectionType.ORTHO;
        }

        /// <summary>
        /// Is the current camera mode Orthographic or close to it, depending on the current animation mode.
        /// </summary>
        private bool IsCurrentlyRenderingOrthographic()
        {
            // Returns false when the camera API is unavailable or GetCamera fails, so callers then
            // treat the view as perspective.
            using var apiScope = _eltadorInstance.BeginApiScope();
            if (apiScope.TryGetCameraApi(out var apiInstance))
            {
                if (apiInstance.GetCamera(out var currentCamera) == EltadorResult.SUCCESS)
                {
                    return currentCamera.ActiveFields.HasFlag(CameraFlags.PROJECTION_TYPE) &&
                           currentCamera.ProjectionType == ProjectionType.ORTHO;
                }
                return false;
            }

            return false;
        }

        public ICameraAggregationContext OpenCameraAggregationContext()
        {
            // Contexts do not nest: opening a second one before the first is disposed throws.
            if (_aggregationContext != null)
            {
                throw new InvalidOperationException("Context already open!");
            }
            _aggregationContext = new CameraAggregationContext(this);
            return _aggregationContext;
        }

        private Task<SetCameraResult> CloseCameraAggregationContextAsync(CameraParams camera, CameraTransitionFlags transitionFlags)
        {
            // Cleared first so the SetAsync below reaches the renderer instead of being merged
            // back into the closing context.
            _aggregationContext = null;
            // Unlike SetInternalAsync, this also covers staying in ortho when the merged params
            // leave projection unset, and rewrites the merged flags even if ortho is already
            // active.
            if (IsSwitchingToOrthographic(camera) || IsStayingInOrthographic(camera))
            {
                if (!CanSetOrthographic)
                {
                    camera.ProjectionType = ProjectionType.PERSPECTIVE;
                    camera.OrthoWindow = new vec4();
                }
                else
                {
                    transitionFlags = camera.ActiveFields.HasFlag(CameraFlags.ORTHO_WINDOW)
                        ? CameraTransitionFlags.NONE
                        : CameraTransitionFlags.FLY_TO_TARGET;

                    camera.ProjectionType = ProjectionType.ORTHO;
                }
            }
            // SetAsync runs the orthographic checks in SetInternalAsync again and waits for any
            // fly-to transition.
            return SetAsync(camera, transitionFlags);
        }

        public bool CanSetFullPositionAndOrientation(CameraParams camera)
        {
            // False only when the params request ortho and CanSetOrthographic forbids it, because
            // SetInternalAsync would then fall back to perspective.
            return !camera.ActiveFields.HasFlag(CameraFlags.PROJECTION_TYPE) ||
                   camera.ProjectionType != ProjectionType.ORTHO ||
                   CanSetOrthographic;
        }

        public void StripRollFromCurrentCamera(CameraTransitionFlags transitionFlags = CameraTransitionFlags.NONE)
        {
            using var apiScope = _eltadorInstance.BeginApiScope();
            if (apiScope.TryGetCameraApi(out var api))
            {
                api.GetCamera(out var camera);
                // Roll is removed in double precision and cast back; 1e-8 is the tolerance passed
                // to RemoveRoll and is reused below as the no-change threshold.
                camera.Orientation = (quat)Calculator.RemoveRoll((dquat)camera.Orientation, out var rollMagnitude, 1e-8);
                // A roll at or below 1e-8 leaves the camera untouched, so no camera set or
                // transition is issued.
                if (rollMagnitude <= 1e-8)
                {
                    // Skip call to camera, no need to modify
                    return;
                }

                // Goes through Set, so an open aggregation context absorbs this change too.
                Set(camera, transitionFlags);
            }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// All three must hold: no HMD, GUI not in video editor mode, and no panorama capture. The
        /// check runs on each read and is not cached.
        /// </summary>
        private bool CanSetOrthographic => !_hmdState.IsEnabled && _applicationState.Value.GuiMode != GuiMode.VideoEditor && !_panoramaCaptureState.IsRunning;
        #endregion

        #region CameraAggregationContext

        /// <summary>
        /// Merges camera changes while open; _aggregationContext in the outer class routes every
        /// set call here until disposal.
        /// </summary>
        private class CameraAggregationContext : Disposable, ICameraAggregationContext
        {
            #region Fields

            /// <summary>
            /// Takes only the fields flagged active in incoming params; a later call overwrites an
            /// earlier value of the same field.
            /// </summary>
            private CameraParams _aggregatedCameraChanges;
            /// <summary>
            /// Flags are OR-ed, so FLY_TO_TARGET followed by SET_FLY_MODE yields FLY_TO_TARGET |
            /// SET_FLY_MODE.
            /// </summary>
            private CameraTransitionFlags _aggregatedTransitionFlags;
            private readonly RendererCameraSetter _rendererCameraSetter;
            private bool _disposed;

            #endregion

            #region Properties

            /// <summary>
            /// Null until disposal; then holds the task from the single SetAsync that applies the
            /// merged changes.
            /// </summary>
            public Task<SetCameraResult>? CameraResultTask { get; private set; }

            #endregion

            #region Constructors

            public CameraAggregationContext(RendererCameraSetter rendererCameraSetter)
            {
                _rendererCameraSetter = rendererCameraSetter;
            }

            #endregion

            #region Public Methods

            public void AggregateCameraChanges(CameraParams camera, CameraTransitionFlags transitionFlags)
            {
                _aggregatedTransitionFlags |= transitionFlags;
                if (camera.ActiveFields.HasFlag(CameraFlags.POSITION))
                {
                    _aggregatedCameraChanges.Position = camera.Position;
                }

                if (camera.ActiveFields.HasFlag(CameraFlags.ORIENTATION))
                {
                    _aggregatedCameraChanges.Orientation = camera.Orientation;
                }

                if (camera.ActiveFields.HasFlag(CameraFlags.PROJECTION_TYPE))
                {
                    _aggregatedCameraChanges.ProjectionType = camera.ProjectionType;
                }

                if (camera.ActiveFields.HasFlag(CameraFlags.AUTOEXPOSURE))
                {
                    _aggregatedCameraChanges.AutoExposure = camera.AutoExposure;
                }

                if (camera.ActiveFields.HasFlag(CameraFlags.DOF_AMOUNT))
                {
                    _aggregatedCameraChanges.DofAmount = camera.DofAmount;
                }

                if (camera.ActiveFields.HasFlag(CameraFlags.DOF_AUTOFOCUS))
                {
                    _aggregatedCameraChanges.DofAutoFocus = camera.DofAutoFocus;
                }

                if (camera.ActiveFields.HasFlag(CameraFlags.DOF_DISTANCE))
                {
                    _aggregatedCameraChanges.DofDistance = camera.DofDistance;
                }

                if (camera.ActiveFields.HasFlag(CameraFlags.EXPOSURE))
                {
                    _aggregatedCameraChanges.Exposure = camera.Exposure;
                }

                if (camera.ActiveFields.HasFlag(CameraFlags.FOV))
                {
                    // Field of view is copied together with its type through SetFov rather than as
                    // a plain field.
                    _aggregatedCameraChanges.SetFov(camera.Fov, camera.FovType);
                }

                if (camera.ActiveFields.HasFlag(CameraFlags.GLOBAL_BBOX_VIEW))
                {
                    _aggregatedCameraChanges.GlobalBBoxView = camera.GlobalBBoxView;
                }

                if (camera.ActiveFields.HasFlag(CameraFlags.ORTHO_WINDOW))
                {
                    _aggregatedCameraChanges.OrthoWindow = camera.OrthoWindow;
                }

                if (camera.ActiveFields.HasFlag(CameraFlags.RESOLUTION))
                {
                    _aggregatedCameraChanges.Resolution = camera.Resolution;
                }

                if (camera.ActiveFields.HasFlag(CameraFlags.TWO_POINT))
                {
                    _aggregatedCameraChanges.TwoPoint = camera.TwoPoint;
                }
            }

            #endregion

            #region Disposable Base Class Methods

            protected override void Dispose(bool disposing)
            {
                // Guards against repeat disposal, which would otherwise send the merged changes
                // twice and clear the outer context a second time.
                if (_disposed)
                    return;
                _disposed = true;
                CameraResultTask = _rendererCameraSetter.CloseCameraAggregationContextAsync(_aggregatedCameraChanges, _aggregatedTransitionFlags);
            }

            #endregion
        }

        #endregion
    }
}
