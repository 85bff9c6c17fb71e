/*
 * Turns geometries into JSON strings of Well-Known Text and back. A JSON null reads as a null
 * geometry; any other token is cast to string and parsed as WKT.
 */
using NetTopologySuite.IO;
using GeoAPI.Geometries;
using Newtonsoft.Json;
using System;


namespace Eltador.SiteModels.DataTypes
{
    public class GeometryConverter: JsonConverter<IGeometry>
    {
        public override IGeometry ReadJson(JsonReader reader, Type objectType, GeoAPI.Geometries.IGeometry existingValue, bool hasExistingValue, JsonSerializer serializer) {
            if (reader.TokenType == JsonToken.Null)
                return null;
            return new WKTReader().Read((string)reader.Value);
        }

        public override void WriteJson(JsonWriter writer, GeoAPI.Geometries.IGeometry value, JsonSerializer serializer) {
            // Output dimension 3 keeps Z values in the text.
            writer.WriteValue(new WKTWriter(3).Write(value));
        }

    }
}
