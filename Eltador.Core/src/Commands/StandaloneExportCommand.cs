/*
 * Exports the active renderer scene as a standalone .exe file. The command half keeps its enabled
 * state and help text current by recomputing them on every licence, instance, view, capture-state,
 * document, site-context or GUI-mode change. The executor checks the same preconditions again,
 * asks for a target path, occupies the shared StandaloneExportState, shows progress, and then runs
 * the export and compile in the background. A continuation finishes the progress, reports any
 * failure, and releases the capture state. Execute therefore returns before the file is written.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Eltador.ClickTracking;
using Eltador.EltadorSettings;
using static Eltador.EltadorSettings.Setting;
using Eltador.FileSystem;
using Eltador.Gui;
using Eltador.License;
using Eltador.Localization;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.SiteContext;
using Eltador.StandaloneExport;
using Eltador.WorldTransfer;

namespace Eltador.Commands
{
    using Commands = Eltador.Localization.Commands;

    /// <summary>
    /// Exports the current scene as a standalone executable. Enabled only when licensed, running,
    /// not capturing, not updating, with a renderer document, outside asset-library mode and
    /// outside site-context edit mode.
    /// </summary>
    public class StandaloneExportCommand : Command<StandaloneExportCommand.Executor>
    {
        /// <summary>
        /// Assigned to IconName in the constructor and used as the toolbar icon for this command.
        /// </summary>
        private const string CommandIconName = "export_exe.png";
        private readonly IEltadorInstance _instance;
        private readonly ILicenseLogic _licenseLogic;
        private readonly IEltadorView _eltadorView;
        /// <summary>
        /// The same StandaloneExportState type is injected into the Executor. The command reads
        /// IsAvailable from it, while the executor calls Start and Stop on it, which changes what
        /// the command reports.
        /// </summary>
        private readonly StandaloneExportState _standaloneCaptureState;
        private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
        private readonly IApplicationState _applicationState;
        private readonly SiteContextState _siteContextState;

        /// <summary>
        /// Each handler is registered through a weak event manager, so the observed services do not
        /// keep this command alive. The initial SetAvailability call comes last, so the first state
        /// is computed once every dependency is stored.
        /// </summary>
        public StandaloneExportCommand(IEltadorInstance instance, ILicenseLogic licenseLogic, IEltadorView eltadorView, StandaloneExportState standaloneCaptureState, IRendererActiveDocumentObserver rendererActiveDocumentObserver, IApplicationState applicationState,
            SiteContextState siteContextState)
        {
            _instance = instance;
            _licenseLogic = licenseLogic;
            _eltadorView = eltadorView;
            _standaloneCaptureState = standaloneCaptureState;
            _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
            _applicationState = applicationState;
            _siteContextState = siteContextState;
            Title = Commands.StandaloneExport_Title;
            HelpText = Commands.StandaloneExport_HelpText;
            IconName = CommandIconName;

            _instance.AddStartedWeakEventHandler(SetAvailability);
            _instance.AddStoppedWeakEventHandler(SetAvailability);
            // An empty property name makes PropertyChangedEventManager raise the handler for a
            // change to any property of the source, not for one named property.
            PropertyChangedEventManager.AddHandler(_licenseLogic, SetAvailability, string.Empty);
            PropertyChangedEventManager.AddHandler(_standaloneCaptureState, SetAvailability, string.Empty);
            PropertyChangedEventManager.AddHandler(_eltadorView, SetAvailability, string.Empty);
            PropertyChangedEventManager.AddHandler(_rendererActiveDocumentObserver, SetAvailability, string.Empty);
            PropertyChangedEventManager.AddHandler(_siteContextState, SetAvailability, string.Empty);

            // The GUI mode comes from a dedicated GuiModeChanged event rather than from
            // PropertyChanged, so it needs its own weak handler.
            WeakEventManager<IApplicationState, GuiModeChangedEventArgs>.AddHandler(_applicationState, nameof(IApplicationState.GuiModeChanged), SetAvailability);

            SetAvailability(this, EventArgs.Empty);
        }

        private void SetAvailability(object sender, EventArgs args)
        {
            // Both flags are computed once and reused for IsEnabled and for choosing the help
            // text, so the two cannot disagree.
            var isCommandAllowed = _licenseLogic.IsFeatureExeExportAvailable;
            var isGuiAvailable = _applicationState.GuiMode != GuiMode.AssetLibrary;
            // All seven conditions must hold. IsEnabled is assigned before the help text branches,
            // so the early returns below never skip it.
            IsEnabled = isCommandAllowed &&
                        _instance.IsRunning &&
                        _standaloneCaptureState.IsAvailable &&
                        !_eltadorView.IsUpdateInProgress &&
                        _rendererActiveDocumentObserver.Source != null &&
                        isGuiAvailable && _siteContextState.IsEditModeEnabled == false;

            // Help text priority is licence, then GUI mode, then site-context edit mode. Other
            // blocking reasons keep the default text.
            if (!isCommandAllowed)
            {
                // The FeatureDisabled text is placed in front of the normal description rather
                // than replacing it.
                HelpText = FeatureDisabled + Commands.StandaloneExport_HelpText;
                return;
            }

            if (!isGuiAvailable)
            {
                HelpText = Commands.Shared_Error_UnavailableInAssetPlacementMode_Body;
                return;
            }

            if (_siteContextState.IsEditModeEnabled)
            {
                // The command's own Title is inserted into the locked-in-site-context message.
                HelpText = string.Format(Commands.CommandLockedInSiteContext_HelpText, Title);
                return;
            }

            HelpText = Commands.StandaloneExport_HelpText;
        }

        public class Executor : CommandExecutor
        {
            private readonly IRendererWindowInteractionProvider _renderWindowInteractionProvider;
            private readonly IInteractionProvider _interactionProvider;
            private readonly IEltadorInstance _instance;
            private readonly ILicenseLogic _licenseLogic;
            private readonly StandaloneLoaderCompiler _standaloneLoaderCompiler;
            private readonly IFileSystemProvider _fileSystemProvider;
            private readonly ILogger _logger;
            private readonly ISettingsDataProvider _settingsDataProvider;
            private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
            /// <summary>
            /// A factory is used so that each export gets its own progress object.
            /// </summary>
            private readonly Func<IProgressInfo> _progressInfoFactory;
            private readonly IEltadorView _eltadorView;
            private readonly StandaloneExportState _standaloneCaptureState;
            private readonly IStandaloneExporter _standaloneExporter;
            private readonly RendererSettingsSetter _rendererSettingsSetter;

            public Executor(
                IRendererWindowInteractionProvider renderWindowInteractionProvider,
                IInteractionProvider interactionProvider,
                ISettingsDataProvider settingsDataProvider,
                IRendererActiveDocumentObserver rendererActiveDocumentObserver,
                ILogger logger,
                IEltadorInstance instance,
                ILicenseLogic licenseLogic,
                StandaloneLoaderCompiler standaloneLoaderCompiler,
                IFileSystemProvider fileSystemProvider,
                Func<IProgressInfo> progressInfoFactory,
                IEltadorView eltadorView,
                StandaloneExportState standaloneCaptureState,
                IStandaloneExporter standaloneExporter,
                RendererSettingsSetter rendererSettingsSetter)
            {
                _renderWindowInteractionProvider = renderWindowInteractionProvider;
                _interactionProvider = interactionProvider;
                _settingsDataProvider = settingsDataProvider;
                _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
                _instance = instance;
                _licenseLogic = licenseLogic;
                _standaloneLoaderCompiler = standaloneLoaderCompiler;
                _fileSystemProvider = fileSystemProvider;
                _logger = logger;
                _progressInfoFactory = progressInfoFactory;
                _eltadorView = eltadorView;
                _standaloneCaptureState = standaloneCaptureState;
                _standaloneExporter = standaloneExporter;
                _rendererSettingsSetter = rendererSettingsSetter;
            }

            /// <summary>
            /// Checks mirror the availability rules, so a stale enabled button still reports the
            /// specific cause.
            /// </summary>
            public override void Execute()
            {
                // The order is licence, running instance, view update, capture availability, then
                // active document. The first failing check decides which exception the caller
                // sees.
                if (!_licenseLogic.IsFeatureExeExportAvailable)
                {
                    throw new EltadorLicenseInvalidException(Commands.StandaloneExport_Title);
                }

                if (!_instance.IsRunning)
                {
                    throw new EltadorNotStartedException();
                }

                if (_eltadorView.IsUpdateInProgress)
                {
                    throw new CommandExecutionException(nameof(StandaloneExportCommand),
                        string.Format(Commands.Shared_Error_ExportInProgress_Body, Commands.StandaloneExport_Title));
                }

                if (!_standaloneCaptureState.IsAvailable)
                {
                    throw new CommandExecutionException(nameof(StandaloneExportCommand),
                        string.Format(Commands.Shared_Error_CaptureInProgress_Body,
                            Commands.StandaloneExport_Title));
                }

                if (_rendererActiveDocumentObserver.Source == null)
                {
                    // The document-closed message is formatted with the command name and an empty
                    // second argument.
                    throw new CommandExecutionException(nameof(StandaloneExportCommand),
                        string.Format(Commands.Shared_Error_DocumentClosed, nameof(StandaloneExportCommand), string.Empty));
                }

                // When the document name can be read, the suggestion becomes, for example,
                // "Eltador__House.exe" for a document named House. The prefix ends in an
                // underscore and a second one is added before the name.
                var initialFileName = "Eltador_";

                // If the document name cannot be read, the bare prefix is kept as the suggested
                // file name.
                try
                {
                    initialFileName = $"{initialFileName}_{_rendererActiveDocumentObserver.Source.Name}.exe";
                }
                catch
                {
                }

                // The filter follows the file dialog format "label|pattern", so only .exe files
                // are offered.
                var fileName = _renderWindowInteractionProvider.RequestFileWritePath(
                    $"{Commands.StandaloneExport_FileType_Name} (*.exe)|*.exe",
                    Commands.StandaloneExport_Title, initialFileName);

                // A null or empty path means the dialog was cancelled. Nothing has been started
                // yet, so nothing needs to be undone.
                if (string.IsNullOrEmpty(fileName))
                {
                    return;
                }

                // Reads the configured icon path. Only whether that file exists is passed on, as a
                // bool, to CompileScene.
                var customCaptionIconFile = _settingsDataProvider.CurrentSettingsData.GetValue<CustomIconFile, string>();
                var customCaptionIcon = _fileSystemProvider.Exists(customCaptionIconFile);

                // The capture state is occupied before progress is shown. If another capture holds
                // it, the export stops here with a command error.
                try
                {
                    // IsWebExport is set to false before Start, so the shared state records this
                    // capture as an exe export.
                    _standaloneCaptureState.IsWebExport = false;
                    _standaloneCaptureState.Start();
                }
                catch (CaptureStateCouldNotOccupyException e)
                {
                    throw new CommandExecutionException(nameof(StandaloneExportCommand),
                        string.Format(Commands.Shared_Error_CaptureInProgress_Body, nameof(StandaloneExportCommand),
                            e.Message));
                }

                // The progress object is created only after the capture state has been occupied,
                // so a failed Start never leaves a progress display open.
                var progresssInfo = _progressInfoFactory();

                // Starts at 0 with the preparing stage. DoExeExportAsync later moves it to 45 and
                // 90.
                progresssInfo.SetProgress(0, Commands.StandaloneExport_Progress_Title, Commands.StandaloneExport_Progress_Preparing_Name);

                _interactionProvider.ShowProgress(progresssInfo);

                // Execute returns before the export finishes. The continuation always completes
                // the progress and releases the capture state, whether the task succeeded or
                // faulted.
                DoExeExportAsync(progresssInfo, fileName, customCaptionIcon)
                    .ContinueWith(
                        t =>
                        {
                            // Complete runs before any error dialog, so the progress display is
                            // closed while the user reads the message.
                            progresssInfo.Complete();

                            if (t.IsFaulted)
                            {
                                // t.Exception is the AggregateException wrapping what
                                // DoExeExportAsync threw.
                                _logger.LogException(t.Exception);
                                
                                // Prefers the inner exception's message, which is the localized
                                // CommandExecutionException text built in DoExeExportAsync.
                                _renderWindowInteractionProvider.RequestAcknowledgment(
                                    Commands.StandaloneExport_Error_Title, t.Exception.InnerException?.Message ?? t.Exception.Message);
                            }

                            // Stop releases the capture state after both success and failure,
                            // which lets SetAvailability enable the command again.
                            _standaloneCaptureState.Stop();
                        });
            }

            /// <summary>
            /// Progress advances to 45 after the scene export and to 90 after compiling. The final
            /// step is reported by the continuation's Complete call.
            /// </summary>
            async Task DoExeExportAsync(IProgressInfo progressInfo, string fileName, bool customCaptionIcon = false)
            {
                // For example, "C:\out\MyHouseProject.exe" gives "MyHouseProject", which is then
                // shortened and made unique.
                var standaloneName = Path.GetFileNameWithoutExtension(fileName);
                standaloneName = RandomizeStandaloneName(standaloneName);
                // Records whether sound sources were visible, so the finally block restores them
                // only if this export hid them.
                var setShowSoundSourceOnExportCompleted = false;

                try
                {
                    // Reads the stored application setting. Only the renderer-side setting is
                    // changed below, so the stored value stays as it was.
                    if (_settingsDataProvider.CurrentSettingsData.GetValue<RenderSoundSources, bool>())
                    {
                        setShowSoundSourceOnExportCompleted = true;
                        // Sound sources are hidden for the duration of the export and shown again
                        // in the finally block, even on failure.
                        SetShowRenderSoundSources(false);
                    }

                    // Keeps the current value and title and changes only the stage text.
                    progressInfo.SetProgress(progressInfo.Value, progressInfo.Title, Commands.StandaloneExport_Progress_Exporting_Name);
                    // Both export and compile run off the calling thread. They are awaited in
                    // sequence, because compiling uses the exported scene.
                    await Task.Run(() => _standaloneExporter.ExportScene(standaloneName, StandaloneMode.PLAIN));
                    progressInfo.SetProgress(45, progressInfo.Title, Commands.StandaloneExport_Progress_Compiling_Name);
                    await Task.Run(() => _standaloneExporter.CompileScene(_standaloneLoaderCompiler, fileName, customCaptionIcon));
                    progressInfo.SetProgress(90, progressInfo.Title, Commands.StandaloneExport_Progress_Compiling_Name);
                    // Reports the completed export with the size in bytes of the written file.
                    // This runs inside the try, so a failure to read the file info is wrapped by
                    // the general catch below.
                    ExportObserver.OnExportComplete(new ExeStandaloneExportUserAction(_fileSystemProvider.GetFileInfo(fileName).Length));
                }
                catch (EltadorRendererException e)
                {
                    // Renderer failures keep their error code in the message, and long words in
                    // the renderer message are split for display.
                    throw new CommandExecutionException(nameof(StandaloneExportCommand),
                        string.Format(Commands.StandaloneExport_Error_Renderer_Body, ExceptionFormatter.SplitLongWords(e.Message), e.ErrorCode, e));
                }
                catch (Net40FrameworkMissingException)
                {
                    // A missing .NET 4.0 framework gets its own message without exception details.
                    throw new CommandExecutionException(nameof(StandaloneExportCommand),
                        Commands.StandaloneExport_Error_DotNet_Body);
                }
                catch (Exception e)
                {
                    // Any other failure is shown with its full ToString, including the stack
                    // trace, after long words are split.
                    throw new CommandExecutionException(nameof(StandaloneExportCommand),
                        string.Format(Commands.StandaloneExport_Error_UnknownException_Body,
                            ExceptionFormatter.SplitLongWords(e.ToString())));
                }
                finally
                {
                    // Restores visibility only when this export hid the sound sources. Without the
                    // flag, a user who had them hidden would find them switched on.
                    if (setShowSoundSourceOnExportCompleted)
                    {
                        SetShowRenderSoundSources(true);
                    }

                    // Cleanup runs after every outcome, including errors rethrown above.
                    _standaloneExporter.Cleanup();
                }
            }

            private void SetShowRenderSoundSources(bool showSoundSource)
            {
                // Writes the renderer setting by key. The application settings read through
                // RenderSoundSources are not touched here.
                _rendererSettingsSetter.Set("s_renderSoundSources", showSoundSource);
            }

            /// <summary>
            /// Builds a name from up to 8 leading characters of the file name plus 8 leading
            /// characters of a GUID string. For example, "MyHouseProject" becomes
            /// "MyHouseP3f2a9c1e". A name shorter than 8 characters is used whole.
            /// </summary>
            private static string RandomizeStandaloneName(string standaloneName)
            {
                // Clamps the prefix length, so a name like "Villa" (5 characters) is kept whole
                // instead of causing Substring to throw.
                var standaloneNamePrefix = Math.Min(standaloneName.Length, 8);
                var guid = Guid.NewGuid();
                // A default-format GUID string is 36 characters long, so this always evaluates to
                // 8.
                var guidLength = Math.Min(guid.ToString().Length, 8);

                // The suffix comes from a new GUID. Since every default-format GUID string has the
                // same length, the length taken from the first GUID still fits, for example
                // "Villa" + "3f2a9c1e" gives "Villa3f2a9c1e".
                return standaloneName.Substring(0, standaloneNamePrefix) + Guid.NewGuid().ToString().Substring(0, guidLength);
            }
        }
    }
}
