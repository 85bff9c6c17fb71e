/*
 * Enumerates the log files that can currently be gathered, as LogFileData entries.
 */
using System.Collections.Generic;

namespace Eltador.Logging.Collection
{
    public interface ILogFileCollector
    {
        IEnumerable<LogFileData> GetAvailableLogFiles();
    }
}
