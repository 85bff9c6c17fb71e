/*
 * Keeps a live rendering viewport in step with the active Archicad document. Initialize publishes
 * a running state, subscribes to rendering-state, project and view events, and runs a full export
 * of materials, geometry, camera and sun. Only after that export does it attach the model and
 * sight observers, and Close clears the state and detaches them. Camera callbacks push camera and
 * sun into the viewport only while camera sync is enabled, and view or project events decide
 * whether the CAD side blocks live updates. A pending update runs a diff update when the active
 * document is the one already rendered, and a full export otherwise. The public methods that read
 * or change model data do their work through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.Assets;
using Eltador.Archicad.Plugin.Bim;
using Eltador.Archicad.Plugin.Documents;
using Eltador.Archicad.Plugin.Export;
using Eltador.Archicad.Plugin.Geometry;
using Eltador.Archicad.Plugin.Materials;
using Eltador.Archicad.Plugin.ViewManagement;
using Eltador.Archicad.Plugin.Views;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Core;
using Eltador.WorldExport;

namespace Eltador.Archicad.Plugin.Rendering;

public partial class ArchicadRenderingSession : ICadRenderingSession
{
    private readonly ILiveViewport _liveViewport;
    private readonly ICadDispatcher _dispatcher;
    /// <summary>
    /// Holds the exported geometry tree together with its GenIdCache. Each geometry parse hands
    /// this cache back to the parser, so a diff update reuses entries that are still in it.
    /// </summary>
    private readonly IArchicadModifiableWorldTree _world;
    /// <summary>
    /// Holds the current material set. ExecuteDiffUpdate takes a snapshot before updating, so
    /// deleted materials can be found by comparing the old snapshot with the new set.
    /// </summary>
    private readonly IModifiableMaterialsCollection _materials;
    private readonly ICadDocuments _documents;
    private readonly IArchicadMaterialCollector _materialCollector;
    private readonly IArchicadGeometryParser _geometryParser;
    private readonly ArchicadCameraParser _cameraParser;
    private readonly ArchicadSunAndLocationParser _sunAndLocationParser;
    private readonly CurrentRenderingStateProvider _renderingStateProvider;
    private readonly IHostApi _hostApi;
    private readonly ILogger _logger;
    private readonly IArchicadViewObserver _viewObserver;
    private readonly IArchicadProjectObserver _projectObserver;
    private readonly AssetModificator _assetModificator;
    private readonly IBimElementReader _bimElementReader;
    
    /// <summary>
    /// Collects the reasons for the next pending update; being a set, a repeated reason is counted
    /// once. ExecuteDiffUpdate reads it to choose a branch, and ExecutePendingUpdate clears it.
    /// </summary>
    private readonly HashSet<ModelChangedReason> _updateReasons = new();
    /// <summary>
    /// Holds the single delegate given to ACWAPI_RegisterModelObserver, so the same instance stays
    /// referenced by the session while it is registered.
    /// </summary>
    private readonly HostApi.OnModelChangedMethod _onModelChangedMethod;

    /// <summary>
    /// While true, the project, view and camera handlers return at once. EnableObservers sets it
    /// back to false.
    /// </summary>
    private bool _observersAreDisabled;
    /// <summary>
    /// Holds the last camera seen from the sight observer, even while sync is off. Repeated equal
    /// cameras are skipped against it, and it is pushed at once when camera sync is turned on.
    /// </summary>
    private CameraInfo _latestCameraInfo;
    /// <summary>
    /// Each camera callback compares its sun option with this value, so a changed option counts as
    /// a sun change even when sunChanged is false.
    /// </summary>
    private API_SunAngleSettings_SunPositionOption _latestSunPosOpt;
    /// <summary>
    /// Set only after a full export succeeds. ExecutePendingUpdate compares it with the active
    /// document to choose a diff update or a full export, and BIM element reads use it.
    /// </summary>
    private ICadDocument _renderedDocument;
    /// <summary>
    /// Cleared together with the update reasons in ExecutePendingUpdate's finally block.
    /// </summary>
    private bool _isUpdatePending;

    public ArchicadRenderingSession(
        ICadDispatcher dispatcher,
        ILiveViewport liveViewport,
        IArchicadModifiableWorldTree world,
        IModifiableMaterialsCollection materials,
        ICadDocuments documents,
        IArchicadMaterialCollector materialCollector,
        IArchicadGeometryParser geometryParser,
        ArchicadCameraParser cameraParser,
        ArchicadSunAndLocationParser sunAndLocationParser,
        CurrentRenderingStateProvider renderingStateProvider,
        IHostApi hostApi,
        ILogger logger,
        IArchicadViewObserver viewObserver,
        IArchicadProjectObserver projectObserver,
        AssetModificator assetModificator,
        IBimElementReader bimElementReader)
    {
        _dispatcher = dispatcher;
        _liveViewport = liveViewport;
        _world = world;
        _documents = documents;
        _materialCollector = materialCollector;
        _materials = materials;
        _geometryParser = geometryParser;
        _cameraParser = cameraParser;
        _sunAndLocationParser = sunAndLocationParser;
        _renderingStateProvider = renderingStateProvider;
        _hostApi = hostApi;
        _logger = logger;
        _viewObserver = viewObserver;
        _projectObserver = projectObserver;
        _assetModificator = assetModificator;
        _bimElementReader = bimElementReader;
        _onModelChangedMethod = OnModelChanged;
    }

    /// <summary>
    /// The order matters: the state is published first, handlers are attached before the export,
    /// and the model and sight observers are registered only once the initial export has run.
    /// </summary>
    public void Initialize(ArchicadDocument document)
    {
        // The provider raises CurrentStateChanged only if this record differs from the current
        // one. This session's handler is not attached yet, so it does not react to its own start
        // state.
        _renderingStateProvider.CurrentState = _renderingStateProvider.CurrentState with
        {
            IsRunning = true,
            AreLiveUpdatesRequested = true,
            AreLiveUpdatesPossible = true,
            AreLiveUpdatesEnforced = false,
            LiveViewport = _liveViewport,
            Session = this
        };
        // Read back after the assignment, because IsCameraSyncEnabled is carried over from the
        // earlier state and is not set here.
        var currentRenderingState = _renderingStateProvider.CurrentState;
        _liveViewport.SetCameraSyncState(currentRenderingState.IsCameraSyncEnabled);
        _liveViewport.SetAreLiveUpdatesRequested(currentRenderingState.AreLiveUpdatesRequested);
        _renderingStateProvider.CurrentStateChanged += OnCurrentRenderingStateChanged;

        _projectObserver.ProjectEventTriggered += OnProjectEvent;
        _viewObserver.ViewEvent += OnViewEvent;

        // ExecuteFullExport logs and swallows exceptions, so the observers below are registered
        // even when the initial export fails.
        ExecuteFullExport(document);

        _hostApi.ACWAPI_RegisterModelObserver(_onModelChangedMethod);
        _hostApi.ACWAPI_AttachModelObserver();

        HostApi.ACWAPI_RegisterSightObserver_Safe(_hostApi, OnCameraChanged);
    }

    public void Close()
    {
        // This assignment happens while the handler is still attached;
        // OnCurrentRenderingStateChanged ignores it because IsRunning is now false.
        _renderingStateProvider.CurrentState = _renderingStateProvider.CurrentState with
        {
            IsRunning = false,
            IsCapturing = false,
            AreLiveUpdatesPossible = true,
            AreLiveUpdatesEnforced = false,
            LiveViewport = null,
            Session = null
        };
        _renderingStateProvider.CurrentStateChanged -= OnCurrentRenderingStateChanged;
        _projectObserver.ProjectEventTriggered -= OnProjectEvent;
        _viewObserver.ViewEvent -= OnViewEvent;

        _hostApi.ACWAPI_UnregisterModelObserver();

        // Passing null instead of a callback takes OnCameraChanged out of the sight observer.
        HostApi.ACWAPI_RegisterSightObserver_Safe(_hostApi, null);
    }

    public Task ExecuteFullExportOnActiveDocumentAsync()
    {
        return _dispatcher.InvokeAsync(() =>
        {
            // The cast throws InvalidCastException if the active document is not an
            // ArchicadDocument; a failure during the export itself is logged inside
            // ExecuteFullExport.
            ExecuteFullExport((ArchicadDocument)_documents.ActiveDocument);
        });
    }

    public async Task SelectViewAsync(ICadView view)
    {
        // Unlike the full export, exceptions here reach the awaiting caller, and _renderedDocument
        // is left unchanged.
        await _dispatcher.InvokeAsync(() =>
        {
            var archicadView = (ArchicadView)view;
            archicadView.VerifyAccess();
            DisableObserversUntilEndOfApiScope();
            archicadView.GoToViewAndReadCamera();

            // StartExport and FinishExport are paired, with FinishExport in the finally block, so
            // the viewport's export is finished even when UpdateViewport throws.
            var exportProgress = _liveViewport.StartExport();
            try
            {
                UpdateViewport(exportProgress, ViewportContext.CreateFromView(view));
            }
            finally
            {
                _liveViewport.FinishExport();
            }
        });
    }

    public Task SetReportedViewAsync(ICadView view)
    {
        // There is no reported view concept in Archicad
        return Task.FromResult(0);
    }

    public Task SetCaptureStateAsync(bool isCapturing)
    {
        // Archicad logic does not depend on the capturing state
        var renderingState = _renderingStateProvider.CurrentState;
        // Only a running session records the capture flag, so a call after Close does not change
        // the cleared state.
        if (renderingState.IsRunning)
            _renderingStateProvider.CurrentState = renderingState with {IsCapturing = isCapturing};

        return Task.FromResult(0);
    }

    public Task SetLiveUpdatesRestrictionAsync(LiveUpdatesRestriction liveUpdatesRestriction)
    {
        // Each case sets both flags; a value outside these three cases leaves the state as it is.
        switch (liveUpdatesRestriction)
        {
            case LiveUpdatesRestriction.RestrictOnly:
                _renderingStateProvider.CurrentState = _renderingStateProvider.CurrentState with
                    { AreLiveUpdatesPossible = false, AreLiveUpdatesEnforced = false };

                break;
            case LiveUpdatesRestriction.ForceRestrict:
                _renderingStateProvider.CurrentState = _renderingStateProvider.CurrentState with
                    { AreLiveUpdatesPossible = false, AreLiveUpdatesEnforced = true };
                break;
            case LiveUpdatesRestriction.NoRestriction:
                _renderingStateProvider.CurrentState = _renderingStateProvider.CurrentState with
                    { AreLiveUpdatesPossible = true, AreLiveUpdatesEnforced = false };
                break;
        }

        return Task.FromResult(0);
    }

    public Task OverwriteMaterialAsync(ICadMaterial material, Material data)
    {
        return _dispatcher.InvokeAsync(
            () =>
            {
                ((ArchicadMaterial)material).Document.VerifyAccess();

                // Add user-defined material
                var materialId = ArchicadMaterial.Identifier.CreateFor(material);
                // Stores the user material under its identifier, replacing any entry with the same
                // id. The cast requires data to be a WorldGraphMaterial.
                _materials.AddOrUpdate(materialId.Id, (WorldGraphMaterial)data);

                // The geometry is not parsed again; the current tree is sent with the updated
                // material snapshot.
                var world = new ExportedWorld
                {
                    Geometry = _world.RootInstance,
                    Materials = _materials.CreateSnapshot()
                };

                _liveViewport.SetWorld(world);
            });
    }

    public async Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(IProgress<int> progress,
        params ICadAssetOperation[] operations)
    {
        return await _dispatcher.InvokeAsync(() => _assetModificator.ExecuteAssetOperations(progress, operations));
    }

    public async Task<IBimElement[]> GetAllBimElementsAsync()
    {
        // Reads elements of the last rendered document; this is null until a full export has
        // succeeded.
        return await _dispatcher.InvokeAsync(() => _bimElementReader.GetBimElements(_world.RootInstance, _renderedDocument));
    }

    /// <summary>
    /// Errors are logged and not rethrown. On failure _renderedDocument keeps its previous value,
    /// so if another document was meant to be rendered, the next pending update sees a mismatch and
    /// tries a full export again.
    /// </summary>
    private void ExecuteFullExport(ArchicadDocument document)
    {
        var progress = _liveViewport.StartExport();
        try
        {
            UpdateViewport(progress, ViewportContext.CreateFromDocument(document));
            _renderedDocument = document;
        }
        catch (Exception e)
        {
            _logger.LogException(e);
        }
        finally
        {
            _liveViewport.FinishExport();
        }
    }

    private void UpdateViewport(IExportProgress exportProgress, ViewportContext viewportContext)
    {
        // The same reporter is shared by material collection and geometry parsing.
        var progress = new ProgressReporter(exportProgress);

        // Export materials
        _materials.Set(_materialCollector.CollectUsedMaterials(progress));

        // Export plugin objects as geometry
        UpdateGeometry(null, progress);

        var world = new ExportedWorld
        {
            Geometry = _world.RootInstance,
            Materials = _materials.CreateSnapshot()
        };
        var content = new ViewContent
        {
            World = world,
            Camera = _cameraParser.GetCurrentCamera(),
            SunPosition = _sunAndLocationParser.GetCurrentSunPosition(),
            SectionPlane = null
        };
        // Unlike SetWorld in diff updates, this sends the context together with camera and sun in
        // a single call.
        _liveViewport.InitializeContext(viewportContext, content, true);
    }

    private void OnCurrentRenderingStateChanged(object _, RenderingStateChangedEventArgs e)
    {
        // Ignore state changes when shutting down
        if (!e.NewState.IsRunning)
            return;
            
        // Only a change in camera sync is acted on; other state changes pass through without
        // effect.
        if (e.OldState.IsCameraSyncEnabled != e.NewState.IsCameraSyncEnabled)
        {
            e.NewState.LiveViewport.SetCameraSyncState(e.NewState.IsCameraSyncEnabled);
            if (e.NewState.IsCameraSyncEnabled)
            {
                // Immediate update, since camera is not updated if sync is disabled
                UpdateCameraInViewport(_latestCameraInfo);
                UpdateSunInViewport();
            }
        }
    }

    private void OnProjectEvent(object _, ProjectEventArgs e)
    {
        // Same guard as the other observer handlers: nothing happens while observers are disabled.
        if (_observersAreDisabled)
            return;

        // Activate/Deactivate live updates based on 3D view state
        if (e.NotifId.HasFlag(API_NotifyEventID.APINotify_ViewActivationChanged))
            UpdateAreLiveUpdatesBlockedByCad();
    }

    private void OnViewEvent(object _, ArchicadViewObserver.ViewEventArgs e)
    {
        if (_observersAreDisabled)
            return;

        switch (e.ViewEvent.NotifId)
        {
            case API_NotifyViewEventID.APINotify_ViewActivate:
                // Activate/Deactivate live updates based on 3D view state
                UpdateAreLiveUpdatesBlockedByCad();
                break;
            case API_NotifyViewEventID.APINotify_Close:
                // Archicad does not notify about camera changes when switching view. 
                // These notifications are only there after attaching the model observer.
                // Changing the view during pinning leads to the first notification being an actual change of view. We get
                // camera changes as usual, but we have to handle switching the view here.

                // Pin tool sets view before sending the notification
                if (_hostApi.ACWAPI_PinSight() == HostApiErrCode.NoError)
                {
                    // This simulates a view change by going through the whole reattach process
                    OnModelChanged(ModelChangedReason.NavigateToProject);
                    _hostApi.ACWAPI_AttachModelObserver();
                }

                // The sight observer is registered again on every close event, whether or not
                // pinning succeeded.
                HostApi.ACWAPI_RegisterSightObserver_Safe(_hostApi, OnCameraChanged);
                break;
        }
    }

    /// <summary>
    /// Sun handling comes first, then camera handling. A callback flagged as a sun change returns
    /// before the camera is compared, so it never replaces _latestCameraInfo.
    /// </summary>
    private void OnCameraChanged(ref CameraInfo camera, bool sunChanged, API_SunAngleSettings_SunPositionOption sunPosOpt)
    {
        if (_observersAreDisabled)
            return;

        // The observer only gets called for 3D views. When the sun dialog is being opened,
        // Archicad sends a sun changed event already without changing view or sun settings.
        // OnProjectEvent can not catch this since the sun dialog is not modal.

        if (sunChanged || sunPosOpt != _latestSunPosOpt)
        {
            if (_renderingStateProvider.CurrentState.IsCameraSyncEnabled)
                UpdateSunInViewport();

            // Stored even while sync is off, so the next comparison uses this option. Turning sync
            // on later pushes the sun from the state handler.
            _latestSunPosOpt = sunPosOpt;
        }

        if (sunChanged)
            return;

        // Repeated callbacks with an equal camera are dropped before parsing.
        if (Equals(_latestCameraInfo, camera))
            return;

        _latestCameraInfo = camera;

        if (_renderingStateProvider.CurrentState.IsCameraSyncEnabled)
            UpdateCameraInViewport(camera);
    }

    private void UpdateSunInViewport()
    {
        var sunPosition = _sunAndLocationParser.GetCurrentSunPosition();
        _liveViewport.SetSunPosition(sunPosition);
    }

    private void UpdateCameraInViewport(CameraInfo camera)
    {
        var cadCamera = _cameraParser.ParseCamera(camera);
        _liveViewport.SetCamera(cadCamera);
    }

    /// <summary>
    /// The 3D check runs first; if it fails or the current database is not 3D, the method returns
    /// before StartExport, so no export is begun.
    /// </summary>
    private void ExecuteDiffUpdate()
    {
        // Check whether current database is 3D, ignore update if it's not
        // Can not block on this once we introduce multiple 3D views
        var getIsDatabase3DErr = _hostApi.ACWAPI_IsCurrentDatabase3D(out var isCurrentDatabase3D);
        if (getIsDatabase3DErr != HostApiErrCode.NoError)
        {
            _logger.LogError($"Could not read current database: {getIsDatabase3DErr}");
            return;
        }
        
        if (!isCurrentDatabase3D)
        {
            _logger.LogInformation("Currently not on 3D database, ignore this update");
            return;
        }
        
        _logger.LogDebug("Perform diff update");

        var progress = _liveViewport.StartExport();
        try
        {
            var progressReporter = new ProgressReporter(progress);
            // Taken before any update. ExportMaterials diffs it against the new set, and the
            // added-material filter is built on it.
            var currentMaterials = _materials.CreateSnapshot();
            var materialsHaveChanged = _updateReasons.Contains(ModelChangedReason.MaterialChanged);

            // Follow only material changed -> Update materials only
            if (materialsHaveChanged && _updateReasons.Count == 1)
            {
                ExportMaterials(progressReporter, currentMaterials);
            }
            else if (materialsHaveChanged)
            {
                // Material changed and something else -> Full material export. Geometry still diff update
                ExportDiffUpdate(progressReporter, null);
            }
            else
            {
                // No material changed -> Export material of newly added geometry only
                var addedMaterialFilterCreator =
                    new AddedMaterialFilterCreator(_world.RootInstance, currentMaterials, _logger);
                ExportDiffUpdate(progressReporter, addedMaterialFilterCreator);
            }

            // One SetWorld call follows each branch.
            SendUpdate();
        }
        finally
        {
            _liveViewport.FinishExport();
        }
    }

    /// <summary>
    /// Both the tree and the cache are replaced with the parser's results; the cache passed in is
    /// whatever the caller supplies.
    /// </summary>
    private void UpdateGeometry(ArchicadGenIdCache currentCache, ProgressReporter progressReporter)
    {
        var (exportedWorld, newGenIdCache) = _geometryParser.ParseCompleteDocument(currentCache, progressReporter);

        _world.Set(exportedWorld);
        _world.GenIdCache = newGenIdCache;
    }

    /// <summary>
    /// Without a filter, the result starts empty, so the collected set replaces all materials. With
    /// a filter, its retained materials are kept and any newly collected entry with the same key
    /// overwrites them.
    /// </summary>
    private void UpdateMaterials(ProgressReporter progressReporter,
        AddedMaterialFilterCreator.AddedMaterialFilter materialFilter = null)
    {
        var newMaterials = _materialCollector.CollectUsedMaterials(progressReporter, materialFilter?.Filter);

        // Merge new materials into old ones retaining materials the filter removed 
        var result = materialFilter?.RetainedMaterials ?? new Dictionary<ExportId, WorldGraphMaterial>();
        foreach (var kvp in newMaterials)
            result[kvp.Key] = kvp.Value;

        _materials.Set(result);
    }

    /// <summary>
    /// Materials are collected before the geometry is parsed. Elements are marked against the old
    /// tree, which still references the deleted ids, and the parse then rebuilds those elements
    /// because their cache entries are gone.
    /// </summary>
    private void ExportMaterials(ProgressReporter progressReporter, WorldGraphMaterials currentMaterials)
    {
        UpdateMaterials(progressReporter);

        var cache = _world.GenIdCache;
        MarkElementsWithDeletedMaterialsAsDirty(cache, currentMaterials);
        UpdateGeometry(cache, progressReporter);
    }

    /// <summary>
    /// Geometry is parsed first, so the filter is built from the new tree and can see newly added
    /// instances.
    /// </summary>
    private void ExportDiffUpdate(ProgressReporter progressReporter,
        AddedMaterialFilterCreator filterCreator)
    {
        UpdateGeometry(_world.GenIdCache, progressReporter);

        var filter = filterCreator?.CreateFilter(_world.RootInstance);
        
        UpdateMaterials(progressReporter, filter);
    }

    private void SendUpdate()
    {
        var world = new ExportedWorld
        {
            Geometry = _world.RootInstance,
            Materials = _materials.CreateSnapshot()
        };

        _liveViewport.SetWorld(world);
    }

    private void MarkElementsWithDeletedMaterialsAsDirty(ArchicadGenIdCache cache, WorldGraphMaterials oldMaterials)
    {
        // The old snapshot is compared with the set that UpdateMaterials has just written.
        var deletedMaterials = GetDeletedMaterials(oldMaterials, _materials.CreateSnapshot());
        foreach (var objectId in GetElementsWithMaterial(_world.RootInstance, deletedMaterials))
            if (objectId.Id is Guid dirtyId)
                cache.Remove(dirtyId);
    }

    private ICollection<ExportId> GetDeletedMaterials(WorldGraphMaterials oldMaterials,
        WorldGraphMaterials newMaterials)
    {
        // This is a key difference, old minus new: old {A, B, C} and new {A, C} give {B}.
        // Materials that were only added do not appear.
        return new HashSet<ExportId>(oldMaterials.Keys.Except(newMaterials.Keys));
    }

    private static ICollection<ExportId> GetElementsWithMaterial(ExportedModelInstance root,
        ICollection<ExportId> materials)
    {
        var result = new List<ExportId>();
        // With no deleted materials, the tree is not walked at all.
        if (!materials.Any())
            return result;

        // A depth-first walk that tests every instance. A parent and its sub-instances can both be
        // added, and one instance is added once even if several of its materials match.
        void LookForMaterialsRecursive(ExportedModelInstance instance)
        {
            if (materials.Contains(instance.FrontMaterial) ||
                materials.Contains(instance.BackMaterial) ||
                MaterialUsedInFaces(instance))
            {
                result.Add(instance.Id);
            }

            foreach (var subInstance in instance.Definition.SubInstances)
                LookForMaterialsRecursive(subInstance);
        }

        bool MaterialUsedInFaces(ExportedModelInstance instance)
        {
            // Only definitions whose content is ExportedGeometry have faces to check; any other
            // content counts as a non-match.
            return instance.Definition.Content is ExportedGeometry geometry &&
                   geometry.Faces.Any(x => materials.Contains(x.MaterialFront) || materials.Contains(x.MaterialBack));
        }

        LookForMaterialsRecursive(root);

        return result;
    }

    private void UpdateAreLiveUpdatesBlockedByCad()
    {
        // Live updates should only be allowed if Archicad currently has an active 3D view. This routine is called
        // when that state changes.

        var getIsDatabase3DErr = _hostApi.ACWAPI_IsCurrentDatabase3D(out var isCurrentDatabase3D);
        if (getIsDatabase3DErr == HostApiErrCode.NoError)
        {
            var isBlocked = !isCurrentDatabase3D;
            _liveViewport.SetAreLiveUpdatesBlockedByCad(isBlocked);
        }
        else
        {
            _logger.LogError($"Could not query 3D view state from Archicad: {getIsDatabase3DErr}");
            // If the state cannot be read, live updates are treated as blocked.
            _liveViewport.SetAreLiveUpdatesBlockedByCad(isBlocked: true);
        }
    }

    private void ExecutePendingUpdate()
    {
        // The finally block clears the pending flag and reasons even when the update throws, so a
        // failed update does not run again with stale reasons.
        try
        {
            // ICadDocument is an interface, so == compares references here.
            if (_documents.ActiveDocument == _renderedDocument)
            {
                ExecuteDiffUpdate();
                return;
            }

            ExecuteFullExport((ArchicadDocument)_documents.ActiveDocument);
        }
        finally
        {
            _isUpdatePending = false;
            _updateReasons.Clear();
        }
    }

    private void EnableObservers()
    {
        _observersAreDisabled = false;
    }
}
