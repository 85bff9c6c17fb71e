using System;
using System.Linq;
using Eltador.ComputerStats;
using Eltador.Gui.Feedback;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// Decides whether the renderer is closed after a renderer error. An error the user chose to always ignore
    /// (same error type and message) is passed over; for any other the user chooses to close the renderer, keep it
    /// running or always ignore the error. After a close the critical feedback window is offered, and with
    /// <see cref="WaitForFeedback"/> the call returns only once it has been closed.
    /// Used in the renderer's process (<see cref="Bootstrapping.LinkEltadorInstanceToErrorHandler"/>) and by the
    /// standalone error handler process, whose exit code is this decision.
    /// </summary>
    public class EltadorErrorHandler
    {
        private enum Choice
        {
            Close,
            KeepRunning,
            AlwaysIgnore
        }

        private readonly ComputerStatsInquirer _computerStatsInquirer;
        private readonly IModalDialogManager _modalDialogManager;
        private readonly IErrorHandlerConfiguration _configuration;
        private readonly CriticalFeedbackWindowFactory _criticalFeedbackWindowFactory;
        private readonly ILogger _logger;

        public EltadorErrorHandler(
            ComputerStatsInquirer computerStatsInquirer,
            IModalDialogManager modalDialogManager,
            IErrorHandlerConfiguration configuration,
            CriticalFeedbackWindowFactory criticalFeedbackWindowFactory,
            ILogger logger)
        {
            _computerStatsInquirer = computerStatsInquirer;
            _modalDialogManager = modalDialogManager;
            _configuration = configuration;
            _criticalFeedbackWindowFactory = criticalFeedbackWindowFactory;
            _logger = logger;
        }

        public IInteractionProvider InteractionProvider { get; set; }

        /// <summary>
        /// The thread the error dialog and the feedback window are shown on.
        /// </summary>
        public IEltadorUiDispatcher UiDispatcher { get; set; }

        /// <summary>
        /// When set, a close waits until the critical feedback window is closed; otherwise it is only posted.
        /// </summary>
        public bool WaitForFeedback { get; set; }

        /// <summary>
        /// An error raised by the renderer in this process: the GPU it runs on is not known here.
        /// </summary>
        public bool ShouldCloseAfterRendererError(EngineErrorState errorState)
        {
            return ShouldCloseAfterRendererError(errorState.ErrorCode, GpuMode.UNKNOWN, null, errorState.Message);
        }

        public bool ShouldCloseAfterRendererError(ErrorStateType errorState, GpuMode requestedGpuMode, string requestedGpuName, string message = null)
        {
            // No error state: there is nothing to handle and the renderer keeps running.
            if (errorState == ErrorStateType.NONE)
            {
                return false;
            }

            message ??= string.Empty;
            if (_configuration.IsIgnored(errorState, message))
            {
                _logger.LogInformation($"Renderer error {(int)errorState} is ignored as the user chose: {message}");
                return false;
            }

            _logger.LogError($"Renderer error {(int)errorState} (requested GPU: {requestedGpuName}, {requestedGpuMode}): {message}");

            // Closing is the answer when the dialog is left without a choice.
            var choice = Choice.Close;
            UiDispatcher.Invoke(() =>
            {
                using (_modalDialogManager.AllowModalDialog())
                {
                    InteractionProvider.ShowTaskWithCustomLinks(
                        "Renderer error",
                        $"The renderer reported error {(int)errorState}. {message}",
                        new[]
                        {
                            Tuple.Create("Close the renderer", "", (Action)(() => choice = Choice.Close)),
                            Tuple.Create("Keep the renderer running", "", (Action)(() => choice = Choice.KeepRunning)),
                            Tuple.Create("Always ignore this error", "", (Action)(() => choice = Choice.AlwaysIgnore))
                        },
                        0,
                        DescribeGpus(requestedGpuMode, requestedGpuName));
                }
            });

            if (choice == Choice.AlwaysIgnore)
            {
                _configuration.AlwaysIgnore(errorState, message);
            }

            if (choice != Choice.Close)
            {
                return false;
            }

            OfferFeedback();
            return true;
        }

        private string DescribeGpus(GpuMode requestedGpuMode, string requestedGpuName)
        {
            var found = _computerStatsInquirer.GetVideoProcessorInfo()
                .Select(gpu => $"{gpu.Description} (driver {gpu.DriverVersion}, {gpu.DriverDate})");
            return $"Requested GPU: {requestedGpuName} ({requestedGpuMode}){Environment.NewLine}"
                   + $"GPUs found: {string.Join(", ", found)}";
        }

        private void OfferFeedback()
        {
            void Show()
            {
                using (_modalDialogManager.AllowModalDialog())
                {
                    _criticalFeedbackWindowFactory.ShowCriticalDialog();
                }
            }

            if (WaitForFeedback)
            {
                UiDispatcher.Invoke(Show);
            }
            else
            {
                UiDispatcher.Post(Show);
            }
        }
    }
}
