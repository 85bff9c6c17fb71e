/*
 * Receives viewport input from the CAD side and forwards it to the renderer: document context,
 * world geometry and materials, camera, sun, section planes, resolution and live-update flags.
 * InitializeContextAsync stores the context in the shared ViewportContextProvider that SetWorld
 * and CaptureCurrentViewport read, and Uninitialize clears it. The first world goes out as a full
 * model and later ones as diffs, tracked by _hasInitialExportBeenDone. Exports are bracketed by
 * StartExport and FinishExport under a lock and report through one reused ExportProgress. Each
 * Async method runs its synchronous counterpart and returns an already completed task.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Collaboration.BimTrack;
using Eltador.Commands;
using Eltador.EltadorSettings;
using Eltador.ExtensionMethods;
using Eltador.Gui;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.ViewManagement;
using Eltador.WorldExport;
using Eltador.WorldTransfer;
using Camera = Eltador.Cad.Views.Camera;
using FieldOfView = Eltador.Renderer.FieldOfView;

namespace Eltador.Proxy.Plugin
{
    public class LiveViewport : ILiveViewport
    {
        private readonly IEltadorView _eltadorView;
        private readonly IEltadorInstance _instance;
        private readonly ViewportContextProvider _viewportContextProvider;
        private readonly IModifiableWorldTree _modifiableWorld;
        private readonly IModifiableMaterialsCollection _modifiableMaterials;
        private readonly SunSettingsUpdater _sunSettingsUpdater;
        private readonly ExportProgress _exportProgress;
        private readonly ILiveUpdatesState _liveUpdatesState;
        private readonly IEltadorCameraSync _cameraSync;
        private readonly ICameraSyncState _cameraSyncState;
        private readonly IRendererCameraSetter _rendererCameraSetter;
        private readonly ProxyViewportInformationProvider _viewportInformationProvider;
        private readonly IEltadorViewDataManager _eltadorViewDataManager;
        private readonly VisualSettingsManager _visualSettingsManager;
        private readonly Lazy<IRendererSettingsUpdater> _rendererSettingsUpdater;
        private readonly IEltadorCameraProjectionState _eltadorCameraProjectionState;
        private readonly ILogger _logger;
        /// <summary>
        /// False until the first full model is sent; after that every world goes out as a diff
        /// update.
        /// </summary>
        private bool _hasInitialExportBeenDone;
        /// <summary>
        /// Guarded by _exportLock; set by StartExport and cleared by FinishExport, so a second
        /// start before a finish throws.
        /// </summary>
        private bool _isExporting;
        private readonly object _exportLock = new object();

        public LiveViewport(
            IEltadorView eltadorView,
            IEltadorInstance instance,
            ViewportContextProvider viewportContextProvider,
            IModifiableWorldTree modifiableWorld,
            IModifiableMaterialsCollection modifiableMaterials,
            SunSettingsUpdater sunSettingsUpdater,
            ExportProgress exportProgress,
            ILiveUpdatesState liveUpdatesState,
            IEltadorCameraSync cameraSync,
            ICameraSyncState cameraSyncState,
            IRendererCameraSetter rendererCameraSetter,
            ProxyViewportInformationProvider viewportInformationProvider,
            IEltadorViewDataManager eltadorViewDataManager,
            VisualSettingsManager visualSettingsManager,
            Lazy<IRendererSettingsUpdater> rendererSettingsUpdater,
            IEltadorCameraProjectionState eltadorCameraProjectionState,
            ILogger logger)
        {
            _eltadorView = eltadorView;
            _instance = instance;
            _viewportContextProvider = viewportContextProvider;
            _modifiableWorld = modifiableWorld;
            _modifiableMaterials = modifiableMaterials;
            _sunSettingsUpdater = sunSettingsUpdater;
            _exportProgress = exportProgress;
            _liveUpdatesState = liveUpdatesState;
            _cameraSync = cameraSync;
            _cameraSyncState = cameraSyncState;
            _rendererCameraSetter = rendererCameraSetter;
            _viewportInformationProvider = viewportInformationProvider;
            _eltadorViewDataManager = eltadorViewDataManager;
            _visualSettingsManager = visualSettingsManager;
            _rendererSettingsUpdater = rendererSettingsUpdater;
            _eltadorCameraProjectionState = eltadorCameraProjectionState;
            _logger = logger;
        }

        /// <summary>
        /// Must run before StartExport so the shared ExportProgress writes into the outer progress
        /// instead of opening its own window.
        /// </summary>
        public void InitializeProgressInfo(IProgressInfo progressInfo, int baseProgress)
        {
            _exportProgress.InitializeProgressInfo(progressInfo, baseProgress);
        }

        /// <summary>
        /// Activates the preset linked to the view when there is one. The visual camera settings
        /// are applied in both cases, and the lazy updater is created on its first use here.
        /// </summary>
        private async Task ApplyLinkedPresetAsync(ICadView view)
        {
            if (_eltadorViewDataManager.TryGetLinkedSettingsName(view, out string presetName))
            {
                await _visualSettingsManager.SetActivePresetByNameAsync(presetName);
            }

            _rendererSettingsUpdater.Value.ApplySettings(SettingsGroups.Visual_Camera);
        }

        public void Uninitialize()
        {
            _viewportContextProvider.Context = null;
        }

        /// <summary>
        /// Every call returns the same ExportProgress instance, which opens its own window only
        /// when no outer progress was supplied.
        /// </summary>
        public IExportProgress StartExport()
        {
            lock (_exportLock)
            {
                if (_isExporting)
                {
                    throw new InvalidOperationException("LiveViewport export already started.");
                }

                _isExporting = true;
                _exportProgress.Start();
                return _exportProgress;
            }
        }

        /// <summary>
        /// Does not check that an export was started, so calling it on its own only resets the
        /// progress state.
        /// </summary>
        public void FinishExport()
        {
            lock (_exportLock)
            {
                _isExporting = false;
                _exportProgress.Finish();
            }
        }

        /// <summary>
        /// Silently dropped when no context is set. Errors from the update are logged instead of
        /// thrown, so callers never see them.
        /// </summary>
        public void SetWorld(ExportedWorld world)
        {
            if (_viewportContextProvider.Context == null)
            {
                return;
            }

            try
            {
                SetWorld(_viewportContextProvider.Context.Document, world, !_hasInitialExportBeenDone, false);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
        }

        /// <summary>
        /// The modifiable world and materials are replaced before sending so they match what the
        /// renderer receives; forceUpdate only affects the diff path.
        /// </summary>
        private void SetWorld(ICadDocument document, ExportedWorld world, bool isFullExport, bool forceUpdate)
        {
            _modifiableWorld.Set(world.Geometry);
            _modifiableMaterials.Set(world.Materials);
            if (isFullExport)
            {
                _eltadorView.SendNewModel(document, world.Geometry, world.Materials);
                _hasInitialExportBeenDone = true;
            }
            else
            {
                _eltadorView.SendDiffUpdate(world.Geometry, world.Materials, forceUpdate);
            }
        }

        public void SetCamera(Camera camera)
        {
            SetCamera(camera, CameraTransitionFlags.NONE);
        }

        /// <summary>
        /// With host-to-Eltador sync on, the camera sets the sync overrides and flies to its
        /// target. With sync off, only a roll-free position and orientation, plus the ortho window,
        /// reach the renderer.
        /// </summary>
        private void SetCamera(Camera camera, CameraTransitionFlags transitionFlags)
        {
            var cameraParams = CameraConverter.ToCameraParams(camera);
            if (_cameraSyncState.SyncHostAppToEltador)
            {
                UpdateCameraSync(cameraParams);
                // The flag is OR-ed in, keeping any flags the caller passed.
                transitionFlags |= CameraTransitionFlags.FLY_TO_TARGET;
            }
            else
            {
                cameraParams = GetPlainCamera(cameraParams);
            }

            SendCamera(cameraParams, transitionFlags);
        }

        /// <summary>
        /// Builds new parameters rather than editing the input. Only the position, the
        /// roll-stripped orientation (tolerance 1e-08) and, for orthographic cameras, the ortho
        /// window and projection are copied, so field of view and two-point data stay at their
        /// defaults.
        /// </summary>
        private static EltadorAPI.CameraParams GetPlainCamera(EltadorAPI.CameraParams cameraParams)
        {
            var plainCamera = new EltadorAPI.CameraParams
            {
                Position = cameraParams.Position,
                Orientation = (GlmSharp.quat)Calculator.RemoveRoll((GlmSharp.dquat)cameraParams.Orientation, 1e-08),
            };

            if (cameraParams.ProjectionType == EltadorAPI.ProjectionType.ORTHO)
            {
                plainCamera.OrthoWindow = cameraParams.OrthoWindow;
                plainCamera.ProjectionType = EltadorAPI.ProjectionType.ORTHO;
            }

            return plainCamera;
        }

        /// <summary>
        /// The overrides are set inside the camera setter's aggregation context, which is disposed
        /// once all of them have been applied.
        /// </summary>
        private void UpdateCameraSync(EltadorAPI.CameraParams camera)
        {
            using (_rendererCameraSetter.OpenCameraAggregationContext())
            {
                // Note:
                //     Doing the equivalent of 'GhHandle.SetCameraOverride.Reset()' is necessary to work together 
                //     with the in-planner features, as the currently set overrides are still in effect after toggling individual feautures.
                _cameraSync.ResetCameraSync();

                if (camera.ProjectionType == EltadorAPI.ProjectionType.ORTHO)
                {
                    _cameraSync.TrySetOverwrittenOrthographicWindow(camera.OrthoWindow);
                }
                else
                {
                    // The two-point and field-of-view flags are checked separately, so a
                    // perspective camera can set either override, both or neither.
                    if (camera.ActiveFields.HasFlag(EltadorAPI.CameraFlags.TWO_POINT))
                    {
                        _cameraSync.TrySetOverwrittenTwoPointPerspective(camera.TwoPoint);
                    }

                    if (camera.ActiveFields.HasFlag(EltadorAPI.CameraFlags.FOV))
                    {
                        _cameraSync.TrySetOverwrittenFieldOfView(new FieldOfView(camera));
                    }
                }
            }
        }

        private void SendCamera(EltadorAPI.CameraParams cameraParams, CameraTransitionFlags transitionFlag = CameraTransitionFlags.NONE)
        {
            _rendererCameraSetter.Set(cameraParams, transitionFlag);
        }

        /// <summary>
        /// Turning sync off also strips roll from the current renderer camera with a fly-to
        /// transition and clears the overrides. The legacy command observer is told of the new
        /// state either way.
        /// </summary>
        public void SetCameraSyncState(bool isActive)
        {
            _cameraSyncState.SyncHostAppToEltadorRequested = isActive;
            if (!isActive)
            {
                _rendererCameraSetter.StripRollFromCurrentCamera(CameraTransitionFlags.FLY_TO_TARGET);
                _cameraSync.ResetCameraSync();
            }

            LegacyCommandObserver.OnCommandExecuted<EnableOrDisableCameraSyncCommand>(isActive);
        }

        public void SetSunPosition(SunPosition sunPosition)
        {
            var sunAndLocationSettings = SunPositionConverter.ToSunAndLocationSettings(sunPosition);
            _sunSettingsUpdater.SendSunAndLocation(sunAndLocationSettings, false);
        }

        public void SetSectionPlane(SectionPlane sectionPlane)
        {
            switch (sectionPlane)
            {
                case NoSectionPlane _:
                    _eltadorView.ApplySectionPlane(null);
                    break;
                case ExplicitSectionPlane explicitSectionPlane:
                    _eltadorView.ApplySectionPlane(explicitSectionPlane.SectionPlane);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sectionPlane));
            }
        }

        public void SetViewportResolution(int pixelWidth, int pixelHeight)
        {
            // Only the ratio is kept: 1920 by 1080 gives about 1.778. Because the division is in
            // double, a height of 0 gives infinity, or NaN for 0 by 0, rather than an exception.
            _viewportInformationProvider.AspectRatio = (double)pixelWidth / pixelHeight;
        }

        /// <summary>
        /// Needs an active context and a started renderer; otherwise the context access fails or
        /// EltadorNotStartedException is thrown.
        /// </summary>
        public ViewportSnapshot CaptureCurrentViewport()
        {
            // Camera and sun are read in separate API scopes, and each throws on its own if the
            // renderer cannot supply its value.
            return new ViewportSnapshot
            {
                Document = _viewportContextProvider.Context.Document,
                Camera = GetCamera(),
                SunPosition = GetSunPosition(),
            };
        }

        /// <summary>
        /// Throws EltadorNotStartedException both when the camera API is unavailable and when
        /// reading the camera does not return OK; the scope is disposed either way.
        /// </summary>
        private Camera GetCamera()
        {
            using (var apiScope = _instance.BeginApiScope())
            {
                if (!apiScope.TryGetCameraApi(out var cameraApi)
                    || cameraApi.GetCamera(out var cameraParams) != EltadorResult.OK)
                {
                    throw new EltadorNotStartedException();
                }

                return CameraConverter.FromCameraParams(cameraParams);
            }
        }

        /// <summary>
        /// Follows the same pattern as GetCamera: the sun position is rebuilt from the renderer's
        /// date data, and any lookup failure throws EltadorNotStartedException.
        /// </summary>
        private SunPosition GetSunPosition()
        {
            using (var apiScope = _instance.BeginApiScope())
            {
                if (!apiScope.TryGetSunAndLocationApi(out var sunAndLocationApi)
                    || sunAndLocationApi.GetDate(out var timeData) != EltadorResult.OK)
                {
                    throw new EltadorNotStartedException();
                }

                return SunPositionConverter.FromTimeData(timeData);
            }
        }

        /// <summary>
        /// The double-precision matrix is narrowed to float and installed through a static method
        /// on the converter, so it is not held by this viewport instance.
        /// </summary>
        public void SetBimTrackIssueTransformation(GlmSharp.dmat4 transformation)
        {
            BimTrackToEltadorConverter.SetProjectspecificTransformationProvider(
                new ProxyBimTrackIssueTransformationProvider(transformation.ToFloatMat4()));
        }

        /// <summary>
        /// Unlike the CAD-blocked flag below, a change here is also reported to the legacy command
        /// observer.
        /// </summary>
        public void SetAreLiveUpdatesRequested(bool areLiveUpdatesRequested)
        {
            _liveUpdatesState.AreLiveUpdatesRequested = areLiveUpdatesRequested;
            LegacyCommandObserver.OnCommandExecuted<EnableOrDisableLiveUpdatesCommand>(areLiveUpdatesRequested);
        }

        /// <summary>
        /// Only the state is updated; no command notification follows.
        /// </summary>
        public void SetAreLiveUpdatesBlockedByCad(bool areLiveUpdatesBlockedByCad)
        {
            _liveUpdatesState.AreLiveUpdatesBlockedByCad = areLiveUpdatesBlockedByCad;
        }
    

        /// <summary>
        /// The context is stored first so that the world, the camera and later calls see it. Each
        /// content part is optional and skipped when null, and the parts are applied in the order
        /// preset, world, camera, sun, section planes. The first world is still sent in full even
        /// when forceUpdate is false.
        /// </summary>
        public async Task InitializeContextAsync(ViewportContext context, ViewContent content, bool forceUpdate = true)
        {
            _viewportContextProvider.Context = context;
            if (context.View != null)
            {
                await ApplyLinkedPresetAsync(context.View);
            }

            if (content.World != null)
            {
                SetWorld(context.Document, await ToExportedWorldAsync(content.World), !_hasInitialExportBeenDone, forceUpdate);
            }

            if (content.Camera != null)
            {
                SetCamera(content.Camera);
            }

            if (content.SunPosition != null)
            {
                SetSunPosition(content.SunPosition);
            }

            if (content.GlobalSectionPlanes != null)
            {
                SetGlobalSectionPlanes(content.GlobalSectionPlanes);
            }
        }

        /// <summary>
        /// StartExport runs before the task is created, so a second start throws at the call itself
        /// rather than through a faulted task.
        /// </summary>
        public Task<IExportProgress> StartExportAsync() => Task.FromResult(StartExport());

        /// <summary>
        /// The world snapshot is converted before the context check, so with no context the
        /// conversion still runs and its result is dropped.
        /// </summary>
        public async Task SetWorldAsync(IFlatWorldHandle world) => SetWorld(await ToExportedWorldAsync(world));

        private static async Task<ExportedWorld> ToExportedWorldAsync(IFlatWorldHandle world)
        {
            return FlatWorldConverterToExportedWorld.CreateWorld(await world.GetWorldSnapshotAsync());
        }

        public Task FinishExportAsync()
        {
            FinishExport();
            return Task.CompletedTask;
        }

        public Task SetCameraAsync(Camera camera)
        {
            SetCamera(camera);
            return Task.CompletedTask;
        }

        public Task SetCameraSyncStateAsync(bool isActive)
        {
            SetCameraSyncState(isActive);
            return Task.CompletedTask;
        }

        public Task SetSunPositionAsync(SunPosition sunPosition)
        {
            SetSunPosition(sunPosition);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The renderer takes one section plane: the first global plane is applied, none clears it.
        /// </summary>
        private void SetGlobalSectionPlanes(GlobalSectionPlanes globalSectionPlanes)
        {
            SetSectionPlane(globalSectionPlanes.SectionPlanes.Length == 0
                ? new NoSectionPlane()
                : new ExplicitSectionPlane { SectionPlane = globalSectionPlanes.SectionPlanes[0] });
        }

        public Task SetGlobalSectionPlanesAsync(GlobalSectionPlanes globalSectionPlanes)
        {
            SetGlobalSectionPlanes(globalSectionPlanes);
            return Task.CompletedTask;
        }

        public Task SetViewportResolutionAsync(int pixelWidth, int pixelHeight)
        {
            SetViewportResolution(pixelWidth, pixelHeight);
            return Task.CompletedTask;
        }

        /// <summary>
        /// As with StartExportAsync, a failure to read the camera or sun throws at the call, not
        /// from the returned task.
        /// </summary>
        public Task<ViewportSnapshot> CaptureCurrentViewportAsync() => Task.FromResult(CaptureCurrentViewport());

        public Task SetBimTrackIssueTransformationAsync(GlmSharp.dmat4 transformation)
        {
            SetBimTrackIssueTransformation(transformation);
            return Task.CompletedTask;
        }

        public Task SetAreLiveUpdatesRequestedAsync(bool areLiveUpdatesRequested)
        {
            SetAreLiveUpdatesRequested(areLiveUpdatesRequested);
            return Task.CompletedTask;
        }

        public Task SetAreLiveUpdatesBlockedByCadAsync(bool areLiveUpdatesBlockedByCad)
        {
            SetAreLiveUpdatesBlockedByCad(areLiveUpdatesBlockedByCad);
            return Task.CompletedTask;
        }
    }
}
