using Newtonsoft.Json;

namespace Eltador.WebServices.Serialization;

/// <summary>
/// Writes an <see cref="Optional{T}"/> as its value (null when unset) and reads a value back as a set one.
/// </summary>
public class OptionalJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) =>
        objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Optional<>);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        var type = value.GetType();
        var hasValue = (bool)type.GetProperty(nameof(Optional<object>.HasValue)).GetValue(value);
        serializer.Serialize(writer, hasValue ? type.GetProperty(nameof(Optional<object>.Value)).GetValue(value) : null);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null && Nullable.GetUnderlyingType(objectType.GetGenericArguments()[0]) == null)
        {
            return Activator.CreateInstance(objectType);
        }

        var value = serializer.Deserialize(reader, objectType.GetGenericArguments()[0]);
        return Activator.CreateInstance(objectType, value);
    }
}
