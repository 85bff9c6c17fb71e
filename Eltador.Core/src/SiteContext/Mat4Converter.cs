/*
 * Converts a GlmSharp mat4 to and from JSON as a flat array of sixteen floats. WriteJson emits the
 * values in the matrix's own enumeration order, and ReadJson passes the array to the constructor
 * in index order. A round trip therefore depends on those two orders matching.
 */
using GlmSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Eltador.SiteContext
{
    public class Mat4Converter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            mat4 matrix = (mat4)value;
            writer.WriteStartArray();
            foreach (float item in matrix)
            {
                writer.WriteValue(item);
            }
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // An array shorter than sixteen numbers throws IndexOutOfRangeException at the
            // indexing below, and any extra numbers are ignored.
            float[] values = JArray.Load(reader).Values<float>().ToArray();
            return new mat4(values[0], values[1], values[2], values[3], values[4], values[5], values[6], values[7], values[8], values[9], values[10], values[11], values[12], values[13], values[14], values[15]);
        }

        public override bool CanConvert(Type objectType)
        {
            // The converter is chosen only for an exact mat4 type.
            return objectType == typeof(mat4);
        }
    }
}
