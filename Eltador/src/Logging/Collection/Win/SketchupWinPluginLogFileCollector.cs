/*
 * Collects this host's crash dumps on Windows from the top level of the user's temp directory. It
 * keeps files starting with the host prefix and ending in .dmp, both checked case-insensitively.
 * Subfolders are not searched, and no version is attached.
 */
using System.Collections.Generic;
using System.IO;
using Eltador.FileSystem;

namespace Eltador.Logging.Collection.Win
{
    public sealed class SketchupWinPluginLogFileCollector : WindowsPluginLogFileCollector
    {
        public SketchupWinPluginLogFileCollector(IFileSystemProvider filesystem) : base(filesystem, Constants.Sketchup)
        {
        }

        protected override IEnumerable<LogFileData> GetHostAppLogFiles()
        {
            // When TMP and TEMP are unset, TempPath falls back to the user profile folder, which
            // is then scanned instead.
            var tempPath = TempPath.GetTempPath();
            var sketchupTempFolder = Path.Combine(tempPath);
            if (!Filesystem.DirectoryExists(sketchupTempFolder))
            {
                yield break;
            }

            var sketchupTempDir = Filesystem.GetDirectoryInfo(sketchupTempFolder);

            foreach (var file in sketchupTempDir.GetFiles())
            {
                if (file.Name.StartsWith("SketchUp", System.StringComparison.InvariantCultureIgnoreCase) && file.Name.EndsWith(".dmp", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    yield return new LogFileData(file) {
                        Application = CadConstants.BrandName,
                        Description = CadConstants.BrandName + " Crash Dump",
                        Category = LogFileCategory.CrashDump
                    };
                }
            }
        }
    }
}
