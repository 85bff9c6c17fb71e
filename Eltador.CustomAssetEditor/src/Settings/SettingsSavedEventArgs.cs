using System;

namespace Eltador.CustomAssetEditor.Settings
{
    /// <summary>
    /// Carries the settings that were just saved.
    /// </summary>
    public class SettingsSavedEventArgs : EventArgs
    {
        public SettingsSavedEventArgs(Settings settings)
        {
            Settings = settings;
        }

        public Settings Settings { get; }
    }
}
