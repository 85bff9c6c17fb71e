using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.FileFormats.AssetFormat;

/// <summary>
/// Describes the way end-users can change lights.
/// </summary>
[Serializable]
public abstract record AssetLightCustomization
{
    /// <summary>
    /// The type of this customization.
    /// </summary>
    public AssetLightCustomizationType Type { get; protected init; }
}

/// <summary>
/// Newtonsoft.Json does not have built-in support for polymorphic deserialization. This is a custom solution to get
/// it to work in this instance.
/// JsonSubType provides a more convenient interface, but also has additional dependencies.
/// </summary>
public class AssetLightCustomizationConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return typeof(AssetLightCustomization).IsAssignableFrom(objectType);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // A JSON null customization comes back as null without loading an object.
        if (reader.TokenType == JsonToken.Null) return null;

        JObject jsonObject = JObject.Load(reader);
        JToken type = jsonObject["Type"] ?? throw new KeyNotFoundException("Light Definition has no value for 'Type'");

        // Type must be an enum member name exactly as written, or a number. An unknown name makes
        // Enum.Parse throw ArgumentException, and a member without a matching subtype here throws
        // NotSupportedException.
        return Enum.Parse(typeof(AssetLightCustomizationType), type.ToString()) switch
        {
            AssetLightCustomizationType.Full => jsonObject.ToObject<FullAssetLightCustomization>(),
            AssetLightCustomizationType.Toggle => jsonObject.ToObject<ToggleAssetLightCustomization>(),
            _ => throw new NotSupportedException(),
        };
    }

    /// <summary>
    /// With writing disabled, Newtonsoft serializes the concrete subtype normally, including its
    /// Type property, which ReadJson dispatches on when reading.
    /// </summary>
    public override bool CanWrite { get => false; }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
