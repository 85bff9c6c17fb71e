/*
 * Runs the driver analysis. A good result returns true without any message. Otherwise the check
 * logs a warning, shows the warning text and its link at Error or Warning severity, and returns
 * false only for a critical result.
 */
using Eltador.ComputerStats;
using Eltador.Localization;

namespace Eltador.Gui.GraphicsDriverVersionCheck
{
    /// <summary>
    /// Checked before the renderer starts: an outdated graphics driver is reported to the user; only a driver older
    /// than the critical floor stops the start.
    /// </summary>
    public class GraphicsDriverVersionCheck : IGraphicsDriverVersionCheck
    {
        private readonly ComputerStatsInquirer _computerStatsInquirer;
        private readonly IInteractionProvider _interactionProvider;
        private readonly ILogger _logger;

        public GraphicsDriverVersionCheck(ComputerStatsInquirer computerStatsInquirer, IInteractionProvider interactionProvider, ILogger logger)
        {
            _computerStatsInquirer = computerStatsInquirer;
            _interactionProvider = interactionProvider;
            _logger = logger;
        }

        public bool Check()
        {
            var analysis = _computerStatsInquirer.MakeGraphicsDriverVersionAnalysis();
            if (analysis.IsOk())
            {
                return true;
            }

            _logger.LogWarning($"Outdated graphics driver: {analysis}");
            // The severity matches the outcome: Error goes with a start that will be stopped, and
            // Warning with one that goes on.
            _interactionProvider.RequestAcknowledgment(Eltador.Localization.Commands.Start_Progress_Driver_Name,
                GeneralSettings.Rendering_OutdatedDriverWarning_Text + "\n" + GeneralSettings.Rendering_OutdatedDriverWarning_Link,
                analysis.IsCritical() ? DialogSeverity.Error : DialogSeverity.Warning);
            // For example, an outdated but not critical driver gives a warning and returns true,
            // and a critical one gives an error and returns false.
            return !analysis.IsCritical();
        }
    }
}
