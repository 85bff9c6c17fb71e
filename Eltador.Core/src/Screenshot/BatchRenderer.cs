/*
 * Renders a batch of views either as image files or as mono or stereo panoramas by driving the
 * renderer through short-lived API scopes. The public RenderAsync snapshots the renderer's current
 * state, blocks live updates and freezes animation. For each view it builds a RendererState from
 * the view's data, pushes it into the renderer, starts a capture and awaits the renderer's
 * completion callback, then collects metadata for that view. _previousDocument is shared between
 * the per-view render and SetRendererData so geometry is re-exported only when
 * IsGeometryExportRequired says so. A finally block stops the capture state, queues panorama
 * intermediate files for deletion, restores the snapshot and re-enables live updates and
 * animation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.BasicTypes;
using Eltador.ClickTracking;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Views;
using Eltador.EltadorSettings;
using Eltador.EltadorViews;
using Eltador.FileSystem;
using Eltador.Gui;
using Eltador.Helper;
using Eltador.IO;
using Eltador.Panorama;
using Eltador.Renderer;
using Eltador.RendererApi;
using static Eltador.RendererApi.EltadorAPI;
using Eltador.ViewManagement;
using Eltador.WorldExport;
using Eltador.WorldTransfer;
using GlmSharp;

namespace Eltador.Screenshot
{
    public class BatchRenderer
    {
        /// <summary>
        /// Everything SetRendererData pushes into the renderer. It holds both the snapshot taken
        /// before the batch and each view's derived state. A null SectionPlane means no section
        /// plane is applied.
        /// </summary>
        protected class RendererState
        {
            public CameraParams Camera;
            public SunAndLocationSettings SunAndLocation;
            public SettingsData Settings;
            public IModifiableWorldTree World;
            public IDictionary<ExportId, WorldGraphMaterial> Materials;
            public dvec4? SectionPlane { get; set; }
            public ICadDocument Document { get; set; }
        }

        private readonly IEltadorInstance _instance;
        private readonly BatchRenderingCaptureState _batchRenderingCaptureState;
        private readonly IModifiableMaterialsCollection _modifiableMaterialsCollections;
        private readonly ILiveUpdatesState _liveUpdatesState;
        private readonly SunSettingsUpdater _sunSettingsUpdater;
        private readonly CameraParamsBuilder _cameraParamsBuilder;
        private readonly ISettingsDataProvider _settingsDataProvider;
        private readonly SettingsSerializer _settingsSerializer;
        private readonly ScreenshotInteractionService _screenshotInteractionService;
        private readonly IEltadorView _view;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IDeletionQueue _deletionQueue;
        private readonly IWorldInfoProvider _worldInfoProvider;
        private readonly IPanoramaCreator _creator;
        private readonly IEltadorViewDataManager _eltadorViewDataManager;
        private readonly IEltadorCameraSync _cameraSyncParams;
        private readonly PanoramaCaptureState _panoramaCaptureState;
        private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
        private readonly ViewExportHelper _viewExportHelper;
        /// <summary>
        /// Document whose geometry SetRendererData last exported. IsGeometryExportRequired compares
        /// against it, and ResetRenderer sets it to null.
        /// </summary>
        private ICadDocument _previousDocument;

        public BatchRenderer(IEltadorInstance instance,
            BatchRenderingCaptureState batchRenderingCaptureState,
            IModifiableMaterialsCollection modifiableMaterialsCollections,
            ILiveUpdatesState liveUpdatesState, SunSettingsUpdater sunSettingsUpdater,
            CameraParamsBuilder cameraParamsBuilder, ISettingsDataProvider settingsDataProvider,
            SettingsSerializer settingsSerializer, ScreenshotInteractionService screenshotInteractionService,
            IEltadorView view, IFileSystemProvider fileSystemProvider, IDeletionQueue deletionQueue,
            IWorldInfoProvider worldInfoProvider, IEltadorViewDataManager eltadorViewDataManager,
            IEltadorCameraSync cameraSyncParams, IPanoramaCreator creator,
            PanoramaCaptureState panoramaCaptureState,
            IRendererActiveDocumentObserver rendererActiveDocumentObserver,
            ViewExportHelper viewExportHelper)
        {
            _instance = instance;
            _batchRenderingCaptureState = batchRenderingCaptureState;
            _modifiableMaterialsCollections = modifiableMaterialsCollections;
            _liveUpdatesState = liveUpdatesState;
            _sunSettingsUpdater = sunSettingsUpdater;
            _cameraParamsBuilder = cameraParamsBuilder;
            _settingsDataProvider = settingsDataProvider;
            _settingsSerializer = settingsSerializer;
            _screenshotInteractionService = screenshotInteractionService;
            _view = view;
            _fileSystemProvider = fileSystemProvider;
            _deletionQueue = deletionQueue;
            _worldInfoProvider = worldInfoProvider;
            _creator = creator;
            _eltadorViewDataManager = eltadorViewDataManager;
            _cameraSyncParams = cameraSyncParams;
            _panoramaCaptureState = panoramaCaptureState;
            _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
            _viewExportHelper = viewExportHelper;
        }

        /// <summary>
        /// The views are enumerated once into a list. A batch type that is neither Images nor a
        /// panorama type renders nothing, but the finally block still restores the original state
        /// and re-enables live updates and animation.
        /// </summary>
        public async Task RenderAsync(IEnumerable<RenderView> views, BatchRenderingType batchRenderingType, IProgressInfo progressInfo, CancellationToken cancellationToken = default(CancellationToken))
        {
            _liveUpdatesState.AddBlockingReason(LiveUpdateBlockingReason.BatchRendering);
                
            // Taken before any view is applied, so the finally block can put the renderer back
            // exactly as the user left it.
            var originalRendererState = GetCurrentRendererState();

            var viewCollection = views.ToList();

            try
            {
                if (batchRenderingType == BatchRenderingType.Images)
                {
                    _batchRenderingCaptureState.Start();
                    // With exactly one view the target name is confirmed or requested first. A
                    // null or empty result aborts the batch, and the finally block still restores
                    // everything.
                    if (viewCollection.Count == 1)
                    {
                        var renderView = viewCollection[0];
                        var targetFilename = GetTargetFilenameForSingleViewRendering(renderView);
                        if (string.IsNullOrEmpty(targetFilename))
                        {
                            return;
                        }
                        renderView.TargetFilename = targetFilename;
                    }
                    
                    // Called only after the possible file dialog. While the batch runs, the three
                    // settings in SetAnimationAvailability hold their locked values.
                    SetAnimationAvailability(false);

                    var imageData = new List<BatchRenderingImageData>();
                    for (var i = 0; i < viewCollection.Count; i++)
                    {
                        var renderView = viewCollection[i];
                        progressInfo.SetProgress(i, viewCollection.Count, progressInfo.Title, renderView.View.Name);
                        // Every view is derived from originalRendererState, not from the previous
                        // view's state. A view without its own settings therefore falls back to
                        // the pre-batch settings, and nothing from an earlier view carries over.
                        await RenderAsync(renderView, batchRenderingType, originalRendererState, cancellationToken);
                        // Runs after the capture has finished because it reads the size and pixel
                        // dimensions of the file just written.
                        imageData.Add(CreateBatchRenderingImageData(renderView, ref originalRendererState));
                    }

                    // The observer is notified once with every view's data. An exception or
                    // cancellation in any view skips this notification.
                    ExportObserver.OnExportComplete(new BatchRenderingExportUserAction(imageData));
                }
                else if (batchRenderingType == BatchRenderingType.MonoPanoramas || batchRenderingType == BatchRenderingType.StereoPanoramas)
                {
                    _panoramaCaptureState.Start();
                    SetAnimationAvailability(false);
                    var panoramaData = new List<RenderingPanoramaData>();
                    for (var i = 0; i < viewCollection.Count; i++)
                    {
                        var renderView = viewCollection[i];
                        progressInfo.SetProgress(i, viewCollection.Count, progressInfo.Title, renderView.View.Name);
                        await RenderAsync(renderView, batchRenderingType, originalRendererState, cancellationToken);
                        panoramaData.Add(CreateRenderingPanoramaData(renderView, batchRenderingType, ref originalRendererState));
                    }
                    
                    ExportObserver.OnExportComplete(new BatchRenderingExportUserAction(panoramaData));
                }
            }
            finally
            {
                if (batchRenderingType == BatchRenderingType.Images)
                {
                    _batchRenderingCaptureState.Stop();
                }
                else if (batchRenderingType == BatchRenderingType.MonoPanoramas || batchRenderingType == BatchRenderingType.StereoPanoramas)
                {
                    // For panoramas the file at TargetFilename is only an intermediate capture
                    // that gets read into the panorama creator. Each one is queued for deletion,
                    // even when the batch failed part-way.
                    _panoramaCaptureState.Stop();
                    foreach (var renderView in viewCollection)
                    {
                        _deletionQueue.AddFileDeletion(renderView.TargetFilename);
                    }
                }
                // The original state is restored before live updates are unblocked and animation
                // is re-enabled.
                ResetRenderer(originalRendererState);
                _liveUpdatesState.RemoveBlockingReason(LiveUpdateBlockingReason.BatchRendering);
                SetAnimationAvailability(true);
            }
        }

        /// <summary>
        /// Does nothing when the settings API cannot be acquired. Passing false writes the locked
        /// values, "1" and the all-ones tuples; passing true writes the zero values.
        /// </summary>
        private void SetAnimationAvailability(bool available)
        {
            using (var scope = _instance.BeginApiScope())
            {
                if (scope.TryGetSettingsApi(out var settingsApi))
                {
                    settingsApi.SetSettingsValue("g_freezeAnimationTime", available ? "0" : "1");
                    settingsApi.SetSettingsValue("sp_lockedTranslationAxes", available ? "(0, 0, 0)" : "(1, 1, 1)");
                    settingsApi.SetSettingsValue("sp_lockedRotationAxes", available ? "(0, 0)" : "(1, 1)");
                }
            }
        }

        /// <summary>
        /// Copies by serializing the visual settings to a JSON object and deserializing it into a
        /// new SettingsData. Later LoadSettings calls for individual views therefore do not change
        /// this backup.
        /// </summary>
        private SettingsData CopyCurrentSettingsData()
        {
            var currentVisualSettings = _settingsDataProvider.CurrentSettingsData.GetSettingsProjection(SettingsGroups.Visual);

            var jsonObject = _settingsSerializer.SerializeToJsonObject(currentVisualSettings.SettingsData.AllData);

            return _settingsSerializer.Deserialize(jsonObject);
        }

        /// <summary>
        /// The export check decides whether the world info and section planes are fetched at all.
        /// When no export is needed, worldInfo and sectionPlane stay null, and
        /// GenerateRendererState falls back to the base state's world, materials and section plane.
        /// _previousDocument does not change before SetRendererData repeats the same check, so both
        /// checks agree.
        /// </summary>
        protected virtual async Task RenderAsync(RenderView view, BatchRenderingType batchRenderingType, RendererState originalState, CancellationToken cancellationToken)
        {
            var document = view.View.Document;
            var exportRequired = _viewExportHelper.IsGeometryExportRequired(document, _previousDocument);

            WorldInfo worldInfo = null;
            SectionPlane sectionPlane = null;
            if (exportRequired)
            {
                worldInfo = await _worldInfoProvider.GetWorldInfoAsync(view.View);
                sectionPlane = ToSectionPlane(await view.View.GetViewSectionPlanesAsync());
            }

            var viewData = await view.ExtractViewDataAsync();
            // Overwrites whatever section plane the view data carried. When no export is required
            // this is null, which selects the base state's plane.
            viewData.SectionPlane = sectionPlane;

            // A sun position stored for the view replaces the view data's time, and
            // SunPositionConverter later turns it into the sun and location sent to the renderer.
            if (_eltadorViewDataManager.TryGetSunPosition(view.View, out var viewSunPosition))
            {
                var timedata = ViewSunPositionConverter.ToTimeData(viewSunPosition);
                viewData.SunOverride = timedata;
            }
            var renderState = GenerateRendererState(originalState, document, viewData, worldInfo);
            // Panorama capture needs a perspective camera. For any batch type other than Images,
            // an orthographic or other non-perspective camera is rebuilt in perspective mode using
            // the view's settings.
            if (batchRenderingType != BatchRenderingType.Images && renderState.Camera.ProjectionType != ProjectionType.PERSPECTIVE)
            {
                renderState.Camera = _cameraParamsBuilder.BuildCameraParamsForProjectionMode(ProjectionModes.PERSPECTIVE, renderState.Settings, renderState.Camera);
            }
            SetRendererData(renderState);

            switch (batchRenderingType)
            {
                case BatchRenderingType.Images:
                    await TakeScreenshotAsync(view.TargetFilename, cancellationToken);
                    break;

                case BatchRenderingType.MonoPanoramas:
                case BatchRenderingType.StereoPanoramas:
                    // The panorama parameters come from the view's own camera, not from the
                    // settings-adjusted renderState.Camera that was sent to the renderer.
                    var camera = CameraConverter.ToCameraParams(await view.View.GetCameraAsync());
                    await TakePanoramaCaptureAsync(view, batchRenderingType == BatchRenderingType.StereoPanoramas,
                        camera, cancellationToken);
                    break;

                default:
                    // Unknown batch types fail here, after the view's state has already been
                    // applied to the renderer.
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Picks the output path for a one-view batch. If the active settings (the view's own, else
        /// the current visual settings) enable automatic file names and the stored directory
        /// exists, the stored name is used with no prompt. If the setting is on but the directory
        /// is missing, the user is prompted with an empty directory. In every other case, including
        /// a missing setting, the user is prompted starting in the stored directory.
        /// </summary>
        private string GetTargetFilenameForSingleViewRendering(RenderView renderView)
        {
            var targetFilename = renderView.TargetFilename;
            var extension = Path.GetExtension(targetFilename);
            var filename = Path.GetFileName(targetFilename);
            var directory = Path.GetDirectoryName(targetFilename);

            SettingsData GetActiveSettingsData()
            {
                if (renderView.Settings != null)
                {
                    return renderView.Settings;
                }

                return _settingsDataProvider.CurrentSettingsData.GetSettingsProjection(SettingsGroups.Visual).SettingsData;
            }

            if (GetActiveSettingsData().TryGetValue<Setting.ScreenshotAutoFileNameEnabled>(out var autoFilename) && autoFilename.Value)
            {
                if (_fileSystemProvider.DirectoryExists(directory))
                {
                    return targetFilename;
                }

                return _screenshotInteractionService.RequestScreenshotFileWritePath("", filename, extension);
            }

            return _screenshotInteractionService.RequestScreenshotFileWritePath(directory, filename, extension);
        }

        /// <summary>
        /// The view's section planes as one section plane: null when the view follows the global
        /// section planes (the base state's plane is kept), none when it has no plane, else its first.
        /// </summary>
        private static SectionPlane ToSectionPlane(ViewSectionPlanes viewSectionPlanes)
        {
            if (viewSectionPlanes.UseGlobalSectionPlanes)
            {
                return null;
            }

            // Only the first explicit plane is used; any further planes in the array are ignored.
            return viewSectionPlanes.SectionPlanes.Length == 0
                ? new NoSectionPlane()
                : new ExplicitSectionPlane { SectionPlane = viewSectionPlanes.SectionPlanes[0] };
        }

        private RendererState GenerateRendererState(RendererState baseState, ICadDocument document, ViewData viewData, WorldInfo worldInfo)
        {
            var settingsData = viewData.Settings ?? baseState.Settings;

            dvec4? sectionPlane;
            switch (viewData.SectionPlane)
            {
                case NoSectionPlane _:
                    sectionPlane = null;
                    break;

                case ExplicitSectionPlane explicitSectionPlane:
                    sectionPlane = explicitSectionPlane.SectionPlane;
                    break;

                case null:
                    sectionPlane = baseState.SectionPlane;
                    break;

                // Any other SectionPlane subtype is rejected.
                default:
                    throw new ArgumentOutOfRangeException(nameof(viewData),
                        $"Invalid {nameof(SectionPlane)}: {viewData.SectionPlane}");
            }

            var cameraParams = CameraConverter.ToCameraParams(viewData.Camera);

            // The view's camera is adjusted by the same settings that are loaded into the renderer
            // for this view.
            var adjustedCamera = _cameraParamsBuilder.ApplySettingsToCamera(cameraParams, settingsData);

            var rendererState = new RendererState
            {
                Document = document,
                Settings = settingsData,
                Camera = adjustedCamera,
                SunAndLocation = SunPositionConverter.ToSunAndLocationSettings(viewData)
            };
            // worldInfo is null when no export is required, so the already exported world and
            // materials are kept.
            rendererState.World = worldInfo?.World ?? baseState.World;
            rendererState.Materials = worldInfo?.Materials ?? baseState.Materials;
            rendererState.SectionPlane = sectionPlane;

            return rendererState;
        }

        /// <summary>
        /// Applies the state in this order: geometry export, section plane, sun and location,
        /// visual settings, camera, and finally a wait for rendered frames. _previousDocument is
        /// updated only when geometry was actually exported. The section plane is applied whenever
        /// an export is required, even if the export itself was skipped because World or Materials
        /// is null or the world API is missing.
        /// </summary>
        private void SetRendererData(RendererState data)
        {
            using (var scope = _instance.BeginApiScope())
            {
                var exportRequired = _viewExportHelper.IsGeometryExportRequired(data.Document, _previousDocument);
                if (exportRequired && data.World != null && data.Materials != null && scope.TryGetWorldApi(out var worldApi))
                {
                    _view.Export(data.Document, data.World.RootInstance, data.Materials, worldApi);
                    _previousDocument = data.Document;
                }

                if (exportRequired)
                {
                    _view.ApplySectionPlane(data.SectionPlane);
                }

                _sunSettingsUpdater.SendSunAndLocation(data.SunAndLocation, true);

                _settingsDataProvider.LoadSettings(SettingsChangeType.Automated, data.Settings, SettingsGroups.Visual);
                if (scope.TryGetCameraApi(out var cameraApi))
                {
                    var cameraParams = data.Camera;
                    var transitionFlags = CameraTransitionFlags.NONE;
                    // The camera transition is FLY_TO_TARGET only for an orthographic camera whose
                    // active fields include both FOV and ORTHO_WINDOW. Every other combination,
                    // including a perspective camera, uses NONE.
                    if (cameraParams.ActiveFields.HasFlag(CameraFlags.FOV) &&
                        cameraParams.ProjectionType == ProjectionType.ORTHO)
                    {
                        transitionFlags = cameraParams.ActiveFields.HasFlag(CameraFlags.ORTHO_WINDOW)
                            ? CameraTransitionFlags.FLY_TO_TARGET
                            : CameraTransitionFlags.NONE;
                    }
                    cameraApi.SetCamera(ref cameraParams, transitionFlags);
                }
            }

            // Called after the API scope is disposed. WaitForRenderer opens its own scope.
            WaitForRenderer();
        }

        /// <summary>
        /// Returns a path that does not exist yet, keeping the extension. For example, if
        /// "out/a.png" exists, NameHelper.GenerateUniqueName is asked for a candidate for "out/a"
        /// using "_" as separator until no file with ".png" exists.
        /// </summary>
        private string ValidateFileName(string fileName)
        {
            var fileExtension = Path.GetExtension(fileName);
            return NameHelper.GenerateUniqueName(
                       Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName)),
                       suggestedName => !_fileSystemProvider.Exists(suggestedName + fileExtension), "_") +
                   fileExtension;
        }

        /// <summary>
        /// The renderer reports completion through a callback with a result code, and a
        /// TaskCompletionSource turns that into an awaitable task. OK completes the task, CANCELLED
        /// cancels it so awaiting throws, and any other code faults it with an
        /// EltadorRendererException.
        /// </summary>
        private async Task TakeScreenshotAsync(string fileName, CancellationToken cancellationToken)
        {
            fileName = ValidateFileName(fileName);
            using (var apiScope = _instance.BeginApiScope())
            {
                if (!apiScope.TryGetCaptureApi(out var api))
                {
                    // When the capture API is unavailable, a pending cancellation takes precedence
                    // over the generic renderer error.
                    cancellationToken.ThrowIfCancellationRequested();
                    throw new EltadorRendererException(EltadorResult.GENERIC_ERROR, "Could not acquire capture API");
                }

                // Captured before capturing starts, so the code that completes the task runs on
                // the caller's scheduler rather than on whichever thread invokes the callback.
                var scheduler = TaskScheduler.Current;
                var tcs = new TaskCompletionSource<EltadorResult>();
                var startResult = api.StartScreenshotCapturing(fileName, code =>
                {
                    var result = (EltadorResult)code;
                    new Task(() =>
                    {
                        switch (result)
                        {
                            case EltadorResult.OK:
                                tcs.SetResult(result);
                                break;
                            case EltadorResult.CANCELLED:
                                tcs.SetCanceled();
                                break;
                            default:
                                tcs.SetException(new EltadorRendererException(result,
                                    "Batch screenshot rendering failed"));
                                break;
                        }
                    }).Start(scheduler);
                });
                if (startResult != EltadorResult.OK)
                {
                    throw new EltadorRendererException(startResult, "Could not start batch screenshot rendering");
                }

                // Cancellation only calls StopCapturing. The await still lasts until the callback
                // completes the task, and the registration is disposed afterwards.
                using (cancellationToken.Register(() => { api.StopCapturing(); }))
                {
                    await tcs.Task;
                }
            }
        }

        /// <summary>
        /// Mirrors TakeScreenshotAsync, but configures mono or stereo first and writes the capture
        /// to the view's TargetFilename. On OK the written file is turned into a panorama before
        /// the task completes.
        /// </summary>
        public async Task TakePanoramaCaptureAsync(RenderView renderView, bool isStereo, CameraParams camera,
            CancellationToken cancellationToken)
        {
            using (var apiScope = _instance.BeginApiScope())
            {
                if (!apiScope.TryGetCaptureApi(out var api))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    throw new EltadorRendererException(EltadorResult.GENERIC_ERROR, "Could not acquire capture API");
                }

                api.ConfigurePanorama(isStereo);

                var scheduler = TaskScheduler.Current;
                var tcs = new TaskCompletionSource<EltadorResult>();
                var startResult = api.StartPanoramaCapturing(renderView.TargetFilename, code =>
                {
                    var result = (EltadorResult) code;
                    new Task(() =>
                    {
                        switch (result)
                        {
                            case EltadorResult.OK:
                                try
                                {
                                    // Waits for rendered frames, then reads the captured bytes and
                                    // creates a panorama named after the view's document. Any
                                    // exception in these steps faults the task instead of escaping
                                    // the task that runs the callback code.
                                    WaitForRenderer();

                                    var data = _fileSystemProvider.ReadAllBytes(renderView.TargetFilename);
                                    var panoramaParams = PanoramaCameraParamsCreator.Create(camera);
                                    _creator.CreatePanorama(data, renderView.View.Document.Name, isStereo, panoramaParams);
                                }
                                catch (Exception e)
                                {
                                    tcs.SetException(e);
                                    break;
                                }

                                tcs.SetResult(result);
                                break;
                            case EltadorResult.CANCELLED:
                                tcs.SetCanceled();
                                break;
                            default:
                                tcs.SetException(new EltadorRendererException(result,
                                    "Batch panorama rendering failed"));
                                break;
                        }
                    }).Start(scheduler);
                });
                if (startResult != EltadorResult.OK)
                {
                    throw new EltadorRendererException(startResult, "Could not start batch panorama rendering");
                }

                using (cancellationToken.Register(() => { api.StopCapturing(); }))
                    await tcs.Task;
            }
        }

        /// <summary>
        /// Camera and sun are filled in only when their APIs can be acquired and return OK;
        /// otherwise they keep their defaults. World is never set here. The SunAndLocation snapshot
        /// carries only FullTimeData.
        /// </summary>
        protected virtual RendererState GetCurrentRendererState()
        {
            var settingsBackup = CopyCurrentSettingsData();

            var rendererState = new RendererState {Document = _rendererActiveDocumentObserver.Source};

            using (var scope = _instance.BeginApiScope())
            {
                if (scope.TryGetCameraApi(out var cameraApi))
                {
                    if (cameraApi.GetCamera(out var camera) == EltadorResult.OK)
                    {
                        // The live camera is re-derived with the backed-up settings, honouring a
                        // projection mode overwritten by camera sync, if there is one.
                        rendererState.Camera = ApplyCurrentCameraParams(camera, settingsBackup);
                    }
                }

                if (scope.TryGetSunAndLocationApi(out var sunAndLocationApi))
                {
                    if (sunAndLocationApi.GetDate(out var timeData) == EltadorResult.OK)
                    {
                        rendererState.SunAndLocation = new SunAndLocationSettings()
                        {
                            FullTimeData = timeData
                        };
                    }
                }
            }

            rendererState.Settings = settingsBackup;
            rendererState.Materials = _modifiableMaterialsCollections.CreateSnapshot();
            rendererState.SectionPlane = _view.GetAppliedSectionPlane();
            return rendererState;
        }

        /// <summary>
        /// With an overwritten projection mode the camera is rebuilt for that mode. Otherwise the
        /// settings are applied to the camera as it is.
        /// </summary>
        private CameraParams ApplyCurrentCameraParams(CameraParams camera, SettingsData settings)
        {
            var projectionMode = _cameraSyncParams.GetOverwrittenProjectionMode();
            return projectionMode.HasValue ? _cameraParamsBuilder.BuildCameraParamsForProjectionMode(projectionMode.Value, settings, camera) : _cameraParamsBuilder.ApplySettingsToCamera(camera, settings);
        }

        /// <summary>
        /// Blocks until the renderer reports two more rendered frames, so the state just applied
        /// shows up in what is captured or read next. It does nothing when the world API cannot be
        /// acquired.
        /// </summary>
        private void WaitForRenderer()
        {
            using (var scope = _instance.BeginApiScope())
            {
                if (scope.TryGetWorldApi(out var worldApi))
                {
                    worldApi.WaitForNumFramesRendered(2);
                }
            }
        }

        /// <summary>
        /// The state from GetCurrentRendererState has no World, so SetRendererData exports no
        /// geometry here. It does reapply the original section plane whenever an export is
        /// required, and it always reapplies sun, settings and camera.
        /// </summary>
        protected virtual void ResetRenderer(RendererState resetState)
        {
            SetRendererData(resetState);

            // After resetting the rendered world, the export needs to be performed again when the batch rendering
            // is completed.
            _previousDocument = null;
        }
        
        /// <summary>
        /// The view's own settings take precedence over the pre-batch settings. File size and pixel
        /// size are best effort and stay 0 and empty when the file cannot be inspected. The
        /// extension is lower-cased, so "A.PNG" is reported as ".png".
        /// </summary>
        private BatchRenderingImageData CreateBatchRenderingImageData(RenderView renderView, ref RendererState originalRendererState)
        {
            var effectiveRendererState = renderView.Settings ?? originalRendererState.Settings;

            effectiveRendererState.TryGetValue<Setting.RenderQuality>(out var quality);

            effectiveRendererState.TryGetValue<Setting.ExportBackgroundMask>(out var exportBackgroundMask);

            var fileSize = 0L;
            var pixelSize = new Size();

            try
            {
                fileSize = _fileSystemProvider.GetFileInfo(renderView.TargetFilename).Length;
                pixelSize = BitmapTools.GetPixelSize(renderView.TargetFilename);
            }
            catch
            {
                // Nothing to do here. Can't retrieve image meta data.
            }

            var renderingImageData = new RenderingImageData(
                Path.GetExtension(renderView.TargetFilename).ToLower(),
                fileSize,
                pixelSize,
                quality.Value,
                exportBackgroundMask.Value);

            // The first flag records whether the view carried its own settings rather than falling
            // back to the pre-batch ones.
            return new BatchRenderingImageData(
                renderView.Settings != null,
                _eltadorViewDataManager.IsFavoriteView(renderView.View),
                renderingImageData);
        }
        
        /// <summary>
        /// Reports stereo or mono, the panorama resolution and the render quality. The view's own
        /// settings are preferred over the pre-batch settings.
        /// </summary>
        private RenderingPanoramaData CreateRenderingPanoramaData(RenderView renderView, BatchRenderingType batchRenderingType, ref RendererState originalRendererState)
        {
            var effectiveRendererState = renderView.Settings ?? originalRendererState.Settings;

            effectiveRendererState.TryGetValue<Setting.RenderQuality>(out var quality);

            effectiveRendererState.TryGetValue<Setting.PanoramaResolution>(out var resolution);
            
            return new RenderingPanoramaData(
                batchRenderingType == BatchRenderingType.StereoPanoramas,
                resolution.Value,
                quality.Value);
        }
    }
}
