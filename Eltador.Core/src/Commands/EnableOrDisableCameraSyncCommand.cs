/*
 * Presents a checkable command that toggles whether the host application's camera is synced to
 * Eltador. SetAvailability keeps the enabled state, check mark and help text current. It runs once
 * during construction and again whenever the sync state raises PropertyChanged or the active CAD
 * document changes. The nested Executor does the actual toggle, and it refuses while the API
 * capture state reports that it is unavailable.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Eltador.Cad.Documents;
using Eltador.Localization;
using Eltador.Renderer;

namespace Eltador.Commands
{
    using Commands = Eltador.Localization.Commands;

    public class EnableOrDisableCameraSyncCommand : CaptureStateDependentCommand<EnableOrDisableCameraSyncCommand.Executor>
    {
        private readonly ICameraSyncState _cameraSyncState;
        private readonly IHostVersionReader _hostVersionReader;
        private readonly ICadDocuments _documents;

        /// <summary>
        /// The fields must be assigned before the SetAvailability call below, because that method
        /// reads _documents and _cameraSyncState.
        /// </summary>
        public EnableOrDisableCameraSyncCommand(ICameraSyncState cameraSyncState, IHostVersionReader hostVersionReader, ICadDocuments documents)
        {
            _cameraSyncState = cameraSyncState;
            _hostVersionReader = hostVersionReader;
            _documents = documents;
            Title = Commands.CameraSync_Title;
            IconName = "synch_camera.png";

            SetAvailability(this, EventArgs.Empty);

            // An empty property name subscribes to every property change of the sync state. Both
            // event managers hold the command weakly, so these subscriptions do not keep it alive.
            PropertyChangedEventManager.AddHandler(_cameraSyncState, SetAvailability, string.Empty);
            WeakEventManager<ICadDocuments, ActiveDocumentChangedEventArgs>.AddHandler(_documents, nameof(ICadDocuments.ActiveDocumentChanged), SetAvailability);
            FixedHelpText = string.Format(Commands.CameraSync_HelpText, _hostVersionReader.HostName);
        }

        protected sealed override void SetAvailability(object sender, EventArgs e)
        {
            base.SetAvailability(sender, e);
            // Keeps the base class's result and only narrows it: the command also needs an active
            // document and a host that is not blocked.
            IsEnabled = IsEnabled && (_documents.ActiveDocument != null && !IsHostBlocked);

            if (_cameraSyncState.SyncHostAppToEltadorRequested)
            {
                HelpText = Commands.CameraSync_Disable_HelpText;
                IsChecked = true;
            }
            else
            {
                HelpText = string.Format(Commands.CameraSync_Enable_HelpText, _hostVersionReader.HostName);
                IsChecked = false;
            }
        }

        public class Executor : CommandExecutor
        {
            private readonly ICameraSyncState _cameraSyncState;
            private readonly IApiCaptureState _apiCaptureState;

            public Executor(ICameraSyncState cameraSyncState, IApiCaptureState apiCaptureState)
            {
                _cameraSyncState = cameraSyncState;
                _apiCaptureState = apiCaptureState;
            }

            public override void Execute()
            {
                // Refuses to toggle while capture is unavailable and reports the command title and
                // the capture state's name. In that case the sync flag is left as it was.
                if (!_apiCaptureState.IsAvailable)
                {
                    throw new CommandExecutionException(nameof(EnableOrDisableCameraSyncCommand),
                        string.Format(Commands.Shared_Error_CaptureInProgress_Body,
                            Commands.CameraSync_Title,
                            _apiCaptureState.StateName));
                }

                _cameraSyncState.SyncHostAppToEltadorRequested = !_cameraSyncState.SyncHostAppToEltadorRequested;
            }
        }
    }
}
