/*
 * Declares a source that lists available log files as LogFileData.
 */
using System.Collections.Generic;
using Eltador.Logging.Collection;

namespace Eltador.Feedback
{
    public interface ILogFileCollector
    {
        IEnumerable<LogFileData> GetAvailableLogFiles();
    }
}
