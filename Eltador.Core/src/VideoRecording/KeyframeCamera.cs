/*
 * Holds a camera pose as a position plus a look direction. It can also build one from the
 * renderer's live camera by opening an API scope, reading the camera settings and turning their
 * orientation into a forward vector.
 */
using Eltador.Renderer;
using Eltador.RendererApi;
using GlmSharp;

namespace Eltador.VideoRecording
{
    public struct KeyframeCamera
    {
        public vec3 Position { get; }
        public vec3 LookAt { get; }

        public KeyframeCamera(vec3 position, vec3 lookAt)
        {
            this.Position = position;
            this.LookAt = lookAt;
        }

        public static KeyframeCamera FromCurrentRendererCamera(IEltadorInstance eltadorInstance)
        {
            using (IEltadorApiScope apiScope = eltadorInstance.BeginApiScope())
            {
                // If the camera API is unavailable, this throws with ENGINE_NOT_INITIALIZED. A
                // failed GetCamera throws with the renderer's own result code.
                if (!apiScope.TryGetCameraApi(out var cameraApi))
                    throw new EltadorRendererException(EltadorResult.ENGINE_NOT_INITIALIZED, "Could not acquire camera API");

                var result = cameraApi.GetCamera(out var cameraSettings);
                if (result != EltadorResult.SUCCESS)
                    throw new EltadorRendererException(result, "Could not get camera transform");

                // The orientation is applied to negative Z, so LookAt stores a rotated unit
                // direction, not a target point in the scene.
                var lookAt = cameraSettings.Orientation * -vec3.UnitZ;
                var position = cameraSettings.Position;
                return new KeyframeCamera(position, lookAt);
            }
        }
    }
}
