using System.Collections.Generic;

namespace Eltador.Feedback
{
    public interface ILogFileCollector
    {
        IEnumerable<LogFileData> GetAvailableLogFiles();
    }
}
