using Eltador.BasicTypes;
using GlmSharp;

namespace Eltador.Renderer
{
    /// <summary>
    /// Keeps the camera properties a host overwrites while it syncs its camera to Eltador. Overrides
    /// are only taken while the sync is active; each change is announced so the renderer settings
    /// follow.
    /// </summary>
    public abstract class EltadorCameraSyncBase : ObservableObject, IEltadorCameraSync
    {
        private readonly ICameraSyncState _cameraSyncState;
        private FieldOfView? _overwrittenFieldOfView;
        private bool? _overwrittenTwoPointPerspective;
        private vec4? _overwrittenOrthographicWindow;

        protected EltadorCameraSyncBase(ICameraSyncState cameraSyncState)
        {
            _cameraSyncState = cameraSyncState;
        }

        public FieldOfView? OverwrittenFieldOfView
        {
            get => _overwrittenFieldOfView;
            private set => SetProperty(ref _overwrittenFieldOfView, value);
        }

        public bool? OverwrittenTwoPointPerspective
        {
            get => _overwrittenTwoPointPerspective;
            private set => SetProperty(ref _overwrittenTwoPointPerspective, value);
        }

        public vec4? OverwrittenOrthographicWindow
        {
            get => _overwrittenOrthographicWindow;
            private set => SetProperty(ref _overwrittenOrthographicWindow, value);
        }

        /// <summary>
        /// An orthographic window wins over two-point, which wins over a plain perspective override.
        /// </summary>
        public ProjectionModes? GetOverwrittenProjectionMode()
        {
            if (OverwrittenOrthographicWindow != null)
            {
                return ProjectionModes.ORTHOGRAPHIC;
            }

            if (OverwrittenTwoPointPerspective == true)
            {
                return ProjectionModes.TWO_POINT;
            }

            return OverwrittenTwoPointPerspective != null || OverwrittenFieldOfView != null
                ? ProjectionModes.PERSPECTIVE
                : null;
        }

        public void ResetCameraSync()
        {
            OverwrittenFieldOfView = null;
            OverwrittenTwoPointPerspective = null;
            OverwrittenOrthographicWindow = null;
        }

        public bool TrySetOverwrittenFieldOfView(FieldOfView? fov)
        {
            if (!_cameraSyncState.SyncHostAppToEltador)
            {
                return false;
            }

            OverwrittenFieldOfView = fov;
            return true;
        }

        public bool TrySetOverwrittenTwoPointPerspective(bool? twoPointPerspective)
        {
            if (!_cameraSyncState.SyncHostAppToEltador)
            {
                return false;
            }

            OverwrittenTwoPointPerspective = twoPointPerspective;
            return true;
        }

        public bool TrySetOverwrittenOrthographicWindow(vec4? orthographicWindow)
        {
            if (!_cameraSyncState.SyncHostAppToEltador)
            {
                return false;
            }

            OverwrittenOrthographicWindow = orthographicWindow;
            return true;
        }
    }
}
