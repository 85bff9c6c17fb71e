/*
 * Reads settings files into SettingsData and writes settings back out as JSON presets. Import
 * picks a reader by file extension: JSON presets go through SettingsSerializer and a sanitizing
 * pass, and XML files go to the legacy importer. Both export paths wrap the data in a
 * SettingsProjection first, because the serializer writes only the setting types a projection
 * owns. ExportCurrentSettings takes only the Visual group of the settings the data provider
 * currently holds.
 */
using System;
using System.IO;
using Eltador.FileSystem;

namespace Eltador.EltadorSettings
{
    public class SettingsImporterExporter
    {
        public const string PresetFileExtension = ".json";

        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly SettingsSerializer _settingsSerializer;
        private readonly ILegacySettingsImporter _legacySettingsImporter;

        /// <summary>
        /// Read from the provider on every use, so an export takes whatever settings the provider
        /// holds at that moment.
        /// </summary>
        private ObservableSettingsData CurrentSettingsData => _settingsDataProvider.CurrentSettingsData;

        public SettingsImporterExporter(
            ISettingsDataProvider settingsDataProvider,
            IFileSystemProvider fileSystemProvider,
            SettingsSerializer settingsSerializer,
            ILegacySettingsImporter legacySettingsImporter)
        {
            _settingsDataProvider = settingsDataProvider;
            _fileSystemProvider = fileSystemProvider;
            _settingsSerializer = settingsSerializer;
            _legacySettingsImporter = legacySettingsImporter;
        }

        public SettingsData Import(string file)
        {
            string extension = Path.GetExtension(file);
            // The comparison is exact and case-sensitive, so a name ending in ".JSON", or a path
            // without any extension, falls through to the exception below.
            if (extension == PresetFileExtension)
            {
                return ImportPreset(file);
            }
            if (extension == ".xml")
            {
                return _legacySettingsImporter.Import(file);
            }

            throw new ArgumentException("Selected settings file has unsupported file extension.");
        }

        private SettingsData ImportPreset(string file)
        {
            // The read happens outside the try, so file-system errors reach the caller unwrapped;
            // only JSON parse errors become an ArgumentException.
            var json = _fileSystemProvider.ReadAllText(file);
            try
            {
                var settingsData = _settingsSerializer.Deserialize(json);
                SanitizeSettings(settingsData);
                return settingsData;
            }
            catch (Newtonsoft.Json.JsonReaderException ex)
            {
                throw new ArgumentException("Selected settings file is invalid.", ex);
            }
        }

        private void SanitizeSettings(SettingsData settingsData)
        {
            // A preset with TwoPointPerspectiveEnabled set to true gets ProjectionMode forced to
            // TWO_POINT while the flag itself stays in the data; a missing or false flag leaves
            // ProjectionMode as loaded.
            if (settingsData.TryGetValue(out Setting.TwoPointPerspectiveEnabled twoPointSetting) && twoPointSetting.Value)
            {
                settingsData.Set(typeof(Setting.ProjectionMode), new Setting.ProjectionMode { Value = BasicTypes.ProjectionModes.TWO_POINT });
            }
        }

        public void ExportCurrentSettings(string file)
        {
            var serialized = _settingsSerializer.Serialize(CurrentSettingsData.GetSettingsProjection(SettingsGroups.Visual));
            _fileSystemProvider.WriteAllText(file, serialized);
        }

        public void Export(string file, SettingsData settings)
        {
            // A single layer makes every setting in settings owned, so all of them are written,
            // whereas ExportCurrentSettings writes only the Visual group.
            var projection = SettingsProjector.CreateProjectionFromLayers(new[] { settings });
            var serialized = _settingsSerializer.Serialize(projection);
            _fileSystemProvider.WriteAllText(file, serialized);
        }
    }
}
