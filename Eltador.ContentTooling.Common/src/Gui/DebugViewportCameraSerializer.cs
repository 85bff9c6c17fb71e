/*
 * Turns viewport camera parameters into a JSON string and back, so a debug camera pose can be kept
 * as text and restored later. Both directions go through a private DTO that holds the position and
 * the orientation quaternion as four separate floats. Both use Json.NET's default serializer
 * settings.
 */
using System.IO;
using Eltador.RendererApi;
using GlmSharp;
using Newtonsoft.Json;

namespace Eltador.ContentTooling.Common.Gui
{
    public class DebugViewportCameraSerializer
    {
        public string SerializeCamera(EltadorAPI.CameraParams camera)
        {
            // The quaternion is split into x, y, z and w fields, and deserialization rebuilds it
            // in the same order.
            var dto = new CameraDto
            {
                Position = camera.Position,
                OrientationX = camera.Orientation.x,
                OrientationY = camera.Orientation.y,
                OrientationZ = camera.Orientation.z,
                OrientationW = camera.Orientation.w
            };

            using (StringWriter stringWriter = new StringWriter())
            using (JsonTextWriter jsonTextWriter = new JsonTextWriter(stringWriter))
            {
                JsonSerializer serializer = JsonSerializer.CreateDefault();
                serializer.Serialize(jsonTextWriter, dto);
                return stringWriter.ToString();
            }
        }

        public bool TryDeserializeCamera(string serializedCamera, out EltadorAPI.CameraParams camera)
        {
            using (StringReader stringReader = new StringReader(serializedCamera))
            using (JsonTextReader jsonTextReader = new JsonTextReader(stringReader))
            {
                var jsonSerializer = JsonSerializer.CreateDefault();

                // Any exception, including from malformed JSON, is swallowed and reported as false
                // with a default camera.
                try
                {
                    // Empty input deserializes to null, which then throws on dto.Position and
                    // lands in the catch, so the method returns false.
                    CameraDto dto = jsonSerializer.Deserialize<CameraDto>(jsonTextReader);

                    camera = new EltadorAPI.CameraParams
                    {
                        Position = dto.Position,
                        Orientation = new quat(dto.OrientationX, dto.OrientationY, dto.OrientationZ, dto.OrientationW)
                    };

                    return true;
                }
                catch
                {
                    camera = default(EltadorAPI.CameraParams);
                    return false;
                }
            }
        }

        /// <summary>
        /// Gives the flat JSON shape, and its property names become the JSON keys. If one is
        /// renamed, strings saved earlier no longer match that key, so that value loads as 0
        /// instead of failing.
        /// </summary>
        private class CameraDto
        {
            public vec3 Position
            {
                get;
                set;
            }

            public float OrientationX
            {
                get;
                set;
            }

            public float OrientationY
            {
                get;
                set;
            }

            public float OrientationZ
            {
                get;
                set;
            }

            public float OrientationW
            {
                get;
                set;
            }
        }

    }
}
