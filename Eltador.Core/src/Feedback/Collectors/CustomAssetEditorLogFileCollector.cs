/*
 * Lists the custom asset editor's log files by reusing the base collector's directory scan with
 * the opposite name filter and its own application label.
 */
using System;
using System.Collections.Generic;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Logging.Collection;

namespace Eltador.Feedback
{
    /// <summary>
    /// The log files of the custom asset editor, which logs as "CustomAssetEditor" beside Eltador.
    /// </summary>
    public class CustomAssetEditorLogFileCollector : EltadorLogFileCollector
    {
        internal const string LogNamePrefix = "CustomAssetEditor";

        public CustomAssetEditorLogFileCollector(IFileSystemProvider fileSystemProvider, ICompanyDirectoryProvider companyDirectoryProvider, ILogger logger)
            : base(fileSystemProvider, companyDirectoryProvider, logger)
        {
        }

        public override IEnumerable<LogFileData> GetAvailableLogFiles()
        {
            // The prefix match ignores case, so "customasseteditor.log" is included; the base scan
            // also requires the ".log" suffix.
            return GetLogFiles(name => name.StartsWith(LogNamePrefix, StringComparison.InvariantCultureIgnoreCase), "Custom Asset Editor");
        }
    }
}
