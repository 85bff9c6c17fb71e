/*
 * Main start button that moves through three stages: start the renderer, run a full export, then
 * toggle live updates. UpdateButtonState runs on active-document, rendering-state and license
 * events and rewrites the text, icon and IsEnabled from the current state. ExecuteAsync picks its
 * action by the same rendering-state tests that SetTextAndIcon applies after its license check.
 * Checks that touch the CAD run on its thread through the dispatcher and report problems with
 * native message boxes.
 */
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Localization;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Dispatching;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using Eltador.Sollavex.Plugin.Toolbar;
using System;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin.Commands
{
    public class StartEltadorCommand : BaseCommand
    {
        private readonly SollavexRenderingSync _renderingSync;
        private readonly ICurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly SollavexLicense _sollavexLicense;
        private readonly ICadDispatcher _cadDispatcher;
        private readonly IWrappedLayerApi _layerApi;
        private readonly IHostApi _hostApi;
        private readonly ICadDocuments _documents;
        private readonly IHostVersionReader _hostVersionReader;

        /// <summary>
        /// The documents argument arrives as ISollavexDocuments but is stored as ICadDocuments;
        /// ExecuteAsync casts ActiveDocument back to ISollavexDocument.
        /// </summary>
        public StartEltadorCommand(SollavexRenderingSync renderingSync, ICurrentRenderingStateProvider currentRenderingStateProvider, SollavexLicense sollavexLicense, ICadDispatcher cadDispatcher,
            IWrappedLayerApi layerApi, IHostApi hostApi, ISollavexDocuments documents, IHostVersionReader hostVersionReader)
            : base(SollavexToolIds.StartEltadorCommandId, "Eltador_StartEltadorTool", CommandType.Button)
        {
            _renderingSync = renderingSync;
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _sollavexLicense = sollavexLicense;
            _cadDispatcher = cadDispatcher;
            _layerApi = layerApi;
            _hostApi = hostApi;
            _documents = documents;
            _hostVersionReader = hostVersionReader;

            // State is refreshed only when one of these three events fires. The constructor
            // doesn't call UpdateButtonState, so IsEnabled stays at the base default of false
            // until the first event.
            documents.ActiveDocumentChanging += (sender, args) => UpdateButtonState();
            currentRenderingStateProvider.CurrentStateChanged += (sender, args) => UpdateButtonState();
            sollavexLicense.LicenseStateChanged += (sender, args) => UpdateButtonState();

            Title = Localization.Commands.Start_Title;
            HelpText = Localization.Commands.Start_HelpText;
            IconName = "start.png";
        }

        private void UpdateButtonState()
        {
            SetTextAndIcon(_currentRenderingStateProvider.CurrentState, _sollavexLicense.CurrentLicenseState);
            SetAvailability(_currentRenderingStateProvider.CurrentState);
        }

        /// <summary>
        /// The first matching case wins, in this order: license missing, renderer not running,
        /// queue not open or recoverable pause, live updates requested, and otherwise live updates
        /// idle.
        /// </summary>
        private void SetTextAndIcon(RenderingState renderState, LicenseState licenseState)
        {
            if (!licenseState.IsFeatureStartEltadorAvailable)
            {
                Title = Localization.Commands.Start_Title;
                HelpText = Localization.Commands.Start_LicenseInvalid_HelpText;
                IconName = "start.png";
                return;
            }

            if (!renderState.IsRunning)
            {
                Title = Localization.Commands.Start_Title;
                HelpText = Localization.Commands.Start_HelpText;
                IconName = "start.png";
                return;
            }

            // A null ActiveRenderQueue counts as not open, since null != Open, so a running
            // renderer without a queue offers the update action.
            if (renderState.ActiveRenderQueue?.GetState() != RenderQueueState.Open || renderState.AreLiveUpdatesPausedBySollavexButRecoverable)
            {
                Title = Localization.Commands.Start_Update_Title;
                HelpText = Localization.Commands.Start_Update_HelpText;
                IconName = "start.png";
                return;
            }

            if (renderState.AreLiveUpdatesRequested)
            {
                Title = Localization.Commands.LiveUpdates_Disabled_Title;
                HelpText = Localization.Commands.LiveUpdates_Disable_HelpText;
                IconName = "pause.png";
                return;
            }

            Title = Localization.Commands.LiveUpdates_Enable_HelpText;
            HelpText = Localization.Commands.LiveUpdates_Enable_HelpText;
            IconName = "start.png";
        }

        /// <summary>
        /// License state plays no part here; an unlicensed button may still be enabled and only
        /// shows the license help text.
        /// </summary>
        private void SetAvailability(RenderingState renderState)
        {
            // Without an active document there is nothing to start or export.
            if (_documents.ActiveDocument == null)
            {
                IsEnabled = false;
                return;
            }

            if (!renderState.IsRunning)
            {
                IsEnabled = true;
                return;
            }

            // Both conditions are needed: a Sollavex pause with an open queue disables the button,
            // while the same pause with a queue that isn't open falls through to the checks below.
            if (renderState.AreLiveUpdatesPausedBySollavex &&
                renderState.ActiveRenderQueue?.GetState() == RenderQueueState.Open)
            {
                IsEnabled = false;
                return;
            }

            if (renderState.IsCapturing)
            {
                IsEnabled = false;
                return;
            }

            if (!renderState.AreLiveUpdatesPossible)
            {
                IsEnabled = false;
                return;
            }

            IsEnabled = true;
        }

        /// <summary>
        /// The branches mirror SetTextAndIcon after its license check: when not running it starts
        /// the renderer, when the queue isn't open or the pause is recoverable it runs a full
        /// export, and otherwise it flips AreLiveUpdatesRequested. Each branch returns, so one
        /// click does one thing.
        /// </summary>
        protected override async Task ExecuteAsync()
        {
            var renderState = _currentRenderingStateProvider.CurrentState;

            if (!renderState.IsRunning)
            {
                if (await CheckCadStateAndShowMessageboxAsync())
                {
                    // The version check runs only after the CAD checks pass; on the unsupported
                    // version the renderer starts only if the user answers yes.
                    if (IsVwVersionUnsupported())
                    {
                        var userAccepts = await ShowVersionUnsupportedMessageBoxAsync();
                        if (userAccepts)
                        {
                            await _renderingSync.RaiseStartRendererAsync();
                        }
                    }
                    else
                    {
                        await _renderingSync.RaiseStartRendererAsync();
                    }
                }

                return;
            }

            if (renderState.ActiveRenderQueue?.GetState() != RenderQueueState.Open || renderState.AreLiveUpdatesPausedBySollavexButRecoverable)
            {
                if (await CheckCadStateAndShowMessageboxAsync())
                {
                    // Assumes that the active document, once checked, is an ISollavexDocument.
                    var activeDocument = (ISollavexDocument)_documents.ActiveDocument;
                    await renderState.Session.ExecuteFullExportOnDocumentAsync(activeDocument);
                }

                return;
            }

            // The read and the write of CurrentState happen in one dispatched call on the CAD
            // thread, so no other CAD-thread work runs between them.
            await _cadDispatcher.InvokeOnAnyDocumentAsync(() =>
            {
                _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with { AreLiveUpdatesRequested = !_currentRenderingStateProvider.CurrentState.AreLiveUpdatesRequested };
            });
        }

        private async Task<bool> ShowVersionUnsupportedMessageBoxAsync()
        {
            return await _cadDispatcher.InvokeOnAnyDocumentAsync(() => ShowNativeQuestionMessageBox(Localization.Sollavex.Start_VersionNotSupported_Title, Localization.Sollavex.Start_VersionNotSupported_Body));
        }

        private bool IsVwVersionUnsupported()
        {
            // Only version 28 with service pack 0 is flagged; version 28 with service pack 1, or
            // 29 with 0, passes.
            return _hostVersionReader.SollavexCadVersion == 28 && _hostVersionReader.SollavexServicePack == 0;
        }

        /// <summary>
        /// Runs the checks inside a dispatched call for the active document. Any exception,
        /// including the fault from a null active document, shows the generic error box and yields
        /// false.
        /// </summary>
        private async Task<bool> CheckCadStateAndShowMessageboxAsync()
        {
            try
            {
                return await _cadDispatcher.InvokeAsync(_documents.ActiveDocument, () =>
                {
                    // The && short-circuits: in a sheet layer the view check never runs, so the
                    // user sees at most one message.
                    return EnsureNotInSheetLayer() && EnsureInAllowedView();
                });
            }
            catch (Exception)
            {
                await _cadDispatcher.InvokeOnAnyDocumentAsync(() => ShowNativeCriticalMessageBox(Localization.Sollavex.Start_GenericError_Body));
                return false;
            }
        }

        private bool EnsureNotInSheetLayer()
        {
            if (_layerApi.GetActiveLayer().LayerType == LayerType.LayerSheet)
            {
                ShowNativeCriticalMessageBox(Localization.Sollavex.Start_SelectDesignLayer_Body);
                return false;
            }

            return true;
        }

        private bool EnsureInAllowedView()
        {
            // Only the 2D-view and not-unified-view reasons block the start; any other reason
            // passes.
            var liveSyncPauseReason = _hostApi.ShouldPauseLiveSync();

            if (liveSyncPauseReason == LiveSyncPauseReason.In2DView)
            {
                ShowNativeCriticalMessageBox(Localization.Sollavex.Start_In2DView_Body);
                return false;
            }

            if (liveSyncPauseReason == LiveSyncPauseReason.NotInUnifiedView)
            {
                ShowNativeCriticalMessageBox(Localization.Sollavex.Start_NotInUnifiedView_Body);
                return false;
            }

            return true;
        }

        private void ShowNativeCriticalMessageBox(string message)
        {
            // The message is prefixed with the Start title and a colon, for example "<Start
            // title>: <body>", under the shared generic error title.
            _hostApi.ShowMessageBoxCritical(Localization.Commands.Shared_GenericError_Title, Localization.Commands.Start_Title + ": " + message);
        }

        private bool ShowNativeQuestionMessageBox(string title, string message)
        {
            return _hostApi.ShowMessageBoxQuestion(title, message);
        }
    }
}
