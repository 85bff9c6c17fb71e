/*
 * Reads a JSON object into the concrete SiteModelMaterial subclass named by its MaterialType
 * property. It is attached to SiteModelMesh.Material. Writing is disabled, so serialization uses
 * the default handling.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.SiteModels.DataTypes
{
    public class SiteModelMaterialConverter : JsonConverter
    {
        public SiteModelMaterialConverter()
        {
        }

        public override bool CanConvert(Type objectType) => typeof(SiteModelMaterial).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null yields a null material rather than an attempt to load an object.
            if (reader.TokenType == JsonToken.Null)
                return null;

            var jObject = JObject.Load(reader);

            // The object must carry a MaterialType property whose value matches one of these
            // labels exactly, case included. Any other value throws NotSupportedException.
            switch (jObject[nameof(SiteModelMaterial.MaterialType)].ToString())
            {
                case "SiteModelLandmarkMaterial":
                    // ToObject without a serializer argument uses a default serializer, so
                    // settings of the serializer passed in are not applied to the material.
                    return jObject.ToObject<SiteModelLandmarkMaterial>();
                case "SiteModelRoofMaterial":
                    return jObject.ToObject<SiteModelRoofMaterial>();
                case "SiteModelStreetMaterial":
                    return jObject.ToObject<SiteModelStreetMaterial>();
                case "SiteModelWallMaterial":
                    return jObject.ToObject<SiteModelWallMaterial>();
                case "SiteModelGroundMaterial":
                    return jObject.ToObject<SiteModelGroundMaterial>();
                case "SiteModelHiddenGroundMaterial":
                    return jObject.ToObject<SiteModelHiddenGroundMaterial>();
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// With CanWrite false, Json.NET serializes materials itself, and WriteJson is not called.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
