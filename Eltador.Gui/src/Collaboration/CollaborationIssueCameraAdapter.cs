using System;
using System.Threading.Tasks;
using Eltador.Collaboration;
using Eltador.RendererApi;

namespace Eltador.Gui.Collaboration
{
    public class CollaborationIssueCameraAdapter
    {
        private readonly IEltadorInstance _instance;
        /// <summary>
        /// Shared by MoveCameraTo and ResetCamera so that both camera changes use the same
        /// transition behaviour.
        /// </summary>
        // The renderer API has no speed flag; its own fly speed is used.
        private const CameraTransitionFlags MoveCameraTransitionFlags = CameraTransitionFlags.FLY_TO_TARGET
                                                                      | CameraTransitionFlags.OPTIONAL_FLY_TO_TARGET;

        public CollaborationIssueCameraAdapter(IEltadorInstance instance)
        {
            _instance = instance;
        }

        /// <summary>
        /// Sets the given <paramref name="viewport"/> camera to the current camera of the Eltador instance.
        /// </summary>
        public void SetCameraToCurrentEltadorCamera(IViewport viewport)
        {
            using (var scope = _instance.BeginApiScope())
            {
                // If the camera API is unavailable or reading the camera fails, the viewport keeps
                // its previous position and orientation.
                if (scope.TryGetCameraApi(out var cameraApi)
                 && cameraApi.GetCamera(out var eltadorCamera) == EltadorResult.OK)
                {
                    viewport.CameraPosition = eltadorCamera.Position;
                    viewport.CameraOrientation = eltadorCamera.Orientation;
                }
            }
        }

        /// <summary>
        /// Moves the current camera of the Eltador instance to the given <paramref name="viewport"/> camera.
        /// </summary>
        public Task<bool> MoveCameraToAsync(IViewport viewport)
        {
            // Runs on a thread-pool thread because MoveCameraTo blocks until the renderer reports
            // rendered frames.
            return Task.Run(() => MoveCameraTo(viewport));
        }

        public bool MoveCameraTo(IViewport viewport)
        {
            using (var scope = _instance.BeginApiScope())
            {
                if (scope.TryGetCameraApi(out var cameraApi)
                 && scope.TryGetWorldApi(out var worldApi))
                {
                    var cameraParams = new EltadorAPI.CameraParams
                    {
                        Position = viewport.CameraPosition.Value,
                        Orientation = viewport.CameraOrientation.Value
                    };
                    // Returns true only if the camera was set and the frame wait also succeeded;
                    // if SetCamera fails, the wait is skipped.
                    return cameraApi.SetCamera(ref cameraParams, MoveCameraTransitionFlags) == EltadorResult.OK
                        && worldApi.WaitForNumFramesRendered(1) == EltadorResult.OK;
                }

                return false;
            }
        }

        /// <summary>
        /// Resets the camera to an upright position and updates the camera orientation to upside.
        /// </summary>
        public bool ResetCamera()
        {
            using (var scope = _instance.BeginApiScope())
            {
                if (scope.TryGetCameraApi(out var cameraApi)
                 && cameraApi.GetCamera(out var eltadorCamera) == EltadorResult.OK)
                {
                    // use the current heading to detect any euler angles > 90° or < -90°
                    var cameraHeading = -new GlmSharp.vec3(eltadorCamera.Orientation * GlmSharp.vec3.UnitZ);
                    cameraHeading = cameraHeading.Normalized;

                    // Heading is the yaw around the vertical axis, and pitch is the elevation
                    // above the horizontal plane. For example, a direction of (0,0,-1) gives
                    // heading 0 and pitch 0, and (-1,0,0) gives heading atan2(1,0) = π/2.
                    var heading = Math.Atan2(-cameraHeading.x, -cameraHeading.z);
                    var pitch = Math.Atan2(cameraHeading.y, Math.Sqrt(cameraHeading.x * cameraHeading.x + cameraHeading.z * cameraHeading.z));

                    // The position is kept and roll is forced to 0, which levels the horizon while
                    // the camera still looks in the same direction.
                    var cameraParams = new EltadorAPI.CameraParams
                    {
                        Position = eltadorCamera.Position,
                        Orientation = (GlmSharp.quat)Calculator.FromEulerAngles(heading, pitch, 0),
                    };
                    return cameraApi.SetCamera(ref cameraParams, MoveCameraTransitionFlags) == EltadorResult.OK;
                }

                return false;
            }
        }
    }
}
