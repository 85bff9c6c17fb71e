/*
 * Material customizations follow the light definitions: an abstract record exposes a Type
 * discriminator that subtypes set in their constructors. A read-only converter picks the concrete
 * record from the JSON "Type" field. Unlike the light converter, an unrecognized type name yields
 * null rather than throwing, while a parsed value with no case still throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.FileFormats.AssetFormat;

[Serializable]
public abstract record AssetMaterialCustomization
{
    public AssetMaterialCustomizationType Type { get; protected init; }
}

public class AssetMaterialCustomizationConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return typeof(AssetMaterialCustomization).IsAssignableFrom(objectType);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        JObject   jsonObject     = JObject.Load(reader);
        JToken    jsonType       = jsonObject["Type"] ?? throw new KeyNotFoundException( "Light Definition has no value for 'Type'" );
        // TryParse also accepts numeric strings such as "7", which parse to an undefined value and
        // reach the throwing default arm.
        if (Enum.TryParse( jsonType.ToString(),
                                                   out  AssetMaterialCustomizationType type ) == false)
        {
            return null;
        }

        return type switch {
                                   AssetMaterialCustomizationType.Full      => jsonObject.ToObject<FullAssetMaterialCustomization>( )
                                 , AssetMaterialCustomizationType.Partial   => jsonObject.ToObject<PartialAssetMaterialCustomization>( )
                                 , AssetMaterialCustomizationType.Selection => jsonObject.ToObject<SelectiveAssetMaterialCustomization>( )
                                 , _                                        => throw new NotSupportedException( )
              };
    }

    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}

[Serializable]
public record FullAssetMaterialCustomization : AssetMaterialCustomization
{
    public FullAssetMaterialCustomization()
    {
        Type = AssetMaterialCustomizationType.Full;
    }
}
