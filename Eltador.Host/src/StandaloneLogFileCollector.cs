using System;
using System.Collections.Generic;
using Eltador.Feedback;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Logging.Collection;

namespace Eltador.Host
{
    /// <summary>
    /// The log files of this host, which logs as "EltadorStandaloneHost" in the company folder of the
    /// temp directory (<see cref="EltadorPlugin.CreateLoggerFactory"/>).
    /// </summary>
    public class StandaloneLogFileCollector : EltadorLogFileCollector
    {
        internal const string LogNamePrefix = "EltadorStandaloneHost";

        public StandaloneLogFileCollector(IFileSystemProvider fileSystemProvider, ICompanyDirectoryProvider companyDirectoryProvider, ILogger logger)
            : base(fileSystemProvider, companyDirectoryProvider, logger)
        {
        }

        public override IEnumerable<LogFileData> GetAvailableLogFiles()
        {
            return GetLogFiles(name => name.StartsWith(LogNamePrefix, StringComparison.InvariantCultureIgnoreCase), "Eltador Standalone Host");
        }
    }
}
