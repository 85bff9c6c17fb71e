using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Eltador.FileFormats.AssetFormat;

/// <summary>
/// Provides functions for serializing the <see cref="Asset"/> structure.
/// </summary>
public static class AssetFormatSerializer
{
    private static readonly JsonSerializer _jsonSerializer;
    private const int BufferSize = 1024;
    
    static AssetFormatSerializer()
    {
        // Enums are written by member name rather than number, so renaming any enum member breaks
        // reading files that already contain it. Null properties are left out of the output.
        _jsonSerializer = JsonSerializer.Create(new JsonSerializerSettings()
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            Converters =
            [
                new StringEnumConverter(),
            ]
        });
    }

    /// <summary>
    /// Serializes the given <see cref="Asset"/> into the <see cref="Stream"/>.
    /// </summary>
    public static void Serialize(Asset asset, Stream targetStream)
    {
        using StreamWriter writer = new StreamWriter(targetStream, Encoding.Unicode, BufferSize, leaveOpen: true);
        using JsonTextWriter jsonWriter = new JsonTextWriter(writer);
        _jsonSerializer.Serialize(jsonWriter, asset);
    }

    /// <summary>
    /// Deserializes the given stream into an <see cref="Asset"/>.
    /// </summary>
    public static Asset Deserialize(Stream sourceStream)
    {
        using StreamReader reader = new StreamReader(sourceStream, Encoding.Unicode, false, BufferSize, true);
        using JsonTextReader jsonReader = new JsonTextReader(reader);
        // A top-level JSON null makes Deserialize return null, which is turned into an exception
        // so callers always get an Asset. Both methods leave the stream open.
        return _jsonSerializer.Deserialize<Asset>(jsonReader) ?? throw new JsonSerializationException();
    }
}
