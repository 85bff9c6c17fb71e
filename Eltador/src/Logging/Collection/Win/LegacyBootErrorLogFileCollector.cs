/*
 * Lists boot error logs from the legacy logs directory on Windows, keeping only BootError*.log
 * files whose names contain exactly three underscores, and labels each one as a CLR boot error
 * log.
 */
using Eltador.FileSystem;
using Eltador.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
#pragma warning disable CA1416

namespace Eltador.Logging.Collection.Win
{
  [SupportedOSPlatform("windows")]
  public sealed class LegacyBootErrorLogFileCollector(IFileSystemProvider fileSystem) : ILogFileCollector
  {
    public IEnumerable<LogFileData> GetAvailableLogFiles()
    {
      string bootErrorDirectory = Path.Combine(SpecialPaths.LegacyLogsDirectory, "BootErrors");
      if (!fileSystem.DirectoryExists(bootErrorDirectory))
      {
        yield break;
      }

      IFileInfo[] bootErrorLogFiles = fileSystem.GetDirectoryInfo(bootErrorDirectory).GetFiles();
      foreach (IFileInfo bootErrorLogFile in bootErrorLogFiles)
      {
        if (bootErrorLogFile.Name.StartsWith("BootError", StringComparison.InvariantCultureIgnoreCase) &&
            bootErrorLogFile.Name.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase))
        {
          // Underscores split the name into parts, so "BootError_a_b_c.log" has 3 and is kept,
          // while a name with one more underscore-separated part has 4 and is skipped.
          int underscoreCount = bootErrorLogFile.Name.Count(x => x == '_');
          if (underscoreCount == ExpectedUnderscoreCountWithoutHostName)
          {
            // host name not included, old boot error log
            yield return new LogFileData(bootErrorLogFile)
            {
              Application = "Eltador Host",
              Description = "CLR boot error log",
              Category = LogFileCategory.Log
            };
          }
        }
      }
    }
    /// <summary>
    /// Exact match, not a minimum: names with fewer underscores are skipped as well.
    /// </summary>
    private const int ExpectedUnderscoreCountWithoutHostName = 3;
  }
}
