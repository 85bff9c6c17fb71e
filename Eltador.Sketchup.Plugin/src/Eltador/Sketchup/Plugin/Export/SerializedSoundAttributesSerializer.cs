/*
 * Stores SerializedSound data as a UTF-8 XML string in a component definition's attribute
 * dictionary and reads it back. WriteTo serializes the sound and then stores it under a fixed
 * dictionary name and key. ReadFrom looks up that entry and deserializes it.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export
{
    public class SerializedSoundAttributesSerializer
    {
        public const string DictionaryName = "Eltador.Sound";
        public const string DataKey = "SoundData";

        /// <summary>
        /// Built once and shared by all calls, since constructing an XmlSerializer for a type is
        /// costly.
        /// </summary>
        private static readonly XmlSerializer XmlSerializer = new XmlSerializer (typeof (SerializedSound));

        public string Serialize (SerializedSound sound)
        {
            using (var memoryStream = new MemoryStream())
            {
                XmlSerializer.Serialize (memoryStream, sound);
                byte[] data = memoryStream.ToArray();

                return Encoding.UTF8.GetString (data);
            }
        }
        
        public SerializedSound Deserialize (string data)
        {
            using (var memoryStream = new MemoryStream (Encoding.UTF8.GetBytes (data)))
            {
                return (SerializedSound) XmlSerializer.Deserialize (memoryStream);
            }
        }

        public SerializedSound ReadFrom (IComponentDefinition definition)
        {
            // Passes false, so the dictionary is only looked up. If the dictionary or the stored
            // value comes back null, the method returns null instead of deserializing.
            var dataString = definition.AttributeDictionary (DictionaryName, false)?[DataKey];
            if (dataString == null)
                return null;

            return Deserialize(dataString);
        }

        public void WriteTo (IComponentDefinition definition, SerializedSound sound)
        {
            string soundSerialized = Serialize (sound);

            // Passes true, unlike ReadFrom, so a first write has a dictionary to store into; any
            // earlier value under DataKey is overwritten.
            var attributeDictionary = definition.AttributeDictionary (DictionaryName, true);
            attributeDictionary[DataKey] = soundSerialized;
        }
    }
}
