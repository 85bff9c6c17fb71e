using Eltador.Assets;
using Newtonsoft.Json;
using System.IO;

namespace Eltador.ContentTooling.Common.IO
{
    public static class AssetDefinitionSerializer
    {
        /// <summary>
        /// Serializes an asset definition to a stream using JSON.
        /// </summary>
        /// <param name="assetDefinition">The definition to be serialized.</param>
        /// <param name="targetStream">The stream the definition should be serialized to.</param>
        public static void Serialize(AssetDefinition assetDefinition, Stream targetStream)
        {
            var serializer = JsonSerializer.Create();

            // Disposing the StreamWriter also closes targetStream, so callers cannot use the
            // stream after this returns.
            using (var sw = new StreamWriter(targetStream))
            using (var jw = new JsonTextWriter(sw) { Formatting = Formatting.Indented })
            {
                serializer.Serialize(jw, assetDefinition);
            }
        }
    }
}
