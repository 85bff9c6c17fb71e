/*
 * Defines the common shape of an asset light and reads it polymorphically from JSON. The converter
 * loads the whole object, parses its "Type" string as an AssetLightType, and hands the object to
 * the matching concrete record. Writing is switched off, so the converter only affects reading.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using glm_vec3 = GlmSharp.vec3;

namespace Eltador.FileFormats.AssetFormat;

public abstract record AssetLightDefinition
{
    public required string    Name      { get; init; }
    public required glm_vec3  Color     { get; init; }
    public required float     Intensity { get; init; }
    public          AssetLightType Type { get; protected init; } // no JsonPropertyAttribute here, as this is polymorphic and taken care of by the converter.
}

public class AssetLightDefinitionConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return typeof(AssetLightDefinition).IsAssignableFrom(objectType);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        JObject   jsonObject     = JObject.Load(reader);
        JToken    jsonType       = jsonObject["Type"] ?? throw new KeyNotFoundException( "Light Definition has no value for 'Type'" );
        // Enum.Parse is case-sensitive here and throws on an unknown name, where the material
        // converter returns null instead.
        Enum      type           = (Enum)Enum.Parse(typeof( AssetLightType ), jsonType.ToString());
        // ToObject uses a default serializer, not the one passed in, so the caller's serializer
        // settings don't reach these records.
        if      (type is AssetLightType.Point       ) { return jsonObject.ToObject<PointAssetLightDefinition>      (); }
        else if (type is AssetLightType.Spot        ) { return jsonObject.ToObject<SpotAssetLightDefinition>       (); }
        else if (type is AssetLightType.Linear      ) { return jsonObject.ToObject<LinearAssetLightDefinition>     (); }
        else if (type is AssetLightType.Rectangular ) { return jsonObject.ToObject<RectangularAssetLightDefinition>(); }
        else if (type is AssetLightType.Disk        ) { return jsonObject.ToObject<DiskAssetLightDefinition>       (); }
        else if (type is AssetLightType.Ies         ) { return jsonObject.ToObject<IesAssetLightDefinition>        (); }
        
        // Reached for a parsed value with no branch above, such as a numeric string like "99",
        // which Enum.Parse accepts.
        throw new NotSupportedException( );
    }

    /// <summary>
    /// With this false, Json.NET writes these records with its default handling and never calls
    /// WriteJson.
    /// </summary>
    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
