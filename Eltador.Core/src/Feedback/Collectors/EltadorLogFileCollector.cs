/*
 * Lists log files from the company folder under the temp path, each wrapped as LogFileData with an
 * application label, a description and the log category. GetLogFiles does the scan with a name
 * filter. GetAvailableLogFiles here and its override in the custom asset editor collector pass
 * complementary filters, so each ".log" file in the folder goes to exactly one of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Logging.Collection;

namespace Eltador.Feedback
{
    /// <summary>
    /// The log files that <see cref="EltadorPlugin.CreateLoggerFactory"/> writes: every "*.log" in
    /// the company folder of the temp directory, except the custom asset editor's.
    /// </summary>
    public class EltadorLogFileCollector : ILogFileCollector
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ICompanyDirectoryProvider _companyDirectoryProvider;
        private readonly ILogger _logger;

        public EltadorLogFileCollector(IFileSystemProvider fileSystemProvider, ICompanyDirectoryProvider companyDirectoryProvider, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _companyDirectoryProvider = companyDirectoryProvider;
            _logger = logger;
        }

        public virtual IEnumerable<LogFileData> GetAvailableLogFiles()
        {
            // For example, "Eltador.log" is kept here and "CustomAssetEditor.log" is left to the
            // other collector.
            return GetLogFiles(name => !name.StartsWith(CustomAssetEditorLogFileCollector.LogNamePrefix, StringComparison.InvariantCultureIgnoreCase), "Eltador");
        }

        protected IEnumerable<LogFileData> GetLogFiles(Func<string, bool> isIncluded, string application)
        {
            var loggingDirectory = _companyDirectoryProvider.GetCompanyDirectory(TempPath.GetTempPath());
            // A missing folder yields an empty list rather than an exception.
            if (!_fileSystemProvider.DirectoryExists(loggingDirectory))
            {
                return Enumerable.Empty<LogFileData>();
            }

            try
            {
                // ToList runs the scan inside the try, so IO errors are caught here instead of
                // when the caller enumerates.
                return _fileSystemProvider.GetDirectoryInfo(loggingDirectory).GetFiles()
                    .Where(file => file.Name.EndsWith(".log", StringComparison.InvariantCultureIgnoreCase) && isIncluded(file.Name))
                    .Select(file => new LogFileData(file)
                    {
                        Application = application,
                        Description = "Log File",
                        Category = Logging.Collection.LogFileCategory.Log
                    })
                    .ToList();
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                // Listing failures are logged as warnings and reported as no files; other
                // exception types propagate.
                _logger.LogException(exception, $"Unable to list the log files in {loggingDirectory}", LogLevel.Warning);
                return Enumerable.Empty<LogFileData>();
            }
        }
    }
}
