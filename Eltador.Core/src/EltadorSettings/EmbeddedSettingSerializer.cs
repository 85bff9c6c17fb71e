/*
 * Converts named embedded settings to and from a JSON object with Name and Settings properties.
 * The settings body is handled by SettingsSerializer, and only the payload's AllData is written.
 */
using Newtonsoft.Json.Linq;

namespace Eltador.EltadorSettings
{
    public class EmbeddedSettingSerializer : IEmbeddedDataSerializer<SettingsData>
    {
        private readonly SettingsSerializer _settingsSerializer;

        public EmbeddedSettingSerializer(SettingsSerializer settingsSerializer)
        {
            _settingsSerializer = settingsSerializer;
        }

        public string Serialize(EmbeddedData<SettingsData> embeddedSetting)
        {
            return SerializeToJsonObject(embeddedSetting).ToString();
        }

        public EmbeddedData<SettingsData> Deserialize(string jEmbeddedSettingString)
        {
            return Deserialize(JObject.Parse(jEmbeddedSettingString));
        }

        private JObject SerializeToJsonObject(EmbeddedData<SettingsData> embeddedSetting)
        {
            var settings = _settingsSerializer.SerializeToJsonObject(embeddedSetting.Payload.AllData);
            // Property names come from nameof, so renaming EmbeddedSetting's members changes the
            // JSON format and how stored data is read.
            var jName = new JProperty(nameof(EmbeddedSetting.Name), embeddedSetting.Name);
            var jSettings = new JProperty(nameof(EmbeddedSetting.Settings), settings);
            var jEmbeddedObject = new JObject(jName, jSettings);

            return jEmbeddedObject;
        }

        private EmbeddedSetting Deserialize(JObject jEmbeddedSetting)
        {
            JToken jSettingName;
            jEmbeddedSetting.TryGetValue(nameof(EmbeddedSetting.Name), out jSettingName);
            var settingName = jSettingName.Value<string>();

            JToken jSettings;
            jEmbeddedSetting.TryGetValue(nameof(EmbeddedSetting.Settings), out jSettings);
            // The Settings value is passed on only if it is a JSON object; otherwise null is
            // handed to the settings serializer.
            var settings = _settingsSerializer.Deserialize(jSettings as JObject);

            return new EmbeddedSetting(settingName, settings);
        }

        /// <summary>
        /// Parses the whole document, settings included, just to read the name.
        /// </summary>
        public string ExtractEmbeddedName(string jsonSerializedData)
        {
            return Deserialize(jsonSerializedData).Name;
        }
    }
}
