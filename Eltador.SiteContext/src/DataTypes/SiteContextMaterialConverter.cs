/*
 * Reads JSON for the abstract SiteContextMaterial by loading the whole object, reading its
 * MaterialType string and deserializing it into the matching concrete record. Writing is left to
 * the serializer's default handling, because CanWrite is false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// Converts the actual subtype of a <see cref="SiteContextMaterial"/> based on the attribute "MaterialType".
/// </summary>
public class SiteContextMaterialConverter : JsonConverter
{
    /// <inheritdoc />
    public override bool CanConvert(Type objectType) => typeof(SiteContextMaterial).IsAssignableFrom(objectType);
    
    /// <inheritdoc />
    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // The object is buffered first so that the type field can be read before a target type is
        // chosen, wherever it appears among the properties.
        var jo = JObject.Load(reader);
        // If the property is absent, the indexer gives null and ToString on it throws.
        var materialType = jo["MaterialType"]!.ToString();
        // Matching is exact and case-sensitive: "SiteModelRoofMaterial" yields a
        // SiteContextRoofMaterial, and any unlisted string throws NotSupportedException.
        return materialType switch
        {
            SiteContextLandmarkMaterial.MaterialTypeString => jo.ToObject<SiteContextLandmarkMaterial>()!,
            "SiteModelRoofMaterial" => jo.ToObject<SiteContextRoofMaterial>()!,
            "SiteModelStreetMaterial" => jo.ToObject<SiteContextStreetMaterial>()!,
            "SiteModelWallMaterial" => jo.ToObject<SiteContextWallMaterial>()!,
            SiteContextGroundMaterial.MaterialTypeString => jo.ToObject<SiteContextGroundMaterial>()!,
            SiteContextHiddenGroundMaterial.MaterialTypeString => jo.ToObject<SiteContextHiddenGroundMaterial>()!,
            _ => throw new NotSupportedException()
        };
    }
    
    /// <inheritdoc />
    public override bool CanWrite => false;

    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => throw new NotSupportedException();
}
