using Eltador.BasicTypes;

namespace Eltador.Renderer
{
    /// <summary>
    /// The projection mode the renderer camera is in: perspective, two-point or orthographic.
    /// </summary>
    public class EltadorCameraProjectionState : ObservableObject, IEltadorCameraProjectionState
    {
        private ProjectionModes _projectionMode = ProjectionModes.PERSPECTIVE;

        public bool IsInOrthographicMode => _projectionMode == ProjectionModes.ORTHOGRAPHIC;

        public bool IsInTwoPointMode => _projectionMode == ProjectionModes.TWO_POINT;

        public bool IsInPerspectiveMode => _projectionMode == ProjectionModes.PERSPECTIVE;

        public void SetToProjectionMode(ProjectionModes projectionMode)
        {
            if (_projectionMode == projectionMode)
            {
                return;
            }

            _projectionMode = projectionMode;
            RaisePropertyChanged(nameof(IsInOrthographicMode));
            RaisePropertyChanged(nameof(IsInTwoPointMode));
            RaisePropertyChanged(nameof(IsInPerspectiveMode));
        }

        public ProjectionModes GetProjectionMode()
        {
            return _projectionMode;
        }
    }
}
