/*
 * Each matching version folder yields its own dumps first, then those of each direct subfolder.
 * Deeper levels are not searched. Every dump is labelled with the name of its version folder. A
 * missing host folder under roaming application data ends the sequence empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Eltador.FileSystem;

namespace Eltador.Logging.Collection.Win
{
    /// <summary>
    /// Collects Sollavex crash dumps from each year-named folder under roaming application data
    /// and from its direct subfolders.
    /// </summary>
    public sealed class SollavexWinPluginLogFileCollector : WindowsPluginLogFileCollector
    {
        /// <summary>
        /// Unanchored, so any name containing four digits starting with 20 matches, e.g. "2024" or
        /// "v2024b".
        /// </summary>
        private static readonly Regex VersionRegex = new Regex(@"20\d\d");

        public SollavexWinPluginLogFileCollector(IFileSystemProvider filesystem) : base(filesystem, Constants.Sollavex)
        {
        }

        protected override IEnumerable<LogFileData> GetHostAppLogFiles()
        {
            var appdataDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            var sollaVexDir = Path.Combine(appdataDirectory, "Nemetschek", "Sollavex");

            if (!Filesystem.DirectoryExists(sollaVexDir))
            {
                yield break;
            }

            var sollaVexDirectory = Filesystem.GetDirectoryInfo(sollaVexDir);

            foreach (var versionDirectory in sollaVexDirectory.GetDirectories())
            {
                // The whole folder name becomes the version, not just the regex match: "v2024b"
                // stays "v2024b".
                var version = Path.GetFileName(versionDirectory.Name);
                if (!VersionRegex.IsMatch(version))
                {
                    continue;
                }

                foreach (var dumpFile in GetDumpFiles(versionDirectory, version))
                {
                    yield return dumpFile;
                }

                // Dumps found in a subfolder still carry the parent folder's version.
                foreach (var subDirectory in versionDirectory.GetDirectories())
                {
                    foreach (var dumpFile in GetDumpFiles(subDirectory, version))
                    {
                        yield return dumpFile;
                    }
                }
            }
        }

        private IEnumerable<LogFileData> GetDumpFiles(IDirectoryInfo directory, string version)
        {
            foreach (var directoryFile in directory.GetFiles())
            {
                // Only the .dmp extension is checked, case-insensitively; the name itself can be
                // anything.
                if (directoryFile.Name.EndsWith(".dmp", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    yield return CreateVwDumpLogFileData(version, directoryFile);
                }
            }
        }

        private LogFileData CreateVwDumpLogFileData(string version, IFileInfo file)
        {
            return new LogFileData(file) {
                Application = CadConstants.BrandName + " " + version,
                Description = CadConstants.BrandName + " Crash Dump",
                Category = LogFileCategory.CrashDump
            };
        }
    }
}
