/*
 * Represents one Archicad navigator view behind the ICadView contract. Every public operation runs
 * through the CAD dispatcher and first calls VerifyAccess, which checks the owning document and
 * rejects views marked deleted. Reading the camera or sun position switches the host to this view
 * inside a viewport-preservation scope and parses both values into a cache. The cache is cleared
 * at the next API idle, so repeated reads within one busy period navigate only once. Export
 * follows the same navigate-then-read path and then parses the full document geometry and
 * materials. It reuses the active rendering session's cache, token and world context when one
 * exists.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.Documents;
using Eltador.Archicad.Plugin.Materials;
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.Archicad.Plugin.RenderingSync;
using Eltador.Archicad.Plugin.RenderingSync.Geometry;
using Eltador.Archicad.Plugin.RenderingSync.VRay;
using Eltador.Archicad.Plugin.Views.ViewManagement;
using Eltador.Archicad.Plugin.Threading;
using Eltador.Async;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Threading;
using Eltador.WorldExport;
using GlmSharp;

namespace Eltador.Archicad.Plugin.Views;

public sealed class ArchicadView : ICadView
{
    private readonly IHostApi _hostApi;
    private readonly ICadDispatcher _dispatcher;
    private readonly ISynchronizedEventQueue _eventQueue;
    private readonly IViewStatePreserver _viewStatePreserver;
    private readonly ArchicadCameraParser _cameraParser;
    private readonly ArchicadSunAndLocationParser _sunAndLocationParser;
    private readonly IArchicadGeometryParser _geometryParser;
    private readonly NativeViewEditor _viewEditor;
    private readonly IArchicadMaterialCollector _materialCollector;
    private readonly CurrentRenderingStateProvider _renderingStateProvider;
    /// <summary>
    /// Null until a navigation fills it; reset to null by the idle callback that
    /// ClearViewDataCacheOnNextIdle registers.
    /// </summary>
    private CachedViewData? _cachedViewData;
    /// <summary>
    /// Set once by MarkDeleted and never cleared; after that, VerifyAccess throws for every call.
    /// </summary>
    private bool _isDeleted;

    public ArchicadView(
        ArchicadViewDescription description,
        IHostApi hostApi,
        ICadDispatcher dispatcher,
        ISynchronizedEventQueue eventQueue,
        IViewStatePreserver viewStatePreserver,
        ArchicadCameraParser cameraParser,
        ArchicadSunAndLocationParser sunAndLocationParser,
        IArchicadGeometryParser geometryParser,
        NativeViewEditor viewEditor,
        IArchicadMaterialCollector materialCollector,
        CurrentRenderingStateProvider renderingStateProvider)
    {
        Description = description;
        _hostApi = hostApi;
        _dispatcher = dispatcher;
        _eventQueue = eventQueue;
        _viewStatePreserver = viewStatePreserver;
        _cameraParser = cameraParser;
        _sunAndLocationParser = sunAndLocationParser;
        _geometryParser = geometryParser;
        _viewEditor = viewEditor;
        _materialCollector = materialCollector;
        _renderingStateProvider =renderingStateProvider;
    }

    public ArchicadViewDescription Description { get; }

    public ICadDocument Document => Description.Document;

    public string Name => Description.Name;

    public async Task<Camera> GetCameraAsync()
    {
        var viewData = await GetViewDataAsync();
        return viewData.Camera.GetValue();
    }

    public async Task<SunPosition> GetSunPositionAsync()
    {
        var viewData = await GetViewDataAsync();
        return viewData.SunPosition.GetValue();
    }

    /// <summary>
    /// No section planes and no locked properties are reported for Archicad views. The dispatch
    /// still runs, so access is verified on the dispatcher.
    /// </summary>
    public async Task<ViewSectionPlanes> GetViewSectionPlanesAsync()
    {
        return await _dispatcher.InvokeAsync(() =>
        {
            VerifyAccess();
            return ViewSectionPlanes.NoAssociatedSectionPlanes;
        }, DispatchSource.Internal);
    }

    public async Task<ViewProperty[]> GetLockedPropertiesAsync()
    {
        return await _dispatcher.InvokeAsync(() =>
        {
            VerifyAccess();
            return Array.Empty<ViewProperty>();
        }, DispatchSource.Internal);
    }

    /// <summary>
    /// Modifies the native view and stores the navigator GUID it returns, because later navigation
    /// goes through Description.NavigatorItemGuid.
    /// </summary>
    public async Task<(ViewProperty Property, ViewPropertySetResult Result)[]> SetAsync(ViewProperties viewProperties)
    => await _dispatcher.InvokeAndFlushAsync(_eventQueue, () =>
    {
        VerifyAccess();
        var result = _viewEditor.ModifyNativeView(Description.NavigatorItemGuid, viewProperties.Name, viewProperties.Camera, viewProperties.SunPosition);
        Description.NavigatorItemGuid = result.NavigatorItemGuid;
        return BuildResultReport(result.Result);

        (ViewProperty Property, ViewPropertySetResult Result)[] BuildResultReport(ViewPropertySetResult setResult)
        {
            // Only supplied properties appear in the report. The single native result applies to
            // the name and to both camera entries, while a supplied sun position is always
            // reported as Ignored.
            var report = new List<(ViewProperty Property, ViewPropertySetResult Result)>();
            if (viewProperties.Name != null)
            {
                report.Add((ViewProperty.Name, setResult));
            }

            if (viewProperties.Camera != null)
            {
                report.Add((ViewProperty.CameraOrientation, setResult));
                report.Add((ViewProperty.CameraProjection, setResult));
            }

            if (viewProperties.SunPosition != null)
            {
                report.Add((ViewProperty.SunPosition, ViewPropertySetResult.Ignored));
            }

            return report.ToArray();
        }
    }, DispatchSource.Internal);

    /// <summary>
    /// Forwards with ExportTarget.Eltador passed explicitly, so both overloads behave the same for
    /// that target.
    /// </summary>
    public Task<IFlatWorldHandle> ExportWorldAsync(IExportProgress exportProgress) => ExportWorldAsync(exportProgress, ExportTarget.Eltador);

    public async Task<IFlatWorldHandle> ExportWorldAsync(IExportProgress exportProgress, ExportTarget exportTarget = ExportTarget.Eltador)
    => await _dispatcher.InvokeAndFlushAsync(_eventQueue, () =>
    {
        VerifyAccess();
        var session = _renderingStateProvider.CurrentState.Session;
        // Observers of the rendering session are disabled for this API scope before navigation.
        // The preservation scope then restores the user's viewport after the view switch.
        session?.DisableObserversUntilEndOfApiScope();
        using (_viewStatePreserver.BeginViewportPreservationScope())
        {
            GoToViewAndReadCamera();
            return ExportWorld(exportProgress, session, exportTarget);
        }
    }, DispatchSource.Internal);

    public void MarkDeleted()
    {
        _isDeleted = true;
    }

    /// <summary>
    /// The cache check and refill happen inside one dispatched call, so the value returned is the
    /// one just filled; clearing is deferred until idle.
    /// </summary>
    private async Task<CachedViewData> GetViewDataAsync()
    => await _dispatcher.InvokeAsync(() =>
    {
        VerifyAccess();
        if (_cachedViewData == null)
        {
            _renderingStateProvider.CurrentState.Session?.DisableObserversUntilEndOfApiScope();
            using (_viewStatePreserver.BeginViewportPreservationScope())
            {
                GoToViewAndReadCamera();
            }
        }

        return _cachedViewData;
    }, DispatchSource.Internal);

    /// <summary>
    /// Must run on the dispatcher thread; the cast to IArchicadDispatcher is used for that access
    /// check. Callers wrap it in a viewport-preservation scope because it changes the visible view.
    /// </summary>
    public void GoToViewAndReadCamera()
    {
        (_dispatcher as IArchicadDispatcher)!.VerifyAccess();

        var errCode = _hostApi.ACWAPI_Automate_GoToView(Description.NavigatorItemGuid);
        if (errCode != HostApiErrCode.NoError)
        {
            throw new InvalidOperationException($"Failed to switch to view {Name} with error code {errCode}");
        }

        InitializeViewDataCacheFromViewport();
    }

    private void InitializeViewDataCacheFromViewport()
    {
        // Both parsers read whatever view the host currently shows, so this must follow a
        // successful GoToView.
        var sunPosition = CachedResult.CreateFrom(_sunAndLocationParser.GetCurrentSunPosition);
        var camera = CachedResult.CreateFrom(_cameraParser.GetCurrentCamera);

        _cachedViewData = new CachedViewData
        {
            Camera = camera,
            SunPosition = sunPosition,
        };

        // Registering the clear after filling means the cached values live only until the host
        // next goes idle.
        ClearViewDataCacheOnNextIdle();
    }

    private void ClearViewDataCacheOnNextIdle()
    {
        _dispatcher.InvokeOnCadApiIdle(() =>
        {
            _cachedViewData = null;
        }, DispatchSource.Internal);
    }

    private IFlatWorldHandle ExportWorld(IExportProgress exportProgress, ArchicadRenderingSession? session, ExportTarget exportTarget = ExportTarget.Eltador)
    {
        var progress = new ProgressReporter(new SynchronizedExportProgress(Task.FromResult(exportProgress), _eventQueue));
        // With no active rendering session the view is parsed from scratch, uncancelled, into a
        // world context of its own.
        var materials = new ViewMaterialCache(TextureParsingSettings.ForRenderer, _materialCollector, progress, session?.CancellationToken ?? CancellationToken.None);
        // The parse returns both the world graph and fresh cache data. The session's export cache
        // is updated with that data afterwards, so later exports can reuse it.
        var (worldGraph, newCachedData) = _geometryParser.ParseCompleteDocument(
            session?.ExportCache ?? new ArchicadExportCache(),
            materials,
            progress,
            session?.CancellationToken ?? CancellationToken.None);

        // Diffing against a null tree lists every model in worldGraph as added. It is only
        // evaluated for the V-Ray target.
        PathedModelDefinition[] GetAddedModels() =>
            new TreeDifferences(null, worldGraph).AddedModels.ToArray();

        session?.ExportCache.UpdateWith(newCachedData);

        return new FlatWorldHandle(new ExportedWorld
        {
            Geometry = worldGraph,
            Materials = new WorldGraphMaterials(materials.ToWorldGraphMaterials()),
            VRaySceneNames = exportTarget == ExportTarget.VRayScene ?
                VRaySceneNameParser.CreateVRaySceneNames(GetAddedModels(), newCachedData) :
                null
            // Format the models for VRay
        }, session?.WorldContext ?? new FlatWorldContext());
    }

    /// <summary>
    /// The document is checked first, so a document access failure is reported before a
    /// deleted-view failure.
    /// </summary>
    public void VerifyAccess()
    {
        Description.Document.VerifyAccess();
        if (_isDeleted)
        {
            throw new ObjectInvalidException(this);
        }
    }

    private class CachedViewData
    {
        public CachedResult<Camera> Camera { get; init; }

        public CachedResult<SunPosition> SunPosition { get; init; }
    }
}
