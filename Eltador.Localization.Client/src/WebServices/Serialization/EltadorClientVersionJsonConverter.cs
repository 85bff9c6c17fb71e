using Newtonsoft.Json;

namespace Eltador.WebServices.Serialization;

/// <summary>
/// Writes an <see cref="EltadorClientVersion"/> as its version string.
/// </summary>
public class EltadorClientVersionJsonConverter : JsonConverter<EltadorClientVersion>
{
    public override void WriteJson(JsonWriter writer, EltadorClientVersion value, JsonSerializer serializer)
    {
        writer.WriteValue(value.ToString());
    }

    public override EltadorClientVersion ReadJson(JsonReader reader, Type objectType, EltadorClientVersion existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        EltadorClientVersion.TryParse(reader.Value as string, out var version);
        return version;
    }
}
