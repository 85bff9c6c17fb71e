/*
 * Adds the host application's own crash dumps to what the Windows base collector gathers,
 * searching subdirectories of a folder under the user's home directory whose names carry a
 * two-digit version.
 */
using static Eltador.Constants;
using Eltador.FileSystem;
using Eltador.IO;
using System.Text.RegularExpressions;

namespace Eltador.Logging.Collection.Win;

public sealed class ArchicadWinPluginLogFileCollector : WindowsPluginLogFileCollector
{
  /// <summary>
  /// The pattern is unanchored and captures exactly two digits, so "x BugReporting-27 y" gives "27"
  /// and "BugReporting-270" also gives "27".
  /// </summary>
  private static readonly Regex VersionRegex = new("BugReporting-(\\d\\d)");

  public ArchicadWinPluginLogFileCollector(IFileSystemProvider filesystem) : base(filesystem, Constants.Archicad) { }

  protected override IEnumerable<LogFileData> GetHostAppLogFiles()
  {
    string archicadBugReportingRootDirectory = Path.Combine(SpecialPaths.UserHomeDirectory, "GRAPHISOFT");
    if (!Filesystem.DirectoryExists(archicadBugReportingRootDirectory))
    {
      // With no root folder the sequence is simply empty.
      yield break;
    }

    foreach (IDirectoryInfo archicadSubdirectory
             in Filesystem.GetDirectoryInfo(archicadBugReportingRootDirectory).GetDirectories())
    {
      string dirname = Path.GetFileName(archicadSubdirectory.Name);
      Match match = VersionRegex.Match(dirname);
      if (match.Success)
      {
        string version = match.Groups[1].Value;
        foreach (IFileInfo localDumpFile in archicadSubdirectory.GetFiles())
        {
          // Only .dmp files, matched without case, are reported; each one is labelled with the
          // brand name plus the captured version, such as "<brand> 27".
          if (localDumpFile.Name.EndsWith(".dmp", StringComparison.InvariantCultureIgnoreCase))
          {
            yield return new LogFileData(localDumpFile) {
              Application = CadConstants.BrandName + " " + version,
              Description = CadConstants.BrandName + " Crash Dump",
              Category = LogFileCategory.CrashDump
            };
          }
        }
      }
    }
  }
}
