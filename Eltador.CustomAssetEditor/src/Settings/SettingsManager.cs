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
        /// Without a settings file the project and output directories are the folders Projects and Output beside it,
        /// made here: the browser watches the project directory from its start.
        /// </summary>
        public Settings Load()
        {
            if (SettingsExist)
            {
                return JsonConvert.DeserializeObject<Settings>(_fileSystemProvider.ReadAllText(_settingsFile)) ?? new Settings();
            }

            var directory = Path.GetDirectoryName(_settingsFile);
            var settings = new Settings { ProjectDirectory = Path.Combine(directory, "Projects"), OutputDirectory = Path.Combine(directory, "Output") };
            _fileSystemProvider.CreateDirectory(settings.ProjectDirectory);
            _fileSystemProvider.CreateDirectory(settings.OutputDirectory);
            return settings;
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
