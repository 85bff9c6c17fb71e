/*
 * Reads a SettingsData object from a file. The raw bytes come through the file system abstraction,
 * the converter turns them into XML the serializer can read, the shared XmlSerializer deserializes
 * that XML, and the sanitizer is applied before the object is returned.
 */
using System.IO;
using System.Xml.Serialization;
using Eltador.FileSystem;

namespace Eltador.EltadorSettings.Legacy
{
    public class FileSystemSettingsProvider : ISettingsProvider
    {
        private readonly ISettingsConverter _settingsConverter;
        private readonly ISettingsSanitizer _settingsSanitizer;
        private readonly IFileSystemProvider _fileSystemProvider;

        /// <summary>
        /// This serializer is built once and shared by every instance, so the serializer for
        /// SettingsData is not constructed again on each read.
        /// </summary>
        public static XmlSerializer XmlSerializer { get; } = new XmlSerializer(typeof(SettingsData));

        public FileSystemSettingsProvider(ISettingsConverter settingsConverter,
            ISettingsSanitizer settingsSanitizer,
            IFileSystemProvider fileSystemProvider)
        {
            _settingsConverter = settingsConverter;
            _settingsSanitizer = settingsSanitizer;
            _fileSystemProvider = fileSystemProvider;
        }

        public SettingsData Read(string filePath)
        {
            var xml = _fileSystemProvider.ReadAllBytes(filePath);
            // The serializer only ever sees the converter's output, never the raw file bytes. The
            // stream is disposed when Read returns.
            using var xmlStream = new MemoryStream(_settingsConverter.ConvertToDeserializableState(xml));
            var settingsData = (SettingsData)XmlSerializer.Deserialize(xmlStream);
            // Sanitize returns nothing that is used here, so the caller gets the same instance
            // after the call.
            _settingsSanitizer.Sanitize(settingsData);
            return settingsData;
        }
    }
}
