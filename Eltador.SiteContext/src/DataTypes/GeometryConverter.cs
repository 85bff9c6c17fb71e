/*
 * Maps NetTopologySuite geometries to and from a single JSON string holding well-known text (WKT),
 * so a JSON null token becomes a null geometry.
 */
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using Newtonsoft.Json;

namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// Json converter for reading/writing NetTopologySuite geometry from/to string.
/// </summary>
public class GeometryConverter : JsonConverter<Geometry>
{
    /// <inheritdoc/>
    public override Geometry ReadJson(JsonReader reader, Type objectType, Geometry existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        // Any non-null token is cast to a string and parsed as WKT, so a non-string token makes
        // the cast throw.
        return new WKTReader().Read((string)reader.Value);
    }

    /// <inheritdoc/>
    public override void WriteJson(JsonWriter writer, Geometry value, JsonSerializer serializer)
    {
        // Output dimension 3 keeps Z values in the written text.
        var wktWriter = new WKTWriter(3);
        writer.WriteValue(wktWriter.Write(value));
    }
}
