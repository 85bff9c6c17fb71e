using System.Threading.Tasks;

namespace Eltador.Gui.AboutBox
{
    /// <summary>
    /// Looks for a newer version of the product. No part of this build holds an update service or its client, so
    /// no newer version is ever found: the start-up check does nothing and an explicit check reports the current
    /// version as the latest.
    /// </summary>
    public class AutoUpdater
    {
        private readonly ILogger _logger;

        public AutoUpdater(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The silent check at start-up.
        /// </summary>
        public void Run()
        {
            _logger.LogDebug("No update service: the version check at start-up is skipped.");
        }

        /// <summary>
        /// The check the user asked for; true when a newer version was found and offered.
        /// </summary>
        public Task<bool> RunExplicitAsync()
        {
            return Task.FromResult(false);
        }
    }
}
