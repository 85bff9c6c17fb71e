/*
 * Defines the scene export command and its executor. The command recomputes IsEnabled and HelpText
 * on a background task when the license, export state, active document, HMD, site context or GUI
 * mode changes. CAD document and view events and renderer starts and stops also trigger it. The
 * nested Executor checks that the renderer runs, lets the user pick views, may show a limitations
 * dialog and rechecks the license. It then offers to leave video editor mode, asks for a target
 * folder and starts the export without waiting, sending later failures to the error handler.
 */
using Eltador.Async;
using Eltador.Commands;
using Eltador.EltadorSettings;
using static Eltador.EltadorSettings.Setting;
using Eltador.Gui.Screenshot;
using Eltador.Gui.VrayScene;
using Eltador.License;
using Eltador.Renderer;
using Eltador.RendererApi;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Eltador.Gui.Commands
{
    public class VraySceneExportCommand : Command<VraySceneExportCommand.Executor>
    {
        #region fields

        private readonly ILicenseLogic _licenseLogic;
        private readonly VraySceneExportState _vraySceneExportState;
        private readonly RendererApi.IEltadorInstance _instance;
        private readonly IApplicationState _applicationState;
        private readonly IRendererActiveDocumentObserver _activeDocumentObserver;
        private readonly Hmd.IHmdState _hmdState;
        private readonly Eltador.SiteContext.SiteContextState _siteContextState;
        private readonly Cad.Documents.ICadDocuments _documents;
        private readonly Cad.Views.ICadViews _cadViews;

        #endregion

        #region properties

        /// <summary>
        /// First term of the IsEnabled conjunction; a subclass returning false keeps the command
        /// disabled whatever the other state.
        /// </summary>
        protected virtual bool IsSupported => true;

        #endregion

        #region constructor

        public VraySceneExportCommand(
            ILicenseLogic licenseLogic,
            VraySceneExportState vraySceneExportState,
            RendererApi.IEltadorInstance instance,
            IApplicationState applicationState,
            IRendererActiveDocumentObserver activeDocumentObserver,
            Hmd.IHmdState hmdState,
            Eltador.SiteContext.SiteContextState siteContextState,
            Cad.Documents.ICadDocuments documents,
            Cad.Views.ICadViews cadViews)
        {
            _licenseLogic = licenseLogic;
            _vraySceneExportState = vraySceneExportState;
            _instance = instance;
            _applicationState = applicationState;
            _activeDocumentObserver = activeDocumentObserver;
            _hmdState = hmdState;
            _siteContextState = siteContextState;
            _documents = documents;
            _cadViews = cadViews;
            Title = Localization.Commands.VraySceneExport_Title;
            HelpText = Localization.Commands.VraySceneExport_HelpText;

            // An empty property name subscribes to every property change. The weak managers let
            // the sources hold the command only weakly, so these subscriptions don't keep it
            // alive.
            PropertyChangedEventManager.AddHandler(licenseLogic, SetAvailability, string.Empty);
            PropertyChangedEventManager.AddHandler(vraySceneExportState, SetAvailability, string.Empty);
            PropertyChangedEventManager.AddHandler(activeDocumentObserver, SetAvailability, string.Empty);
            PropertyChangedEventManager.AddHandler(hmdState, SetAvailability, string.Empty);
            PropertyChangedEventManager.AddHandler(siteContextState, SetAvailability, string.Empty);
            // GuiModeChanged has its own args type, so OnGUiModechanged adapts it to
            // SetAvailability.
            WeakEventManager<IApplicationState, GuiModeChangedEventArgs>.AddHandler(applicationState, nameof(IApplicationState.GuiModeChanged), OnGUiModechanged);
            // These document and view events carry AsyncEventArgs, so the recomputation is handed
            // to the event as an awaited task rather than started on the thread pool.
            WeakEventManager<Cad.Documents.ICadDocuments, Cad.Documents.DocumentAccessChangedEventArgs>.AddHandler(documents, nameof(Cad.Documents.ICadDocuments.DocumentAccessChanged), OnSetAvailabilityEvent);
            WeakEventManager<Cad.Documents.ICadDocuments, Cad.Documents.DocumentOpenedEventArgs>.AddHandler(documents, nameof(Cad.Documents.ICadDocuments.DocumentOpened), OnSetAvailabilityEvent);
            WeakEventManager<Cad.Documents.ICadDocuments, Cad.Documents.DocumentRenamedEventArgs>.AddHandler(documents, nameof(Cad.Documents.ICadDocuments.DocumentRenamed), OnSetAvailabilityEvent);
            WeakEventManager<Cad.Documents.ICadDocuments, Cad.Documents.DocumentClosedEventArgs>.AddHandler(documents, nameof(Cad.Documents.ICadDocuments.DocumentClosed), OnSetAvailabilityEvent);
            WeakEventManager<Cad.Views.ICadViews, Cad.Views.ViewAddedEventArgs>.AddHandler(cadViews, nameof(Cad.Views.ICadViews.ViewAdded), OnSetAvailabilityEvent);
            WeakEventManager<Cad.Views.ICadViews, Cad.Views.ViewChangedEventArgs>.AddHandler(cadViews, nameof(Cad.Views.ICadViews.ViewChanged), OnSetAvailabilityEvent);
            WeakEventManager<Cad.Views.ICadViews, Cad.Views.ViewRemovedEventArgs>.AddHandler(cadViews, nameof(Cad.Views.ICadViews.ViewRemoved), OnSetAvailabilityEvent);
            instance.AddStartedWeakEventHandler(SetAvailability);
            instance.AddStoppedWeakEventHandler(SetAvailability);

            // Computes the initial state; it runs on the thread pool, so IsEnabled may be updated
            // only after the constructor returns.
            SetAvailability(null, EventArgs.Empty);
        }

        private void OnSetAvailabilityEvent(object sender, AsyncEventArgs e)
        {
            e.AddAwaitedTask(SetAvailabilityAsync());
        }

        private void OnGUiModechanged(object sender, GuiModeChangedEventArgs e)
        {
            SetAvailability(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Starts the recomputation on the thread pool and discards the task, so the raising source
        /// does not wait for it.
        /// </summary>
        private void SetAvailability(object sender, EventArgs e)
        {
            _ = Task.Run(SetAvailabilityAsync);
        }

        /// <summary>
        /// IsEnabled requires every condition to hold. HelpText shows the first reason in this
        /// order: video mode, asset placement, no document, no views, VR, site context. For
        /// example, with video mode on and no document open, the video mode text is shown. A
        /// missing license feature, an unavailable export state or a stopped renderer disables the
        /// command but leaves the default help text.
        /// </summary>
        private async Task SetAvailabilityAsync()
        {
            bool isFeatureAvailable = _licenseLogic.IsFeatureScreenshotAvailable && _vraySceneExportState.IsAvailable;
            bool viewsAvailable = await CheckForViews();
            bool isInVideoMode = _applicationState.GuiMode == GuiMode.VideoEditor;
            // Comparing with true counts any value other than true as no accessible document.
            bool isDocumentAvailable =
                _activeDocumentObserver.IsSourceAccessible == true;
            bool isInAssetPlacement = _applicationState.GuiMode == GuiMode.AssetLibrary;
            IsEnabled = IsSupported
                && isFeatureAvailable
                && _instance.IsRunning
                && viewsAvailable
                && !isInVideoMode
                && isDocumentAvailable
                && !isInAssetPlacement
                && !_hmdState.IsEnabled
                && !_siteContextState.IsEditModeEnabled;

            if (isInVideoMode)
            {
                HelpText = Localization.Commands.Shared_Error_UnavailableInVideoMode_Body;
            }
            else if (isInAssetPlacement)
            {
                HelpText = Localization.Commands.Shared_Error_UnavailableInAssetPlacementMode_Body;
            }
            else if (!isDocumentAvailable)
            {
                HelpText = Localization.Commands.Shared_Locked_NoDocument_Body;
            }
            else if (!viewsAvailable)
            {
                HelpText = string.Format(Localization.Commands.Shared_Locked_NoViews_Body, Title);
            }
            else if (_hmdState.IsEnabled)
            {
                HelpText = Localization.Commands.CommandLockedInVR_HelpText;
            }
            else if (_siteContextState.IsEditModeEnabled)
            {
                HelpText = string.Format(Localization.Commands.CommandLockedInSiteContext_HelpText, Title);
            }
            else
            {
                HelpText = Localization.Commands.VraySceneExport_HelpText;
            }
        }

        /// <summary>
        /// Goes through valid documents in order and stops at the first with any view, so later
        /// documents are not queried; no valid documents yields false.
        /// </summary>
        private async Task<bool> CheckForViews()
        {
            var validDocuments = _documents.GetAllDocuments().Where(d => d.IsValid());
            foreach (var document in validDocuments)
            {
                if ((await _cadViews.GetAllViewsAsync(document)).Any())
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Carries out the export when the command runs; it has its own license and renderer
        /// references and rechecks them rather than relying on the command's IsEnabled.
        /// </summary>
        public class Executor : CommandExecutor
        {
            #region fields

            private readonly ILicenseLogic _licenseLogic;
            private readonly RendererApi.IEltadorInstance _instance;
            private readonly IVraySceneDialogFactory _vraySceneDialogFactory;
            private readonly IVrayExportLimitationsDialogFactory _vrayExportLimitationsDialogFactory;
            private readonly IApplicationState _applicationState;
            private readonly IRendererWindowInteractionProvider _interactionProvider;
            private readonly ViewVraySceneExporter _viewVraySceneExporter;
            private readonly CommandErrorHandler _errorHandler;
            /// <summary>
            /// Same type as _interactionProvider; this one is only passed to the error handler for
            /// failures of the running export, while _interactionProvider drives the prompts.
            /// </summary>
            private readonly IRendererWindowInteractionProvider _rendererWindowInteractionProvider;
            private readonly ISettingsDataProvider _settingsDataProvider;

            #endregion

            #region constructor

            public Executor(
                ILicenseLogic licenseLogic,
                RendererApi.IEltadorInstance instance,
                IVraySceneDialogFactory vraySceneDialogFactory,
                IVrayExportLimitationsDialogFactory vrayExportLimitationsDialogFactory,
                IApplicationState applicationState,
                IRendererWindowInteractionProvider interactionProvider,
                ViewVraySceneExporter viewVraySceneExporter,
                CommandErrorHandler errorHandler,
                IRendererWindowInteractionProvider rendererWindowInteractionProvider,
                ISettingsDataProvider settingsDataProvider)
            {
                _licenseLogic = licenseLogic;
                _instance = instance;
                _vraySceneDialogFactory = vraySceneDialogFactory;
                _vrayExportLimitationsDialogFactory = vrayExportLimitationsDialogFactory;
                _applicationState = applicationState;
                _interactionProvider = interactionProvider;
                _viewVraySceneExporter = viewVraySceneExporter;
                _errorHandler = errorHandler;
                _rendererWindowInteractionProvider = rendererWindowInteractionProvider;
                _settingsDataProvider = settingsDataProvider;
            }

            #endregion

            /// <summary>
            /// Stops silently if the user cancels the view dialog. When the PromptToVraySceneExport
            /// setting is on, it also stops if the user declines the limitations dialog.
            /// </summary>
            public override void Execute()
            {
                if (!(_instance.IsRunning))
                {
                    throw new EltadorNotStartedException();
                }

                System.Collections.Generic.IEnumerable<Cad.Views.ICadView> views;
                try
                {
                    if (!(_vraySceneDialogFactory.ShowDialog(out views)))
                    {
                        return;
                    }

                    // The && short-circuits, so the limitations dialog appears only when the
                    // setting is true.
                    if (_settingsDataProvider.CurrentSettingsData.GetValue<PromptToVraySceneExport, bool>() && !_vrayExportLimitationsDialogFactory.ShowDialog())
                    {
                        return;
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // An InvalidOperationException from either dialog is reported with the
                    // no-views message, formatted with the command title just as
                    // SetAvailabilityAsync does.
                    throw new CommandExecutionException(nameof(VraySceneExportCommand), string.Format(Localization.Commands.Shared_Locked_NoViews_Body, Localization.Commands.VraySceneExport_Title), ex);
                }

                // views is definitely assigned here, since ShowDialog's out parameter sets it and
                // every other path returns or throws.
                ExecuteViewsExport(views);
            }

            /// <summary>
            /// Runs the license check, mode check and folder prompt in that order; a decline at
            /// either prompt ends the command without an error.
            /// </summary>
            private void ExecuteViewsExport(System.Collections.Generic.IEnumerable<Cad.Views.ICadView> views)
            {
                // Repeated here because IsEnabled is recomputed in the background and can lag
                // behind the license state.
                if (!_licenseLogic.IsFeatureScreenshotAvailable)
                {
                    throw new EltadorLicenseInvalidException(Localization.Commands.VraySceneExport_Title);
                }

                if (!CheckIsBatchExportIsPossible())
                {
                    return;
                }

                if (!PromptForDefaultTargetFolder(out string folder))
                {
                    return;
                }

                try
                {
                    // The export task is not awaited. Failures after it starts go to the error
                    // handler with the renderer window provider, and the catch blocks below only
                    // see exceptions thrown before the task is returned.
                    _viewVraySceneExporter.ExportViewsAsync(views, folder).FireAndForget(ex => _errorHandler.HandleException(ex, _rendererWindowInteractionProvider));
                }
                catch (OperationCanceledException)
                {
                    // Export was canceled
                }
                catch (Exception ex)
                {
                    // The new exception carries only the original message, not the exception
                    // itself.
                    throw new CommandExecutionException(nameof(Execute), ex.Message);
                }
            }

            /// <summary>
            /// Only video editor mode blocks the export, and the user is asked to leave it. The
            /// result is false on refusal, or when ResetGuiMode fails after an acknowledgment. Any
            /// other mode returns true.
            /// </summary>
            private bool CheckIsBatchExportIsPossible()
            {
                if (_applicationState.GuiMode == GuiMode.VideoEditor)
                {
                    string textMode = GuiModeTextConverter.ConvertToLocalizedText(_applicationState.GuiMode);
                    string title = string.Format(Localization.Commands.Shared_Error_LeaveModeConfirmation_Title, textMode, Localization.Commands.VraySceneExport_Title);
                    string message = string.Format(Localization.Commands.Shared_Error_LeaveModeConfirmation_Body, textMode, Localization.Commands.VraySceneExport_Title);
                    if (!_interactionProvider.RequestYesNo(title, message))
                    {
                        return false;
                    }
                    if (!_applicationState.ResetGuiMode())
                    {
                        _interactionProvider.RequestAcknowledgment(
                            string.Format(Localization.Commands.Shared_Error_LeaveModeFailed_Title, textMode),
                            string.Format(Localization.Commands.Shared_Error_LeaveModeFailed_Body, textMode)
                        );
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Offers the last chosen folder as the start. A null or empty result counts as cancel:
            /// it sets targetFolder to null and leaves the remembered folder unchanged.
            /// </summary>
            private bool PromptForDefaultTargetFolder(out string targetFolder)
            {
                var pathRequest = new PathRequest(Localization.Commands.ImageRendering_OutputDir_Title, _lastTargetFolder);
                string resultPath = _interactionProvider.RequestFolderReadPath(pathRequest);
                if (!string.IsNullOrEmpty(resultPath))
                {
                    _lastTargetFolder = resultPath;
                    targetFolder = resultPath;
                    return true;
                }
                targetFolder = null;
                return false;
            }

            /// <summary>
            /// Static, so the last chosen folder is shared by all executors for the process
            /// lifetime; it starts at the user's Pictures folder.
            /// </summary>
            private static string _lastTargetFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
        }
    }
}
