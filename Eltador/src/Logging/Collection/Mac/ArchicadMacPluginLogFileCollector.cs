/*
 * Adds the host's own crash reports on macOS to the shared Mac collection. It scans subfolders
 * starting with "BugReporting" inside the vendor folder under the user's Application Support. For
 * each, it takes a version from the folder name and yields matching report files tagged as crash
 * dumps. A missing home or vendor folder ends the sequence empty. Being an iterator, it does
 * nothing until enumerated.
 */
using System.IO;
using System.Collections.Generic;
using Eltador.FileSystem;
using Eltador.IO;

namespace Eltador.Logging.Collection.Mac
{
    public sealed class ArchicadMacPluginLogFileCollector : MacPluginLogFileCollector
    {
        public ArchicadMacPluginLogFileCollector(IFileSystemProvider filesystem) : base(filesystem, Constants.Archicad)
        {
        }

        protected override IEnumerable<LogFileData> GetHostAppLogFiles()
        {
            if (!Filesystem.DirectoryExists(SpecialPaths.UserHomeDirectory))
            {
                yield break;
            }

            var graphisoftDirPath = Path.Combine(SpecialPaths.UserHomeDirectory, "Library",
            "Application Support",
            "Graphisoft");
            if (!Filesystem.DirectoryExists(graphisoftDirPath))
            {
                yield break;
            }

            var graphisoftDirInfo = Filesystem.GetDirectoryInfo(graphisoftDirPath);

            foreach (var graphisoftDir in graphisoftDirInfo.GetDirectories())
            {
                // This prefix check uses the default comparison, which is case-sensitive and
                // culture-aware, unlike the case-insensitive file checks below.
                if (graphisoftDir.Name.StartsWith("BugReporting"))
                {
                    // The version is the second dash-separated part, so "BugReporting-26-x" gives
                    // "26".
                    var archicadVersion = graphisoftDir.Name.Split('-')[1];

                    foreach (var reportFile in graphisoftDir.GetFiles())
                    {
                        if (reportFile.Name.StartsWith("Archicad", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Only names starting with the host prefix and ending in .rpt or
                            // .rpta, in any case, are kept.
                            if (reportFile.Name.EndsWith(".rpt", System.StringComparison.InvariantCultureIgnoreCase) || reportFile.Name.EndsWith(".rpta", System.StringComparison.InvariantCultureIgnoreCase))
                            {
                                yield return new LogFileData(reportFile) { Application = CadConstants.BrandName + " " + archicadVersion, Description = CadConstants.BrandName + " Crash Report", Category = LogFileCategory.CrashDump };
                            }
                        }
                    }
                }
            }
        }
    }
}
