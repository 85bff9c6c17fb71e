/*
 * Collects this host's files on macOS. Crash-reporter live_report.plcrash files come from per-app
 * folders under the user's Caches, followed by the previous log file from versioned folders under
 * Application Support. Each entry takes its version from its folder name and is tagged as a crash
 * dump or a log. A shared helper lists subfolders whose names start with a given prefix.
 */
using System.IO;
using System.Collections.Generic;
using Eltador.FileSystem;
using Eltador.IO;

namespace Eltador.Logging.Collection.Mac
{
    public sealed class SketchupMacPluginLogFileCollector : MacPluginLogFileCollector
    {
        public SketchupMacPluginLogFileCollector(IFileSystemProvider filesystem) : base(filesystem, Constants.Sketchup)
        {
        }

        protected override IEnumerable<LogFileData> GetHostAppLogFiles()
        {
            return System.Linq.Enumerable.Concat(GetSketchupReportFiles(), GetSketchupLogFiles());
        }

        private IEnumerable<LogFileData> GetSketchupReportFiles()
        {
            var prefix = Path.Combine(SpecialPaths.UserHomeDirectory, "Library",
            "Caches",
            "com.plausiblelabs.crashreporter.data");
            // Without the crash-reporter cache folder, no crash reports are produced, but the log
            // files are still gathered.
            if (!Filesystem.DirectoryExists(prefix))
            {
                yield break;
            }

            foreach (var sketchupReportDir in EnumerateDirectories(prefix, "com.sketchup.SketchUp"))
            {
                // The version is the text after the last dot: the prefix followed by ".2023" gives
                // "2023". A folder named exactly the prefix gives the prefix's own last segment.
                var sketchupVersion = sketchupReportDir.Name.Split('.')[^1];
                var reportPath = Path.Combine(sketchupReportDir.FullName, "live_report.plcrash");
                // Matching folders without a report file are skipped.
                if (Filesystem.Exists(reportPath))
                {
                    yield return new LogFileData(Filesystem.GetFileInfo(reportPath)) {
                        Application = CadConstants.BrandName + " " + sketchupVersion,
                        Description = CadConstants.BrandName + " PL Crash Dump",
                        Category = LogFileCategory.CrashDump
                    };
                }
            }
        }

        private IEnumerable<LogFileData> GetSketchupLogFiles()
        {
            var localPrefix = Path.Combine(SpecialPaths.UserHomeDirectory, "Library",
                "Application Support");
            foreach (var sketchupLocalDir in EnumerateDirectories(localPrefix, "SketchUp"))
            {
                // The version is the text after the last space, so a folder ending in " 2023"
                // gives "2023".
                var sketchupVersion = sketchupLocalDir.Name.Split(' ')[^1];
                var logPath = Path.Combine(sketchupLocalDir.FullName, "SketchUp", "BugsplatPreviousLogFile.log");
                if (Filesystem.Exists(logPath))
                {
                    var resolved = Filesystem.GetFileInfo(logPath).ResolveLinkTarget(true);
                    // A null resolution is accepted. Otherwise the resolved target must exist, so
                    // a link whose target is gone is skipped.
                    if (resolved == null || Filesystem.Exists(resolved.FullName))
                    {
                        yield return new LogFileData(Filesystem.GetFileInfo(logPath)) {
                            Application = CadConstants.BrandName + " " + sketchupVersion, Description = CadConstants.BrandName + " Log File", Category = LogFileCategory.Log
                        };
                    }
                }
            }
        }

        private IEnumerable<IDirectoryInfo> EnumerateDirectories(string baseDirectory, string prefix)
        {
            var sketchupReportDirs = Filesystem.GetDirectoryInfo(baseDirectory);
            foreach (var reportDir in sketchupReportDirs.GetDirectories())
            {
                // The prefix match ignores case.
                if (reportDir.Name.StartsWith(prefix, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    yield return reportDir;
                }
            }
        }
    }
}
