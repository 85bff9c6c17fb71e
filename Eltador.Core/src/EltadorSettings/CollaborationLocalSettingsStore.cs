/*
 * Keeps per-document collaboration settings as JSON files named by a guid, under a subfolder for
 * the host. Get and Set both load the whole JSON object through ParseSettings, and each setting is
 * keyed by its type name. If the guid file is missing, reading falls back to a file named after
 * the document. Set always writes to the guid file, so the first write carries the name-based
 * content over to the guid file.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Eltador.Cad.Documents;
using Eltador.FileSystem;
using Newtonsoft.Json.Linq;

namespace Eltador.EltadorSettings
{
    public class CollaborationLocalSettingsStore
    {
        /// <summary>
        /// Builds a single character class from every invalid file-name character, each one
        /// escaped.
        /// </summary>
        private static readonly string InvalidCharsRegex =
            "[" + Regex.Escape(new string (Path.GetInvalidFileNameChars())) + "]"; // Since we're already escaping we can wrap the regex in a single set

        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly string _storageBasePath;

        public CollaborationLocalSettingsStore(IFileSystemProvider fileSystemProvider, IHostVersionReader hostVersionReader, string storageBasePath)
        {
            _fileSystemProvider = fileSystemProvider;
            // Gives each host application its own folder under the base path.
            _storageBasePath = Path.Combine(storageBasePath, hostVersionReader.HostName);
        }

        public T Get<T>(Guid guid, ICadDocument document)
            where T : ISingleValueObject, new()
        {
            var jSettings = ParseSettings(guid, document);
            var settingTypeName = typeof(T).Name;

            // A missing key yields a freshly constructed T rather than an error.
            if (!jSettings.ContainsKey(settingTypeName))
            {
                return new T();
            }

            return jSettings[settingTypeName].ToObject<T>();
        }

        public void Set<T>(Guid guid, ICadDocument document, T setting)
            where T : ISingleValueObject, new()
        {
            var jSettings = ParseSettings(guid, document);
            // The whole object is rewritten, so other settings in the file are kept and only this
            // type's key changes.
            jSettings[typeof(T).Name] = JToken.FromObject(setting);

            var path = DocumentSettingsPath(guid);
            _fileSystemProvider.CreateDirectory(Path.GetDirectoryName(path));
            _fileSystemProvider.WriteAllText(path, jSettings.ToString());
        }

        private JObject ParseSettings(Guid guid, ICadDocument document)
        {
            var path = DocumentSettingsPath(guid);
            if (!_fileSystemProvider.Exists(path))
            {
                // Try to migrate the old settings
                path = DocumentSettingsPath(document);
            }

            if (_fileSystemProvider.Exists(path))
            {
                // Unreadable or unparsable files are swallowed and treated as empty, so a
                // following Set writes a file holding only its own key.
                try
                {
                    using (var stream = _fileSystemProvider.OpenRead(path))
                    using (var reader = new StreamReader(stream))
                    {
                        return JObject.Parse(reader.ReadToEnd());
                    }
                }
                catch
                {
                    // If the file exists but is not readable or corrupt we report nothing
                }
            }

            return new JObject();
        }

        private string DocumentSettingsPath(Guid guid)
        {
            return Path.Combine(_storageBasePath, $"{guid}.json");
        }

        private string DocumentSettingsPath(ICadDocument document)
        {
            // Strips characters the file system rejects, e.g. on Windows a document named "Plan:
            // A" maps to "Plan A.json".
            string fileNameEnsuringDocumentName = Regex.Replace(document.Name, InvalidCharsRegex, "");
            return Path.Combine(_storageBasePath, fileNameEnsuringDocumentName + ".json");
        }
    }
}
