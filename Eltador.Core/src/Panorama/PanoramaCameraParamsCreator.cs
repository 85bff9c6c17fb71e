/*
 * Converts renderer camera parameters into the panorama's camera record, copying the position
 * component by component and splitting the orientation into yaw, pitch and roll narrowed to float.
 */
using static Eltador.RendererApi.EltadorAPI;
using GlmSharp;

namespace Eltador.Panorama
{
    public static class PanoramaCameraParamsCreator
    {
        public static PanoramaCameraParams Create(CameraParams camera)
        {
            vec3 position = camera.Position;
            Calculator.ExtractEulerAngles(camera.Orientation, out var yaw, out var pitch, out var roll);
            return new PanoramaCameraParams() { x = position.x, y = position.y, z = position.z, yaw = (float)(yaw), pitch = (float)(pitch), roll = (float)(roll) };
        }
    }
}
