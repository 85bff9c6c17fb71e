using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Common.Gui;
using Eltador.EltadorSettings;
using Eltador.ExtensionMethods;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.ViewManagement;
using static Eltador.ViewManagement.CameraConverter;
using static Eltador.ViewManagement.SunPositionConverter;

namespace Eltador.Proxy.Plugin
{
    /// <summary>
    /// The <see cref="IViewExportManager"/> implementation for Eltador.Proxy.Plugin
    /// </summary>
    public class ProxyViewExportManager
        : ObservableObject, IViewExportManager
    {
        private readonly ICadRenderingSync _cadRenderingSync;
        private readonly IEltadorViewDataManager _eltadorViewDataManager;
        private readonly VisualSettingsManager _visualSettingsManager;
        private readonly IExportedViewProvider _exportedViewProvider;
        private readonly INavigationState _navigationState;
        private readonly SunSettingsUpdater _sunSettingsUpdater;
        private readonly IRendererCameraSetter _rendererCameraSetter;
        private readonly ViewExportHelper _viewExportHelper;
        private readonly IEltadorCameraProjectionState _eltadorCameraProjectionState;
        private readonly Lazy<IRendererSettingsUpdater> _rendererSettingsUpdater;
        /// <summary>
        /// Only written through IsExportInProgress, so that property-change notifications are
        /// raised.
        /// </summary>
        private bool _isExportInProgress;
        private readonly CurrentRenderingSessionProvider _renderingSessionProvider;
        private readonly IRendererCameraSetter _cameraSetter;

        public bool IsExportInProgress
        {
            get => _isExportInProgress;
            private set => SetProperty(ref _isExportInProgress, value);
        }

        /// <summary>
        /// True while at least one CameraTransitionScope is open; several exports may each leave
        /// one open until their camera result completes.
        /// </summary>
        public bool IsCameraUpdateInProgress => _cameraUpdateScopes.Any();

        private readonly object _lock = new object();
        private readonly List<CameraTransitionScope> _cameraUpdateScopes = new List<CameraTransitionScope>();

        public ProxyViewExportManager(
            CurrentRenderingSessionProvider renderingSessionProvider,
            ICadRenderingSync cadRenderingSync, 
            IEltadorViewDataManager eltadorViewDataManager, 
            VisualSettingsManager visualSettingsManager, 
            IExportedViewProvider exportedViewProvider,
            INavigationState navigationState,
            IRendererCameraSetter cameraSetter,
            SunSettingsUpdater sunSettingsUpdater,
            IRendererCameraSetter rendererCameraSetter,
            ViewExportHelper viewExportHelper,
            IEltadorCameraProjectionState eltadorCameraProjectionState,
            Lazy<IRendererSettingsUpdater> rendererSettingsUpdater)
        {
            _renderingSessionProvider = renderingSessionProvider;
            _cameraSetter = cameraSetter;
            _cadRenderingSync = cadRenderingSync;
            _eltadorViewDataManager = eltadorViewDataManager;
            _visualSettingsManager = visualSettingsManager;
            _exportedViewProvider = exportedViewProvider;
            _navigationState = navigationState;
            _sunSettingsUpdater = sunSettingsUpdater;
            _rendererCameraSetter = rendererCameraSetter;
            _viewExportHelper = viewExportHelper;
            _eltadorCameraProjectionState = eltadorCameraProjectionState;
            _rendererSettingsUpdater = rendererSettingsUpdater;
        }

        /// <summary>
        /// Completes only after the aggregated camera result is known, and returns that result.
        /// </summary>
        public async Task<Renderer.SetCameraResult> ExportViewAsyncAndAwaitCameraTransitionAsync(ICadView view)
        {
            return await ExportViewAsync(view, true);
        }

        /// <summary>
        /// Returns once the export steps are issued; the camera transition may still be running.
        /// </summary>
        public async Task ExportViewAsync(ICadView view)
        {
            await ExportViewAsync(view, false);
        }

        /// <summary>
        /// Only one export may run at a time; a second call while one is running throws instead of
        /// queueing.
        /// </summary>
        private async Task<Renderer.SetCameraResult> ExportViewAsync(ICadView view, bool awaitCameraTransition)
        {
            // The check and the set happen under _lock, so two concurrent callers cannot both pass
            // the check.
            lock (_lock)
            {
                if(IsExportInProgress)
                    throw new InvalidOperationException(
                        $"{nameof(ExportViewAsync)} cannot be called while an export is already in progress.");

                IsExportInProgress = true;
            }

            // Stays Failed when no rendering session exists or when the caller does not await
            // the transition.
            var setCameraResult = Renderer.SetCameraResult.Failed;
            CameraTransitionScope cameraTransitionScope = null;
            try
            {
                // We pre-select the view, otherwise the view will first be exported on initial start
                // and then immediately again after the export trigger.
                // This negatively impacts render performance due local mesh management (e.g. textures
                // are uploaded to the renderer twice).
                await _cadRenderingSync.PreselectViewForNextStartAsync(view);

                // We should only interact with world nodes and update the eltador world if eltador was started
                if (_renderingSessionProvider.CurrentSession != null)
                {
                    // Switch eltador mode to 'walk' to stop the current mode (ex, measuring, head bobbing, etc)
                    _navigationState.ActiveMode = EltadorAPI.MovementMode.WALK_MODE;

                    // Camera updates issued inside this context are aggregated, and
                    // CameraResultTask reports the combined result.
                    var cameraAggregationContext = _cameraSetter.OpenCameraAggregationContext();
                    using (cameraAggregationContext)
                    {
                        // Opened before any camera call so IsCameraUpdateInProgress is already
                        // true when the first update is sent.
                        cameraTransitionScope = new CameraTransitionScope(this);

                        Camera camera;
                        bool hasViewSunPosition;
                        EltadorViews.ViewSunPosition viewSunPosition;

                        // When the geometry must be re-exported, ExportViewAsync handles the view
                        // switch, so the camera and reported view are not set directly here.
                        if (_viewExportHelper.IsGeometryExportRequired(view.Document,
                                _exportedViewProvider.ExportedDocument))
                        {
                            await _renderingSessionProvider.CurrentSession.ExportViewAsync(view);

                            camera = await view.GetCameraAsync();
                            hasViewSunPosition = _eltadorViewDataManager.TryGetSunPosition(view, out viewSunPosition);
                        }
                        else
                        {
                            camera = await view.GetCameraAsync();
                            hasViewSunPosition = _eltadorViewDataManager.TryGetSunPosition(view, out viewSunPosition);

                            // Without a sun position stored for this view, the CAD view's own sun
                            // and location are sent instead.
                            if (!hasViewSunPosition)
                            {
                                SunPosition sunPosition = await view.GetSunPositionAsync();

                                _sunSettingsUpdater.SendSunAndLocation(ToSunAndLocationSettings(sunPosition), true);
                            }

                            // The returned task is not awaited; the camera result is collected
                            // through the aggregation context.
                            SetFullCameraAsync(camera);
                            await _renderingSessionProvider.CurrentSession.SetReportedViewAsync(view);
                        }

                        // A stored view sun position is sent as time data in both branches, after
                        // the geometry or camera step.
                        if (hasViewSunPosition)
                        {
                            var timeData = EltadorViews.ViewSunPositionConverter.ToTimeData(viewSunPosition);
                            _sunSettingsUpdater.SendTimeData(timeData, true);
                        }

                        // Runs before the orthographic camera is reapplied below.
                        await ApplyLinkedPresetAsync(view);

                        // The orthographic camera is sent again at the end, but only when the
                        // renderer is already in orthographic mode.
                        if (camera is OrthogonalCamera orthogonal && _eltadorCameraProjectionState.IsInOrthographicMode)
                        {
                            SetFullCameraAsync(orthogonal);
                        }
                    }

                    // The scope has to be disposed exactly once: here after awaiting, in the
                    // continuation, or in the catch on failure.
                    if (awaitCameraTransition)
                    {
                        setCameraResult = await cameraAggregationContext.CameraResultTask;
                        cameraTransitionScope.Dispose();
                    }
                    else
                    {
                        // Fire-and-forget: the scope stays open until the aggregated camera result
                        // completes, so IsCameraUpdateInProgress outlives this method.
                        cameraAggregationContext.CameraResultTask.ContinueWith(_ => cameraTransitionScope.Dispose());
                    }
                }

                // Set even when no session exists, so the view counts as exported for the next
                // start.
                _exportedViewProvider.ExportedView = view;
            }
            catch
            {
                // Closes the scope on failure, because neither the await path nor the continuation
                // will dispose it.
                cameraTransitionScope?.Dispose();
                throw;
            }
            finally
            {
                // There might be more conditions where this fails, but they are hard to account for as a whole.
                // Guarding only this function since the use case is reaching this function, but being rejected internally.
                IsExportInProgress = false;
            }

            return setCameraResult;
        }

        /// <summary>
        /// Sends the camera without position; it joins the camera aggregation context the caller
        /// has open.
        /// </summary>
        private Task<Renderer.SetCameraResult> SetFullCameraAsync(Camera camera)
        {
            var cameraParams = ToCameraParams(camera).WithoutFields(
                // Using floatParams.Reference as position leads to occasional precision problems, e.g. the translation is cut off.
                // The rotation is not that dependent on the precision, so rotation can (and probably should) still be transferred
                EltadorAPI.CameraFlags.POSITION);

            var cameraTransitionFlags = CameraTransitionFlags.NONE;
            return _rendererCameraSetter.SetAsync(cameraParams, cameraTransitionFlags);
        }

        /// <summary>
        /// The linked preset is applied first when one exists; the visual camera settings are
        /// reapplied in either case.
        /// </summary>
        private async Task ApplyLinkedPresetAsync(ICadView view)
        {
            if (_eltadorViewDataManager.TryGetLinkedSettingsName(view, out var linkedPresetName))
            {
                await _visualSettingsManager.SetActivePresetByNameAsync(linkedPresetName);
            }
            // Value resolves the lazy updater on first use, not at construction.
            _rendererSettingsUpdater.Value.ApplySettings(SettingsGroups.Visual_Camera);
        }

        /// <summary>
        /// Helper class for managing whether a camera animation is currently in progress. Might start more than one
        /// simultaneously.
        /// </summary>
        private sealed class CameraTransitionScope : IDisposable
        {
            private readonly ProxyViewExportManager _owner;

            /// <summary>
            /// Creates an instance of <see cref="CameraTransitionScope"/>. While this instance exists,
            /// <see cref="ProxyViewExportManager.IsCameraUpdateInProgress"/> is on <see langword="true"/>. Dispose in
            /// order to end the scope.
            /// </summary>
            public CameraTransitionScope(ProxyViewExportManager owner)
            {
                _owner = owner;

                lock (_owner._lock)
                {
                    // PropertyChanged is raised only on the transition from zero to one scope.
                    _owner._cameraUpdateScopes.Add(this);
                    if (_owner._cameraUpdateScopes.Count == 1)
                    {
                        _owner.RaisePropertyChanged(nameof(IsCameraUpdateInProgress));
                    }
                }
            }

            public void Dispose()
            {
                lock (_owner._lock)
                {
                    // Remove returns false for a second Dispose, so a repeated call never raises a
                    // spurious change.
                    var removed = _owner._cameraUpdateScopes.Remove(this);
                    var isCameraUpdateInProgress = _owner._cameraUpdateScopes.Any();
                    if (removed && !isCameraUpdateInProgress)
                    {
                        _owner.RaisePropertyChanged(nameof(IsCameraUpdateInProgress));
                    }
                }
            }
        }
    }
}
