/*
 * Defines the command that starts the renderer or updates a running session, together with its
 * executor. The command derives its title and help text from the license state and from whether
 * the instance is running. It recomputes them in its constructor and again whenever the instance
 * starts or stops or the license logic raises PropertyChanged. The executor shows a progress
 * window, checks the graphics driver, acquires a running-license handle, clears live-update
 * blocking reasons and exports the package. It then leaves waiting for and disposing the creation
 * task to the CAD dispatcher. The license handle is released when the instance stops or when
 * startup throws.
 */
using System;
using System.Threading.Tasks;
using Eltador.Base.Extensions;
using Eltador.Commands;
using Eltador.Gui.GraphicsDriverVersionCheck;
using Eltador.Gui.Licensing;
using Eltador.Gui.Progress;
using Eltador.Gui.Renderer;
using Eltador.Gui.WindowManagement;
using Eltador.RendererApi.Session;
using Eltador.Sketchup.Plugin.Bridges;
using Eltador.Sketchup.Plugin.CAD.Conversion;
using Eltador.Sketchup.Plugin.CAD.Data.BridgeHandling;
using Eltador.Sketchup.Plugin.CAD.LiveUpdates;
using Eltador.Sketchup.Plugin.CAD.LiveUpdates.State;
using Eltador.Sketchup.Plugin.DataAccess.EltadorFiles;
using Eltador.Sketchup.Plugin.DataManagement.ExportedModels;
using Eltador.Sketchup.Plugin.DataManagement.Localization;
using Eltador.Sketchup.Plugin.Logging;
using Eltador.Sketchup.Plugin.Resources;
using Eltador.Sketchup.Plugin.SketchUp;

namespace Eltador.Sketchup.Plugin.Commands
{
    /// <exclude />
    public class StartEltadorCommand : Command<StartEltadorCommand.Executor>
    {
        private readonly IEltadorMain _instance;
        private readonly ILicenseLogic _licenseLogic;

        public StartEltadorCommand(IEltadorMain instance, ILicenseLogic licenseLogic)
        {
            _licenseLogic = licenseLogic;
            _instance = instance;

            Title = Localization.Commands.Start_Title;
            HelpText = Localization.Commands.Start_HelpText;
            IconName = @"Icon.Start";

            // Called directly so the texts and IsEnabled are correct before any of the events
            // below fires.
            SetAvailability(this, EventArgs.Empty);
            _instance.EltadorStarted += SetAvailability;
            _instance.EltadorStopped += SetAvailability;
            _licenseLogic.PropertyChanged += SetAvailability;
        }

        /// <summary>
        /// IsEnabled depends only on the host block state, while license and running state only
        /// change the texts. For example, licensed and running gives the update title. Unlicensed
        /// gives the start title with the invalid-license help text, even while running.
        /// </summary>
        protected sealed override void SetAvailability(object sender, EventArgs args)
        {
            IsEnabled = !IsHostBlocked;
            if (!_licenseLogic.IsFeatureStartEltadorAvailable)
            {
                Title = Localization.Commands.Start_Title;
                HelpText = Localization.Commands.Start_LicenseInvalid_HelpText;
                return;
            }

            if (_instance.IsRunning)
            {
                Title = Localization.Commands.Start_Update_Title;
                HelpText = Localization.Commands.Start_Update_HelpText;
                return;
            }

            Title = Localization.Commands.Start_Title;
            HelpText = Localization.Commands.Start_HelpText;
        }

        public class Executor : CommandExecutor
        {
            private readonly IEltadorMain _instance;
            private readonly ISketchup _sketchup;
            private readonly ILicense _license;
            private readonly StartupErrorHandler _startupErrorHandler;
            private readonly IExportUpdate _update;
            private readonly IGraphicsDriverVersionCheck _graphicsDriverVersionCheck;
            private readonly ICadProgressWindowFactory _cadProgressWindowFactory;
            private readonly IInteractionProvider _interactionProvider;
            private readonly ICadDispatcher _cadDispatcher;
            private readonly ILogger _logger;
            private readonly MainWindowManager _mainWindowManager;

            /// <summary>
            /// Handle returned by EnterCriticalCodeAsync, and null whenever no license is held.
            /// </summary>
            private IDisposable _runningLicense;

            private readonly ILiveUpdatesState _liveUpdatesState;

            public Executor(IEltadorMain instance, ISketchup sketchup, ILicense license,
                StartupErrorHandler startupErrorHandler,
                IExportUpdate update, IGraphicsDriverVersionCheck graphicsDriverVersionCheck,
                ICadProgressWindowFactory cadProgressWindowFactory, IInteractionProvider interactionProvider,
                ICadDispatcher cadDispatcher, ILogger logger, MainWindowManager mainWindowManager, ILiveUpdatesState liveUpdatesState)
            {
                _liveUpdatesState = liveUpdatesState;
                _instance = instance;
                _sketchup = sketchup;
                _license = license;
                _startupErrorHandler = startupErrorHandler;
                _update = update;
                _graphicsDriverVersionCheck = graphicsDriverVersionCheck;
                _cadProgressWindowFactory = cadProgressWindowFactory;
                _interactionProvider = interactionProvider;
                _cadDispatcher = cadDispatcher;
                _logger = logger;
                _mainWindowManager = mainWindowManager;
            }

            /// <summary>
            /// A second call finds null and does nothing, so both the stop handler and the error
            /// path can call it.
            /// </summary>
            private void ReleaseLicense()
            {
                _runningLicense?.Dispose();
                _runningLicense = null;
            }

            public override async Task ExecuteAsync()
            {
                // The progress window is created over the root window. Awaiting its task happens
                // before the try, so an exception there does not reach the catch below.
                var (progressInfo, blockingWindowTask) = _cadProgressWindowFactory.Create(_interactionProvider.RootWindow, false);

                await blockingWindowTask;
                try
                {
                    if (!_graphicsDriverVersionCheck.Check())
                    {
                        // A failed driver check returns before any license is acquired.
                        return;
                    }

                    progressInfo.SetProgress(2, Localization.Commands.Start_Progress_Resources_Name);
                    _runningLicense = await _license.EnterCriticalCodeAsync();

                    // The release runs on the thread pool, and a failure of that task is passed to
                    // the logger.
                    void HandleEltadorStopped(object sender, EventArgs args)
                    {
                        var task = Task.Run(ReleaseLicense);
                        task.ExceptIfFailed(ex => _logger.Error(ex));
                    }

                    // The handler is subscribed only after the license is held, so a later stop
                    // releases that handle.
                    _instance.EltadorStopped += HandleEltadorStopped;

                    _liveUpdatesState.ClearBlockingReasons();

                    progressInfo.SetProgress(5, Localization.Commands.Start_Progress_Renderer_Name);
                    // The export runs synchronously here. Only waiting for and disposing the
                    // creation task is deferred to the dispatcher's first pending CAD update.
                    _update.DoExportPackage(_sketchup.Api, progressInfo);
                    _cadDispatcher.PerformPendingCadUpdateFirstTime(() => _update.WaitAndDisposeCreationTask(progressInfo, _sketchup.Api));
                }
                catch (Exception ex)
                {
                    ReleaseLicense();
                    _startupErrorHandler.HandleStartupException(ex);
                    progressInfo.Complete();
                }
            }
        }
    }
}
