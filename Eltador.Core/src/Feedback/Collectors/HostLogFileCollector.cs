using System.Collections.Generic;
using Eltador.Logging.Collection;

namespace Eltador.Feedback
{
    /// <summary>
    /// Offers the log files that one of the shared collectors (Eltador.Logging.Collection) finds
    /// to the feedback report.
    /// </summary>
    public abstract class HostLogFileCollector : ILogFileCollector
    {
        private readonly Logging.Collection.ILogFileCollector _collector;

        protected HostLogFileCollector(Logging.Collection.ILogFileCollector collector)
        {
            _collector = collector;
        }

        public IEnumerable<LogFileData> GetAvailableLogFiles()
        {
            return _collector.GetAvailableLogFiles();
        }
    }
}
