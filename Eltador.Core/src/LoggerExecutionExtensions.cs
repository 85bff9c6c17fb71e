using System;
using System.Threading.Tasks;

namespace Eltador
{
    /// <summary>
    /// Runs work whose failure must be logged where it happens.
    /// </summary>
    public static class LoggerExecutionExtensions
    {
        /// <summary>
        /// Logs an exception of the action. With doNotReportCrash it ends there; otherwise it is
        /// rethrown, so it still reaches the crash handling.
        /// </summary>
        public static async Task ExecuteSafelyAsync(this ILogger logger, Func<Task> action, bool doNotReportCrash = false)
        {
            try
            {
                await action();
            }
            catch (Exception ex)
            {
                logger.LogException(ex);
                if (!doNotReportCrash)
                {
                    throw;
                }
            }
        }
    }
}
