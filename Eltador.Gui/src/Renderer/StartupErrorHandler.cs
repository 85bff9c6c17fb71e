using System;
using System.Linq;
using Eltador.ComputerStats;
using Eltador.Execution;
using Eltador.Gui.Feedback;
using Eltador.License;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// Shows the user why the renderer did not start. Leaving the licence dialog is the user's choice and shows
    /// nothing. Otherwise the renderer window is closed; a folder the renderer may not write to (the Documents
    /// folder, where settings and logs live) gets its own dialog, any other failure the critical feedback window
    /// with the failure and the graphics cards found.
    /// </summary>
    public class StartupErrorHandler
    {
        /// <summary>
        /// Windows Security's page for controlled folder access, the usual reason a program may not write to the
        /// Documents folder.
        /// </summary>
        private const string ControlledFolderAccessSettings = "windowsdefender://ransomwareprotection";

        private readonly ComputerStatsInquirer _computerStatsInquirer;
        private readonly IModalDialogManager _modalDialogManager;
        private readonly IProcessProvider _processProvider;
        private readonly IEltadorUiDispatcher _dispatcher;
        private readonly CriticalFeedbackWindowFactory _criticalFeedbackWindowFactory;
        private readonly RendererWindowHostManager _rendererWindowHostManager;
        private readonly ILogger _logger;

        public StartupErrorHandler(ComputerStatsInquirer computerStatsInquirer, IModalDialogManager modalDialogManager,
            IProcessProvider processProvider, IEltadorUiDispatcher dispatcher, CriticalFeedbackWindowFactory criticalFeedbackWindowFactory,
            RendererWindowHostManager rendererWindowHostManager, ILogger logger)
        {
            _computerStatsInquirer = computerStatsInquirer;
            _modalDialogManager = modalDialogManager;
            _processProvider = processProvider;
            _dispatcher = dispatcher;
            _criticalFeedbackWindowFactory = criticalFeedbackWindowFactory;
            _rendererWindowHostManager = rendererWindowHostManager;
            _logger = logger;
        }

        public void HandleStartupException(Exception exception)
        {
            if (exception is LicenseDialogQuitException)
            {
                _logger.Log(LogLevel.Information, "The renderer was not started: the licence dialog was left.");
                return;
            }

            _logger.LogException(exception, "The renderer failed to start.");

            CloseRendererWindow();

            if (IsFolderAccessError(exception))
            {
                _dispatcher.Invoke(ShowDocumentsFolderAccessDialog);
            }
            else
            {
                var infoText = $"{exception.GetUserFriendlyMessage() ?? exception.Message}{Environment.NewLine}{DescribeGpus()}";
                _dispatcher.Invoke(() =>
                {
                    using (_modalDialogManager.AllowModalDialog())
                    {
                        _criticalFeedbackWindowFactory.ShowCriticalDialog(Localization.Feedback.StartupError_Feedback_Title,
                            Localization.Feedback.StartupError_Feedback_Body, infoText);
                    }
                });
            }
        }

        /// <summary>
        /// Access to a file or folder was refused somewhere in the failure (inner and aggregated ones included).
        /// </summary>
        public static bool IsFolderAccessError(Exception exception)
        {
            return exception switch
            {
                null => false,
                UnauthorizedAccessException => true,
                AggregateException aggregate => aggregate.InnerExceptions.Any(IsFolderAccessError),
                _ => IsFolderAccessError(exception.InnerException)
            };
        }

        /// <summary>
        /// A window of a renderer that did not start stays empty: it goes before the failure is shown.
        /// </summary>
        private void CloseRendererWindow()
        {
            var window = _rendererWindowHostManager.ActiveWindow;
            window?.Dispatcher.Invoke(window.Close);
        }

        private void ShowDocumentsFolderAccessDialog()
        {
            using (_modalDialogManager.AllowModalDialog())
            using (var dialog = new TaskDialog
            {
                Caption = Localization.Feedback.StartupError_DocumentsFolderAccess_Title,
                InstructionText = Localization.Feedback.StartupError_DocumentsFolderAccess_Subtitle,
                Text = OperatingSystem.IsWindows()
                    ? Localization.Feedback.StartupError_DocumentsFolderAccess_Body_Windows
                    : Localization.Feedback.StartupError_DocumentsFolderAccess_Body,
                Icon = TaskDialogStandardIcon.Error,
                StandardButtons = TaskDialogStandardButtons.Ok,
                Cancelable = true
            })
            {
                if (OperatingSystem.IsWindows())
                {
                    var openSettings = new TaskDialogCommandLink("openSettings", "Open Windows Security", ControlledFolderAccessSettings);
                    openSettings.Click += (_, _) =>
                    {
                        dialog.Close(TaskDialogResult.Ok);
                        _processProvider.Start(ControlledFolderAccessSettings);
                    };
                    dialog.Controls.Add(openSettings);
                }

                dialog.Show();
            }
        }

        private string DescribeGpus()
        {
            var gpus = _computerStatsInquirer.GetVideoProcessorInfo()
                .Select(gpu => $"{gpu.Description} (driver {gpu.DriverVersion}, {gpu.DriverDate})");
            return $"GPUs found: {string.Join(", ", gpus)}";
        }
    }
}
