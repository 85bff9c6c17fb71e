using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Eltador.FileSystem;
using Eltador.Logging.Collection;

namespace Eltador.Feedback
{
    /// <summary>
    /// The crash entries that Windows recorded for Eltador in its Application event log during the
    /// last days, written into one text file. Other systems have no such log: nothing is offered.
    /// </summary>
    public class WindowsEventLogFileCollector : ILogFileCollector
    {
        private static readonly TimeSpan MaximumAge = TimeSpan.FromDays(7);
        private static readonly string[] CrashSources = { ".NET Runtime", "Application Error", "Windows Error Reporting" };

        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;

        public WindowsEventLogFileCollector(IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
        }

        public IEnumerable<LogFileData> GetAvailableLogFiles()
        {
            if (!OperatingSystem.IsWindows())
            {
                return Enumerable.Empty<LogFileData>();
            }

            try
            {
                var text = new StringBuilder();
                using (var applicationLog = new EventLog("Application"))
                {
                    var oldest = DateTime.Now - MaximumAge;
                    foreach (var entry in applicationLog.Entries.Cast<EventLogEntry>()
                                 .Where(e => e.TimeGenerated >= oldest && CrashSources.Contains(e.Source)
                                             && e.Message.IndexOf("Eltador", StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        text.AppendLine($"{entry.TimeGenerated:u} {entry.EntryType} {entry.Source} ({entry.InstanceId})");
                        text.AppendLine(entry.Message);
                        text.AppendLine();
                    }
                }

                if (text.Length == 0)
                {
                    return Enumerable.Empty<LogFileData>();
                }

                var file = Path.Combine(TempPath.GetTempPath(), "EltadorWindowsEvents.log");
                _fileSystemProvider.WriteAllText(file, text.ToString());
                return new[]
                {
                    new LogFileData(_fileSystemProvider.GetFileInfo(file))
                    {
                        Application = "Windows", Description = "Windows Event Log", Category = Logging.Collection.LogFileCategory.Log
                    }
                };
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is InvalidOperationException || exception is System.Security.SecurityException)
            {
                _logger.LogException(exception, "Unable to read the Windows event log", LogLevel.Warning);
                return Enumerable.Empty<LogFileData>();
            }
        }
    }
}
