/*
 * Holds a display name that is set once in the constructor and is read-only afterwards.
 */
namespace Eltador.EltadorSettings
{
    public class SettingsItem
    {
        public SettingsItem(string displayName)
        {
            DisplayName = displayName;
        }
        public string DisplayName { get; }
    }
}
