using System;
using System.IO;
using Eltador.FileSystem;
using Eltador.IO;
using Newtonsoft.Json;

namespace Eltador.CustomAssetEditor.Settings
{
    /// <summary>
    /// Keeps the editor settings as JSON in the company's writable directory (CustomAssetEditor/Settings.json).
    /// Load hands out a copy, so a caller's edits count only once they are saved.
    /// </summary>
    public class SettingsManager : ISettingsManager
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly string _settingsFile;

        public event EventHandler<SettingsSavedEventArgs> SettingsSaved;

        public SettingsManager(IFileSystemProvider fileSystemProvider, ICompanyDirectoryProvider companyDirectoryProvider)
        {
            _fileSystemProvider = fileSystemProvider;
            _settingsFile = Path.Combine(companyDirectoryProvider.GetWritableDirectory(), "CustomAssetEditor", "Settings.json");
        }

        public bool SettingsExist => _fileSystemProvider.Exists(_settingsFile);

        /// <summary>
        /// Without a settings file the settings are empty (no project or output directory).
        /// </summary>
        public Settings Load()
        {
            return SettingsExist
                ? JsonConvert.DeserializeObject<Settings>(_fileSystemProvider.ReadAllText(_settingsFile)) ?? new Settings()
                : new Settings();
        }

        public void Save(Settings settings)
        {
            _fileSystemProvider.CreateDirectory(Path.GetDirectoryName(_settingsFile));
            _fileSystemProvider.WriteAllText(_settingsFile, JsonConvert.SerializeObject(settings));
            SettingsSaved?.Invoke(this, new SettingsSavedEventArgs(settings.Clone()));
        }

        /// <summary>
        /// The settings are usable when both the project and the output directory are set and exist.
        /// </summary>
        public bool Validate()
        {
            var settings = Load();
            return _fileSystemProvider.DirectoryExists(settings.ProjectDirectory)
                   && _fileSystemProvider.DirectoryExists(settings.OutputDirectory);
        }
    }
}
