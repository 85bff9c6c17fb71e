using System;
using System.Diagnostics;

namespace Eltador.Logging
{
    /// <summary>
    /// First-chance exceptions are seen before any catch runs, so this also sees exceptions handled
    /// later.
    /// </summary>
    public interface IGlobalEventsFilter
    {
        /// <summary>
        /// This filters out specific exceptions that do not matter, and would only cause console noise
        /// </summary>
        /// <param name="exception">the exception being thrown</param>
        /// <param name="stackTrace">the stacktrace of where the exception was thrown</param>
        /// <returns>True if exception is to be ignored</returns>
        bool FilterFirstChanceException(Exception exception, StackTrace stackTrace);
    }
}
