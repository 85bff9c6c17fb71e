/*
 * Collects this host's crash dumps on Windows from the host folder in local application data. Each
 * subfolder whose name matches the version regex has its Journals folder scanned for journal.*.dmp
 * files. Each dump is tagged with the number captured from its folder name. A missing host folder
 * yields nothing, and subfolders without a match or without Journals are skipped.
 */
using System.Collections.Generic;
using System.IO;
using Eltador.FileSystem;
using System.Text.RegularExpressions;

namespace Eltador.Logging.Collection.Win
{
    public sealed class RevitWinPluginLogFileCollector : WindowsPluginLogFileCollector
    {
        /// <summary>
        /// This is case-sensitive and unanchored: it finds the fixed prefix followed by four digits
        /// starting with 20 anywhere in the name, and captures only the digits.
        /// </summary>
        private static readonly Regex VersionRegex = new Regex(@"Autodesk Revit (20\d\d)");

        public RevitWinPluginLogFileCollector(IFileSystemProvider filesystem) : base(filesystem, Constants.Revit)
        {
        }

        protected override IEnumerable<LogFileData> GetHostAppLogFiles()
        {
            var localApplicationData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

            var revitFolder = Path.Combine(localApplicationData, "Autodesk", "Revit");
            if (!Filesystem.DirectoryExists(revitFolder))
            {
                yield break;
            }

            var revitDir = Filesystem.GetDirectoryInfo(revitFolder);

            foreach (var childDirectory in revitDir.GetDirectories())
            {
                // Name is already a single segment, so GetFileName returns it unchanged.
                var childDirectoryName = Path.GetFileName(childDirectory.Name);
                var versionMatch = VersionRegex.Match(childDirectoryName);
                if (!versionMatch.Success)
                {
                    continue;
                }
                var journalsFolder = Path.Combine(revitFolder, childDirectoryName, "Journals");
                if (!Filesystem.DirectoryExists(journalsFolder))
                {
                    continue;
                }

                // Only the captured digits are used, so a folder named the prefix plus " 2021"
                // gives "2021".
                var revitVersion = versionMatch.Groups[1].Value;
                var journalsDir = Filesystem.GetDirectoryInfo(journalsFolder);
                foreach (var journalFile in journalsDir.GetFiles())
                {
                    // Both the "journal." prefix and the .dmp extension are matched
                    // case-insensitively.
                    if (journalFile.Name.StartsWith("journal.", System.StringComparison.InvariantCultureIgnoreCase) && journalFile.Name.EndsWith(".dmp", System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        yield return new LogFileData(journalFile) {
                            Application = CadConstants.BrandName + " " + revitVersion,
                            Description = CadConstants.BrandName + " Crash Dump",
                            Category = LogFileCategory.CrashDump
                        };
                    }
                }
            }
        }
    }
}
