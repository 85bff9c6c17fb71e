/*
 * Starts the renderer when the CAD side raises its start request. The constructor subscribes to
 * that event and hands back a task for the raiser to await. That task logs, marks the command
 * executed, refreshes the main window record, shows a blocking progress dialog, awaits
 * StartupAsync with it, and then waits on a worker thread until two frames are rendered. The
 * private helpers report rising percentages into the same dialog (0, 2, 5, then 10 handed to the
 * viewport, and 100 at completion), so the bar only moves forward if they run in that order. A
 * license handle seized during startup is kept in _runningLicense and released from the instance's
 * stopped event, which also detaches the live viewport and clears the current rendering session.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Commands;
using Eltador.Gui;
using Eltador.Gui.GraphicsDriverVersionCheck;
using Eltador.Gui.Progress;
using Eltador.Gui.Renderer;
using Eltador.Gui.WindowManagement;
using Eltador.Localization;
using Eltador.License;
using Eltador.Cad;
using Eltador.Cad.RenderingSync;
using Eltador.RendererApi;
using Eltador.Renderer;
using Eltador.WorldTransfer;

namespace Eltador.Proxy.Plugin
{
    using Commands = Eltador.Localization.Commands;

    public partial class StartEltadorCommand : CommandObserver
    {
        private readonly Func<LiveViewport> _viewportFactory;
        private readonly IEltadorLicense _license;
        private readonly IEltadorInstance _instance;
        private readonly IGraphicsDriverVersionCheck _driverVersion;
        private readonly ICadProgressWindowFactory _cadProgressWindowFactory;
        private readonly ICadRenderingSync _cadRenderingSync;
        private readonly ICadConfiguration _cadConfiguration;
        private readonly IPreInitCommandsCollector _preInitCommandsCollector;
        private readonly IRendererWindowHostManager _rendererWindow;
        private readonly IInteractionProvider _interactionProvider;
        private readonly StartupErrorHandler _startupErrorHandler;
        private readonly IApiCaptureState _apiCaptureState;
        private readonly ILiveUpdatesState _liveUpdatesState;
        private readonly CurrentRenderingSessionProvider _renderingSessionProvider;
        private readonly MainWindowManager _mainWindowManager;
        private readonly ILogger _logger;

        /// <summary>
        /// Set by SeizeLicenseAsync and disposed by ReleaseLicense when the instance stops. It is
        /// null whenever no license is held, and the null-conditional dispose allows for that.
        /// </summary>
        private IDisposable _runningLicense;

        public StartEltadorCommand(
            Func<LiveViewport> viewportFactory,
            IEltadorLicense license,
            IEltadorInstance instance,
            IGraphicsDriverVersionCheck driverVersion,
            ICadProgressWindowFactory cadProgressWindowFactory,
            ICadRenderingSync cadRenderingSync,
            ICadConfiguration cadConfiguration,
            IPreInitCommandsCollector preInitCommandsCollector,
            IRendererWindowHostManager rendererWindow,
            IInteractionProvider interactionProvider,
            StartupErrorHandler startupErrorHandler,
            IApiCaptureState apiCaptureState,
            MainWindowManager mainWindowManager,
            ILiveUpdatesState liveUpdatesState,
            CurrentRenderingSessionProvider renderingSessionProvider,
            ILogger logger)
        {
            _viewportFactory = viewportFactory;
            _license = license;
            _instance = instance;
            _driverVersion = driverVersion;
            _cadProgressWindowFactory = cadProgressWindowFactory;
            _cadRenderingSync = cadRenderingSync;
            _cadConfiguration = cadConfiguration;
            _preInitCommandsCollector = preInitCommandsCollector;
            _rendererWindow = rendererWindow;
            _interactionProvider = interactionProvider;
            _startupErrorHandler = startupErrorHandler;
            _apiCaptureState = apiCaptureState;
            _liveUpdatesState = liveUpdatesState;
            _renderingSessionProvider = renderingSessionProvider;
            _mainWindowManager = mainWindowManager;
            _logger = logger;

            // The handler registers the startup task with the event args instead of running it
            // fire-and-forget, so whoever raises StartRendererRequested can await the whole
            // startup. The lambda is never removed, so the command stays attached to the sync
            // object.
            _cadRenderingSync.StartRendererRequested += (sender, e) => e.AddAwaitedTask(OnStartRendererRequestedAsync());
        }

        private async Task OnStartRendererRequestedAsync()
        {
            _logger.LogInformation("Start Eltador...");

            OnCommandExecuted();
            _mainWindowManager.RefreshWindowRecord();
            
            // The dialog is created before startup so that every later step reports into the same
            // instance.
            var progressInfo = CreateProgressBar();
            await StartupAsync(progressInfo);
            // Wait blocks until frames are rendered, so it runs on a thread-pool thread. The
            // returned task completes only after that wait, or at once if no world API can be
            // obtained.
            await Task.Run(() =>
            {
                Wait();
            });
        }

        private Eltador.Gui.ProgressInfo CreateProgressBar()
        {
            var progressDialog = new Eltador.Gui.ProgressInfo();
            _cadProgressWindowFactory.ShowBlocking(progressDialog);
            return progressDialog;
        }

        private void ShowCantStartPopUp()
        {
            _interactionProvider.RequestAcknowledgment(Commands.Start_Error_Title,
                Commands.Start_Error_InstanceNotFullyStopped_Body,
                DialogSeverity.Error);
        }

        private bool IsEltadorInValidState()
        {
            // Only a fully running or a fully stopped instance counts as valid. Any other state
            // returns false, which matches the not-fully-stopped message shown by
            // ShowCantStartPopUp.
            return _instance.IsRunning || _instance.IsStopped;
        }

        private bool IsValidDriverVersion(IProgressInfo progressDialog)
        {
            progressDialog.SetProgress(00, Commands.Start_Progress_Driver_Name);
            return _driverVersion.Check();
        }

        private async Task SeizeLicenseAsync(IProgressInfo progressDialog)
        {
            progressDialog.SetProgress(02, Commands.Start_Progress_Resources_Name);
            _logger.LogInformation("Start session...");
            // The handle is stored rather than disposed here, so the license stays held until the
            // stopped handler below disposes it.
            _runningLicense = await _license.EnterCriticalCodeAsync(false);
            // ReleaseLicense unsubscribes itself, so each subscription made here is matched by at
            // most one release.
            _instance.EltadorStopped += ReleaseLicense;
        }

        private Task<bool> StartEltadorAsync(IProgressInfo progressDialog)
        {
            progressDialog.SetProgress(05, Commands.Start_Progress_Renderer_Name);

            // Pre-init commands are collected afresh on each start. RPC is enabled only when the
            // CAD configuration reports support for it.
            var parameters = new StartupParameters
            {
                PreInitCommands = _preInitCommandsCollector.CollectPreInitCommands(),
                EnableRpc = _cadConfiguration.HasRpcSupport,
            };

            return _rendererWindow.ShowAsync(parameters);
        }

        private async Task FullUpdateAsync(
            CancellationToken cancellationToken,
            IProgressInfo progressDialog)
        {
            var liveViewport = _viewportFactory();
            // Viewport progress starts at 10, continuing after the 5 reported when the renderer
            // window starts.
            liveViewport.InitializeProgressInfo(progressDialog, 10);

            var renderingSession =
                await _cadRenderingSync.ExportAndStartLiveSyncAsync(liveViewport, cancellationToken);
            _renderingSessionProvider.CurrentSession = renderingSession;

            // Cleanup runs on cancellation: it removes both property subscriptions and detaches
            // the viewport. Cleanup2 runs when the instance stops: it unsubscribes itself,
            // detaches the viewport and clears the published session, but leaves the property
            // handlers attached.
            void Cleanup()
            {
                _apiCaptureState.PropertyChanged -= OnCurrentViewPropertyChanged;
                _liveUpdatesState.PropertyChanged -= OnUISettingsPropertyChanged;
                liveViewport.Uninitialize();
            }

            void Cleanup2(object sender, EventArgs e)
            {
                _instance.EltadorStopped -= Cleanup2;
                liveViewport.Uninitialize();
                _renderingSessionProvider.CurrentSession = null;
            }
            
            _instance.EltadorStopped += Cleanup2;
            _apiCaptureState.PropertyChanged += OnCurrentViewPropertyChanged;
            _liveUpdatesState.PropertyChanged += OnUISettingsPropertyChanged;
            // Register runs Cleanup immediately if the token is already cancelled.
            cancellationToken.Register(Cleanup);

            // Completion is reported only after the session is live and all handlers are attached.
            progressDialog.SetProgress(100, Commands.Start_Progress_Complete_Name);
        }

        private void Wait()
        {
            // The API scope is disposed once the wait ends. If the world API cannot be obtained,
            // the method returns without waiting.
            using (IEltadorApiScope apiScope = _instance.BeginApiScope())
            {
                if (apiScope.TryGetWorldApi(out IEltadorWorldApi worldApi))
                {
                    worldApi.WaitForNumFramesRendered(2);
                }
            }
        }

        private void ReleaseLicense(object sender, EventArgs e)
        {
            _logger.LogInformation("Release License...");

            // Unsubscribing first keeps this handler from running on a later stop, and nulling the
            // field makes a repeated call a no-op.
            _instance.EltadorStopped -= ReleaseLicense;
            _runningLicense?.Dispose();
            _runningLicense = null;
        }
    }
}
