/*
 * Default file logging settings: long-date pattern and a per-run file under the logs directory in
 * a subfolder named after the logger.
 */
using System.Diagnostics;
using Eltador.IO;

namespace Eltador.Logging;

public record FileLoggingOptions(string Pattern, string FilePath)
{
  public static FileLoggingOptions GetDefault(string name) =>
    new(LoggingPatterns.LongDate, Path.Combine(SpecialPaths.LogsDirectory, name, GetDefaultFileName(name)));

  public static string GetDefaultFileName(string namePrefix)
  {
    // Uses local time plus the process id, so two processes started in the same second still write
    // to different files.
    return $"{namePrefix}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}_{Process.GetCurrentProcess().Id}.log";
  }
}
