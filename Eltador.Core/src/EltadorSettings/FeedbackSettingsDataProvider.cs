/*
 * Serializes the current settings projection for feedback reports; the settings provider is
 * optional.
 */
namespace Eltador.EltadorSettings
{
    public class FeedbackSettingsDataProvider
    {
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly SettingsSerializer _settingsSerializer;

        public FeedbackSettingsDataProvider(SettingsSerializer settingsSerializer, ISettingsDataProvider settingsDataProvider = null)
        {
            _settingsDataProvider = settingsDataProvider;
            _settingsSerializer = settingsSerializer;
        }

        public bool TryGetSerializedFeedbackSettingsData(out string serializedSettingsData)
        {
            // The out value stays an empty string, and the result is false, when there is no
            // provider or no current settings.
            serializedSettingsData = "";
            if (_settingsDataProvider?.CurrentSettingsData != null)
            {
                var settingsDataCopy = _settingsDataProvider.CurrentSettingsData;
                serializedSettingsData = _settingsSerializer.Serialize(settingsDataCopy.GetSettingsProjection());
                return true;
            }

            return false;
        }
    }
}
