/*
 * Serializes lights, including their subtypes, to XML text and stores it in a component
 * definition's attribute dictionary. ReadFrom and Deserialize reverse this and return null when no
 * data is stored or XmlSerializer rejects it. A light read back as the bare base type is replaced
 * by a point light.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export
{
    public class SerializedLightAttributesSerializer
    {
        public const string DictionaryName = "Eltador.Light";
        public const string DataKey = "LightData";

        /// <summary>
        /// Every subtype that may be stored must be listed here, or XmlSerializer cannot write or
        /// read it as a SerializedLight.
        /// </summary>
        private static readonly System.Type[] XmlSerializerExtraTypes = new[]
        {
            typeof(SerializedPointLight),
            typeof(SerializedSpotLight),
            typeof(SerializedIesLight),
            typeof(SerializedLinearLight),
            typeof(SerializedRectangularLight),
            typeof(SerializedDiskLight)
        };

        /// <summary>
        /// Kept in a static field because an XmlSerializer built with extra types is costly to
        /// create and is not cached by the framework.
        /// </summary>
        private static readonly XmlSerializer XmlSerializer = new XmlSerializer(typeof(SerializedLight), XmlSerializerExtraTypes);

        public string Serialize(SerializedLight light)
        {
            using (var stream = new MemoryStream())
            {
                XmlSerializer.Serialize(stream, light);

                byte[] bufferWithXmlText = stream.ToArray();
                // The bytes XmlSerializer wrote are decoded as UTF-8, and Deserialize encodes the
                // text back to bytes the same way.
                return Encoding.UTF8.GetString(bufferWithXmlText);
            }
        }

        public SerializedLight? Deserialize(string data)
        {
            try
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
                {
                    var light = (SerializedLight)XmlSerializer.Deserialize(stream);
                    this.SanitizeSketchupLight(ref light);
                    return light;
                }
            }
            catch (System.InvalidOperationException)
            {
                // XmlSerializer reports malformed or unknown XML as InvalidOperationException;
                // other exceptions still propagate to the caller.
                return null;
            }
        }

        public SerializedLight? ReadFrom(IComponentDefinition definition)
        {
            var serializedLight = definition.AttributeDictionary(DictionaryName)?[DataKey];
            if (serializedLight == null)
                return null;
            return this.Deserialize(serializedLight);
        }

        public void WriteTo(IComponentDefinition definition, SerializedLight light)
        {
            var serializedLight = this.Serialize(light);
            IAttributeDictionary dictionary = definition.AttributeDictionary(DictionaryName, create: true);
            dictionary[DataKey] = serializedLight;
            // Storing a light also changes the definition's scale behavior, so this is more than
            // an attribute write.
            definition.Behavior.NoScaleMask = ScaleMask.DisableAll;
        }

        /// <summary>
        /// A light stored as the plain base type becomes a point light with the same luminosity;
        /// subtypes pass through unchanged.
        /// </summary>
        private void SanitizeSketchupLight(ref SerializedLight light)
        {
            var lightType = light.GetType();
            if (lightType == typeof(SerializedLight))
            {
                light = new SerializedPointLight() { Luminosity = light.Luminosity };
            }
        }
    }
}
