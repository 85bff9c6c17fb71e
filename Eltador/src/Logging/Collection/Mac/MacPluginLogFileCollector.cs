/*
 * Supplies the macOS part of plugin log collection: crash and diagnostic reports that the system
 * writes for the host. It checks the user's DiagnosticReports folder, then the machine-wide one.
 * For each folder that exists, .ips crash reports from it and its Retired subfolder come before
 * .diag diagnostic reports. All of them are matched by the host's report-name prefix.
 * Host-specific files come from subclasses.
 */
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Eltador.FileSystem;
using Eltador.IO;

namespace Eltador.Logging.Collection.Mac
{
    public abstract class MacPluginLogFileCollector : PluginLogFileCollector
    {
        /// <summary>
        /// Computed on every access, so a changed home directory is picked up.
        /// </summary>
        private static string UserDiagnosticReportsPath => Path.Combine(SpecialPaths.UserHomeDirectory, "Library", "Logs", "DiagnosticReports");
        private static string SystemDiagnosticReportsPath => Path.Combine("/", "Library", "Logs", "DiagnosticReports");

        protected MacPluginLogFileCollector(IFileSystemProvider filesystem, Constants.CadConstants cadConstants) : base(filesystem, cadConstants)
        {
        }

        protected override IEnumerable<LogFileData> GetPlatformSpecificLogFiles()
        {
            // Existence is checked now, but the chained iterators read files only when the caller
            // enumerates the result.
            var results = Enumerable.Empty<LogFileData>();
            if (Filesystem.DirectoryExists(UserDiagnosticReportsPath))
            {
                results = results.Concat(GetCadCrashReports(UserDiagnosticReportsPath)).Concat(GetCadDiagnosticReports(UserDiagnosticReportsPath));
            }

            if (Filesystem.DirectoryExists(SystemDiagnosticReportsPath))
            {
                results = results.Concat(GetCadCrashReports(SystemDiagnosticReportsPath)).Concat(GetCadDiagnosticReports(SystemDiagnosticReportsPath));
            }

            return results;
        }

        private IEnumerable<LogFileData> GetCadCrashReports(string reportsBaseDirectoryPath)
        {
            // A missing Retired subfolder is harmless, because EnumerateCrashReports checks each
            // folder before listing it.
            var reportDirectories = new[] {
                reportsBaseDirectoryPath,
                Path.Combine(reportsBaseDirectoryPath, "Retired")
            };

            foreach (var logFile in reportDirectories.SelectMany(EnumerateCrashReports))
            {
                yield return new LogFileData(logFile) { Application = CadConstants.BrandName, Description = CadConstants.BrandName + " Crash Dump", Category = LogFileCategory.CrashDump };
            }
        }
        /// <summary>
        /// This does no existence check of its own: it relies on GetPlatformSpecificLogFiles
        /// passing only folders it has already checked.
        /// </summary>
        private IEnumerable<LogFileData> GetCadDiagnosticReports(string reportsPath)
        {
            // Includes files like: Archicad_[Imported from Autodesk Revit]_2022-01-27-20-30-28-8902.diag
            foreach (var reportFile in Filesystem.GetDirectoryInfo(reportsPath).GetFiles())
            {
                if (reportFile.Name.StartsWith(CadConstants.DiagnosticsReportPrefix, System.StringComparison.InvariantCultureIgnoreCase) && reportFile.Name.EndsWith(".diag", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    yield return new LogFileData(reportFile) { Application = CadConstants.BrandName, Description = CadConstants.BrandName + " Diagnostic Report", Category = LogFileCategory.Log };
                }
            }
        }

        private IEnumerable<IFileInfo> EnumerateCrashReports(string reportsPath)
        {
            if (!Filesystem.DirectoryExists(reportsPath))
            {
                yield break;
            }

            foreach (var reportFile in Filesystem.GetDirectoryInfo(reportsPath).GetFiles())
            {
                // Both the prefix and the .ips extension are compared case-insensitively.
                if (reportFile.Name.StartsWith(CadConstants.DiagnosticsReportPrefix, System.StringComparison.InvariantCultureIgnoreCase) && reportFile.Name.EndsWith(".ips", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    yield return reportFile;
                }
            }
        }
    }
}
