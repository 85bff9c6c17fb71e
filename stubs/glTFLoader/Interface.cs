// Stands in for glTFLoader.Interface of the glTF2Loader package (not served here): loads a glTF model
// from a .gltf JSON document or the JSON chunk of a .glb container, and saves one as .gltf JSON.
using System.IO;
using System.Text;
using glTFLoader.Schema;
using Newtonsoft.Json;

namespace glTFLoader
{
    public static class Interface
    {
        private const uint GlbMagic = 0x46546C67; // "glTF"
        private const uint GlbJsonChunkType = 0x4E4F534A; // "JSON"

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
        };

        public static Gltf LoadModel(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            {
                return LoadModel(stream);
            }
        }

        public static Gltf LoadModel(Stream stream)
        {
            byte[] bytes;
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                bytes = ms.ToArray();
            }

            return JsonConvert.DeserializeObject<Gltf>(GetJson(bytes), Settings)
                   ?? throw new InvalidDataException("The stream holds no glTF model.");
        }

        public static void SaveModel(Gltf model, Stream stream)
        {
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, leaveOpen: true))
            {
                writer.Write(JsonConvert.SerializeObject(model, Formatting.Indented, Settings));
            }
        }

        /// <summary>
        /// A GLB container is a 12-byte header followed by chunks; the first chunk holds the JSON.
        /// </summary>
        private static string GetJson(byte[] bytes)
        {
            if (bytes.Length < 20 || BitConverter.ToUInt32(bytes, 0) != GlbMagic)
            {
                return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
            }

            var chunkLength = (int)BitConverter.ToUInt32(bytes, 12);
            if (BitConverter.ToUInt32(bytes, 16) != GlbJsonChunkType || 20 + chunkLength > bytes.Length)
            {
                throw new InvalidDataException("The GLB container does not start with a JSON chunk.");
            }

            return Encoding.UTF8.GetString(bytes, 20, chunkLength);
        }
    }
}
