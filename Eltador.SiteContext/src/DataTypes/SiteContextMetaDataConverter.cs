/*
 * Reads JSON for the abstract SiteContextMetaData by loading the object, reading its MetaDataType
 * string and deserializing into the building, landmark or street record it names; writing uses
 * default serialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// Converts the actual subtype of a <see cref="SiteContextMetaData"/> based on the attribute "MetaDataType".
/// </summary>
public class SiteContextMetaDataConverter : JsonConverter
{
    /// <inheritdoc />
    public override bool CanConvert(Type objectType) => typeof(SiteContextMetaData).IsAssignableFrom(objectType);
    
    /// <inheritdoc />
    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // Buffering the whole object lets the type field be read regardless of property order.
        var jo = JObject.Load(reader);
        // A missing MetaDataType gives null here, and ToString then throws.
        var metaDataType = jo["MetaDataType"]!.ToString();
        // Only the three listed strings are accepted, compared exactly; any other value, including
        // SiteContextElevationMetaData's string, throws NotSupportedException.
        return metaDataType switch
        {
            SiteContextBuildingMetaData.MetaDataTypeString => jo.ToObject<SiteContextBuildingMetaData>()!,
            SiteContextLandmarkMetaData.MetaDataTypeString => jo.ToObject<SiteContextLandmarkMetaData>()!,
            "SiteModelStreetMetaData" => jo.ToObject<SiteContextStreetMetaData>()!,
            _ => throw new NotSupportedException()
        };
    }
    
    /// <inheritdoc />
    public override bool CanWrite => false;

    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => throw new NotSupportedException();
}
