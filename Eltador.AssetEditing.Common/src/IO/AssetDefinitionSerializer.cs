/*
 * Writes an asset definition to a stream as indented JSON, using Newtonsoft.Json with default
 * serializer settings.
 */
using System.IO;
using Newtonsoft.Json;
using Eltador.Assets;

// ReSharper disable once CheckNamespace
namespace Eltador.AssetEditing.Common.IO
{
    public static class AssetDefinitionSerializer
    {
        public static void Serialize(AssetDefinition assetDefinition, Stream targetStream)
        {
            var jsonSerializer = JsonSerializer.Create();
            // Disposing this StreamWriter also closes targetStream, so the caller cannot use the
            // stream after Serialize returns.
            using (var streamWriter = new StreamWriter(targetStream))
            using (var jsonWriter = new JsonTextWriter(streamWriter)
            {
                Formatting = Formatting.Indented
            })
            {
                jsonSerializer.Serialize(jsonWriter, assetDefinition);
            }
        }
    }
}
