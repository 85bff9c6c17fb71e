/*
 * Writes timestamped log lines to a new file in a BootErrors folder under the logs directory, one
 * file per logger instance. The file is named from the local start time, the process id and a
 * caller suffix. The constructor creates the folder and the file, then logs the file's own path as
 * the first line. Log appends lines until Dispose closes the writer, and every level is written.
 */
namespace Eltador.Logging
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using Eltador.IO;

    public class BootErrorsLogger : Disposable, ILogger
    {
        private readonly string _bootErrorsDirectory = Path.Combine(SpecialPaths.LogsDirectory, "BootErrors");
        private readonly StreamWriter _fileLogger;

        public BootErrorsLogger(string logSuffix)
        {
            Directory.CreateDirectory(_bootErrorsDirectory);
            var logFileName = GetLogFileName(logSuffix);
            var logFilePath = Path.Combine(_bootErrorsDirectory, logFileName);
            // AutoFlush writes each line to disk at once, so entries already logged survive even
            // if the process ends before Dispose.
            _fileLogger = new StreamWriter(File.Create(logFilePath))
            {
                AutoFlush = true,
            };
            this.Log(LogLevel.Information, logFilePath);
        }

        private static string GetLogFileName(string logSuffix)
        {
            var now = DateTime.Now;
            var processId = Process.GetCurrentProcess().Id;
            return $"BootError_{now:yyyy-MM-dd_HH-mm-ss}_{processId}_Dotnet_{logSuffix}.log";
        }

        public void Log(LogLevel level, string text)
        {
            _fileLogger.WriteLine($"{DateTime.Now:yyyy.MM.dd HH:mm:ss.fff zzz} | {level} | {text}");
        }

        public IDisposable BeginScope(string textBegin, string textEnd)
        {
            throw new NotSupportedException();
        }

        public bool IsEnabled(LogLevel level)
        {
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            _fileLogger.Dispose();
        }
    }
}
