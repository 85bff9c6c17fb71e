/*
 * Reads a JSON object into the SiteModelMetaData subclass named by its MetaDataType property.
 * Three tags are recognised, and writing is left to Json.NET's default handling.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.SiteModels.DataTypes
{
    public class SiteModelMetaDataConverter : JsonConverter
    {
        public SiteModelMetaDataConverter()
        {
        }

        public override bool CanConvert(Type objectType) => typeof(SiteModelMetaData).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The current token is loaded as a JSON object. Input that is not an object, including
            // a JSON null, makes JObject.Load throw.
            var jObject = JObject.Load(reader);

            // The MetaDataType property must match one of these labels exactly. Any other value
            // throws NotSupportedException.
            switch (jObject[nameof(SiteModelMetaData.MetaDataType)].ToString())
            {
                case "SiteModelBuildingMetaData":
                    return jObject.ToObject<SiteModelBuildingMetaData>();
                case "SiteModelLandmarkMetaData":
                    return jObject.ToObject<SiteModelLandmarkMetaData>();
                case "SiteModelStreetMetaData":
                    return jObject.ToObject<SiteModelStreetMetaData>();
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// With CanWrite false, Json.NET writes metadata itself and never calls WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
