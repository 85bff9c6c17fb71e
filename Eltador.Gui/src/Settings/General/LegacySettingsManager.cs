/*
 * Asks the company directory provider for the legacy directory under the roaming application data
 * folder, then lists that directory's files through the file system provider. Files whose name
 * ends in the legacy extension become entries with a display name, full path and modification
 * time, newest first. All file access goes through the injected providers. GetLegacySettings
 * returns the entry's path and reads no content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.IO;

namespace Eltador.Gui.Settings.General
{
    /// <summary>
    /// Lists the settings files (<see cref="LegacySettingsImporter.LegacySettingsFileExtension"/>) in the company
    /// directory of older versions under the user's application data, newest first.
    /// </summary>
    public class LegacySettingsManager : ILegacySettingsManager
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ICompanyDirectoryProvider _companyDirectoryProvider;

        public LegacySettingsManager(IFileSystemProvider fileSystemProvider, ICompanyDirectoryProvider companyDirectoryProvider)
        {
            _fileSystemProvider = fileSystemProvider;
            _companyDirectoryProvider = companyDirectoryProvider;
        }

        public IEnumerable<LegacySettingsEntryViewModel> GetSettings()
        {
            string directory = _companyDirectoryProvider.GetLegacyCompanyDirectory(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            if (!_fileSystemProvider.DirectoryExists(directory))
            {
                // A missing directory gives an empty result rather than an exception.
                return Enumerable.Empty<LegacySettingsEntryViewModel>();
            }

            // The extension test ignores case, so a differently cased extension still matches.
            // ToList reads the directory once, so enumerating the result again does not hit the
            // file system.
            return _fileSystemProvider.GetDirectoryInfo(directory).GetFiles()
                .Where(file => file.Name.EndsWith(LegacySettingsImporter.LegacySettingsFileExtension, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(file => file.LastWriteTime)
                .Select(file => new LegacySettingsEntryViewModel
                {
                    Name = Path.GetFileNameWithoutExtension(file.Name),
                    FilePath = file.FullName,
                    LastModified = file.LastWriteTime
                })
                .ToList();
        }

        /// <summary>
        /// Returns a path, not file contents, and takes it from the entry as given.
        /// </summary>
        public string GetLegacySettings(LegacySettingsEntryViewModel entry) => entry.FilePath;
    }
}
