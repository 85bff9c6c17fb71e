/*
 * Declares loading, saving and validating of editor Settings, plus an existence check and a
 * SettingsSaved event.
 */
using System;

namespace Eltador.CustomAssetEditor.Settings
{
    public interface ISettingsManager
    {
        event EventHandler<SettingsSavedEventArgs> SettingsSaved;

        bool SettingsExist { get; }

        Settings Load();

        void Save(Settings settings);

        bool Validate();
    }
}
