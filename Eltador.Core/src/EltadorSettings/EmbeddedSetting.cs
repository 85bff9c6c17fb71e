/*
 * Names a SettingsData payload for embedding in a document and exposes it as Settings.
 */
namespace Eltador.EltadorSettings
{
    public class EmbeddedSetting : EmbeddedData<SettingsData>
    {
        public SettingsData Settings
        {
            get { return Payload; }
        }

        public EmbeddedSetting(string name, SettingsData payload)
            : base(name, payload)
        {
        }
    }
}
