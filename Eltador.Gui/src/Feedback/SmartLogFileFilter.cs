using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Feedback;
using LogFileCategory = Eltador.Logging.Collection.LogFileCategory;
using LogFileData = Eltador.Logging.Collection.LogFileData;

namespace Eltador.Gui.Feedback
{
    /// <summary>
    /// Chooses which collected log files go with a feedback report and how: the newest log of each application
    /// (and any log whose time is unknown) is sent plain as an active log file, older logs and crash dumps are
    /// zipped, files older than <see cref="MaximumAge"/> are dropped, and the Windows event log goes only when
    /// the user asked for it.
    /// </summary>
    public class SmartLogFileFilter
    {
        public static readonly TimeSpan MaximumAge = TimeSpan.FromDays(30);

        /// <summary>
        /// The application name <see cref="WindowsEventLogFileCollector"/> gives its file.
        /// </summary>
        private const string WindowsEventLogApplication = "Windows";

        /// <summary>
        /// Sorts newest first and removes files older than <see cref="MaximumAge"/>; files without a time stay.
        /// </summary>
        public void SortByDateAndRemoveTooOld(List<LogFileData> logFiles)
        {
            DateTime oldest = DateTime.Now - MaximumAge;
            logFiles.RemoveAll(file => HasTime(file) && file.SortTime < oldest);
            logFiles.Sort((a, b) => b.SortTime.CompareTo(a.SortTime));
        }

        public Dictionary<LogFileData, LogFileAction> DetermineLogFileActions(List<LogFileData> logFiles, bool includeWindowsEventLogs)
        {
            var actions = new Dictionary<LogFileData, LogFileAction>();
            var applicationsWithActiveLog = new HashSet<string>();

            foreach (LogFileData logFile in logFiles.OrderByDescending(file => file.SortTime))
            {
                if (logFile.Application == WindowsEventLogApplication)
                {
                    actions[logFile] = includeWindowsEventLogs ? LogFileAction.SendPlain : LogFileAction.DontSend;
                }
                else if (logFile.Category == LogFileCategory.CrashDump)
                {
                    actions[logFile] = LogFileAction.SendZipped;
                }
                else if (!HasTime(logFile) || applicationsWithActiveLog.Add(logFile.Application ?? string.Empty))
                {
                    actions[logFile] = LogFileAction.SendPlain;
                }
                else
                {
                    actions[logFile] = LogFileAction.SendZipped;
                }
            }

            return actions;
        }

        private static bool HasTime(LogFileData logFile) => logFile.SortTime > DateTime.MinValue.AddDays(1);
    }
}
