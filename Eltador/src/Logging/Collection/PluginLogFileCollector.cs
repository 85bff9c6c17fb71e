/*
 * Collects log files from the local logs directories and returns them as LogFileData records.
 * GetAvailableLogFiles chains four lazy sequences: plugin logs and boot error logs found under
 * each directory from SpecialPaths.GetAllLogsDirectories, then platform-specific and host-app
 * files that subclasses supply. Every source uses yield, so the disk is read only while the caller
 * enumerates, and in that order. The subclass passes the CadConstants that give the plugin
 * subdirectory name, the brand name and the boot error suffix.
 */
using static Eltador.Constants;
using Eltador.FileSystem;
using Eltador.IO;

namespace Eltador.Logging.Collection;

public abstract class PluginLogFileCollector : ILogFileCollector
{
  protected readonly IFileSystemProvider Filesystem;
  protected readonly CadConstants CadConstants;

  protected PluginLogFileCollector(IFileSystemProvider filesystem, CadConstants cadConstants)
  {
    Filesystem = filesystem;
    CadConstants = cadConstants;
  }

  public IEnumerable<LogFileData> GetAvailableLogFiles()
  {
    // Results are concatenated without sorting or deduplication, so callers that want SortTime
    // order must sort the sequence themselves.
    return GetEltadorPluginLogs().Concat(GetBootErrorLogs()).Concat(GetPlatformSpecificLogFiles())
      .Concat(GetHostAppLogFiles());
  }

  protected abstract IEnumerable<LogFileData> GetHostAppLogFiles();

  protected abstract IEnumerable<LogFileData> GetPlatformSpecificLogFiles();

  private IEnumerable<LogFileData> GetEltadorPluginLogs()
  {
    foreach (string logsDirectory in SpecialPaths.GetAllLogsDirectories())
    {
      // Plugin logs live in a subdirectory named by the per-host constant inside each logs
      // directory; a missing subdirectory is skipped, not an error.
      string eltadorLogs = Path.Combine(logsDirectory, CadConstants.LogsDirectoryNameAndFilePrefix);
      if (Filesystem.DirectoryExists(eltadorLogs))
      {
        foreach (IFileInfo logFile in Filesystem.GetDirectoryInfo(eltadorLogs).GetFiles())
        {
          // Name checks ignore case, so "eltador_x.LOG" also matches.
          if (logFile.Name.StartsWith("Eltador", StringComparison.InvariantCultureIgnoreCase) &&
              logFile.Name.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase))
          {
            yield return new LogFileData(logFile) {
              Application = "Eltador for " + CadConstants.BrandName, Description = "Plugin Log File",
              Category = LogFileCategory.Log
            };
          }
        }
      }
    }
  }

  private IEnumerable<LogFileData> GetBootErrorLogs()
  {
    foreach (string logsDirectory in SpecialPaths.GetAllLogsDirectories())
    {
      string bootErrorLogs = Path.Combine(logsDirectory, "BootErrors");
      if (Filesystem.DirectoryExists(bootErrorLogs))
      {
        foreach (IFileInfo logFile in Filesystem.GetDirectoryInfo(bootErrorLogs).GetFiles())
        {
          // A BootError*.log file is kept only if its name also contains the host's
          // BootErrorLogSuffix somewhere, compared without case, so boot error logs without that
          // suffix in a shared BootErrors folder are left out.
          if (logFile.Name.StartsWith("BootError", StringComparison.InvariantCultureIgnoreCase) &&
              logFile.Name.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase) &&
              logFile.Name.IndexOf(CadConstants.BootErrorLogSuffix, StringComparison.InvariantCultureIgnoreCase) >= 0)
          {
            yield return new LogFileData(logFile) {
              Application = "Eltador Host", Description = "CLR boot error log", Category = LogFileCategory.Log
            };
          }
        }
      }
    }
  }
}
