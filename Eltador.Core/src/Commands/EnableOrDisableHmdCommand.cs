/*
 * Provides a checkable command that switches the head-mounted display on or off. SetAvailability
 * runs once during construction. It runs again on any property change of the HMD, capture or
 * application state, and whenever the active document changes. It sets the check mark from the HMD
 * state and the help text from the GUI mode. It enables the command only when capture is
 * available, the GUI is in default mode and a document is active. The nested Executor checks
 * capture and GUI mode again before flipping the HMD state, and throws a CommandExecutionException
 * when either check fails.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Eltador.Cad.Documents;
using Eltador.Hmd;
using Eltador.Renderer;
using Eltador.Localization;

namespace Eltador.Commands
{
    using Commands = Eltador.Localization.Commands;

    public class EnableOrDisableHmdCommand : Command<EnableOrDisableHmdCommand.Executor>
    {
        private readonly IHmdState _hmdState;
        private readonly IApiCaptureState _apiCaptureState;
        private readonly IApplicationState _applicationState;
        private readonly ICadDocuments _documents;

        public EnableOrDisableHmdCommand(IHmdState hmdState, IApiCaptureState apiCaptureState, IApplicationState applicationState, ICadDocuments documents)
        {
            _hmdState = hmdState;
            _apiCaptureState = apiCaptureState;
            _applicationState = applicationState;
            _documents = documents;
            Title = Commands.Hmd_Title;
            FixedHelpText = Commands.Hmd_HelpText;

            SetAvailability(this, EventArgs.Empty);

            PropertyChangedEventManager.AddHandler(_hmdState, SetAvailability, string.Empty);
            PropertyChangedEventManager.AddHandler(_apiCaptureState, SetAvailability, string.Empty);
            PropertyChangedEventManager.AddHandler(_applicationState, SetAvailability, string.Empty);
            WeakEventManager<ICadDocuments, ActiveDocumentChangedEventArgs>.AddHandler(_documents, nameof(_documents.ActiveDocumentChanged), SetAvailability);
        }

        /// <summary>
        /// Recomputes IsEnabled from scratch on each call rather than starting from any base-class
        /// result.
        /// </summary>
        private void SetAvailability(object sender, EventArgs e)
        {
            // The check mark tracks the HMD state even while the command is disabled.
            IsChecked = _hmdState.IsEnabled;

            var isInDefaultMode = _applicationState.GuiMode == GuiMode.Default;

            // Outside default mode, the help text uses the leave-mode confirmation string, filled
            // with the localized mode name and this command's Title.
            if (!isInDefaultMode)
            {
                var localizedGuiMode = GuiModeTextConverter.ConvertToLocalizedText(_applicationState.GuiMode);
                HelpText = 
                    string.Format(
                        Commands.Shared_Error_LeaveModeConfirmation_Title,
                        localizedGuiMode, 
                        Title);
            }
            else
            {
                HelpText = _hmdState.IsEnabled ? Commands.Hmd_Disable_HelpText : Commands.Hmd_Enable_HelpText;
            }

            // All three conditions must hold. The Executor enforces the first two again when it
            // runs.
            IsEnabled = _apiCaptureState.IsAvailable && isInDefaultMode && _documents.ActiveDocument != null;
        }

        public class Executor : CommandExecutor
        {
            private readonly IHmdState _hmdState;
            private readonly IApiCaptureState _apiCaptureState;
            private readonly IApplicationState _applicationState;

            public Executor(IHmdState hmdState, IApiCaptureState apiCaptureState, IApplicationState applicationState)
            {
                _hmdState = hmdState;
                _apiCaptureState = apiCaptureState;
                _applicationState = applicationState;
            }

            public override void Execute()
            {
                if (!_apiCaptureState.IsAvailable)
                {
                    throw new CommandExecutionException(nameof(EnableOrDisableHmdCommand), 
                        string.Format(Commands.Shared_Error_CaptureInProgress_Body, 
                            Commands.Hmd_Enable_Name, 
                            _apiCaptureState.StateName));
                }

                // The checks run in this order, so when capture is unavailable, that error is
                // reported instead of the GUI mode error.
                if (_applicationState.GuiMode != GuiMode.Default)
                {
                    throw new CommandExecutionException(nameof(EnableOrDisableHmdCommand), Commands.Hmd_Enable_Error);
                }

                _hmdState.IsEnabled = !_hmdState.IsEnabled;
            }
        }
    }
}
