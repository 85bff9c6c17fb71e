using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.Plugin.Assets;
using Eltador.Archicad.Plugin.Bim;
using Eltador.Archicad.Plugin.Documents;
using Eltador.Archicad.Plugin.Materials;
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.Archicad.Plugin.RenderingSync.Geometry;
using Eltador.Archicad.Plugin.Views;
using Eltador.Archicad.Plugin.Views.ViewManagement;
using Eltador.Cad.Assets;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Marshaling;
using Eltador.Threading;
using Eltador.WorldExport;
using Material = Eltador.Cad.Materials.Material;

namespace Eltador.Archicad.Plugin.RenderingSync;

public partial class ArchicadRenderingSession : ICadRenderingSession
{
    /// <summary>
    /// Holds every reason passed to OnModelChanged since the last viewport export;
    /// ExportViewportAsync clears it, and ExecuteDiffUpdate picks its strategy from its contents.
    /// </summary>
    private readonly HashSet<ModelChangedReason> _updateReasons = new();
    private readonly ISynchronizedLiveViewport _liveViewport;
    private readonly ICadDispatcher _dispatcher;
    private readonly IModifiableWorldTree _world;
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
    private readonly IArchicadElementObserver _elementObserver;
    private readonly AssetModificator _assetModificator;
    private readonly IBimElementReader _bimElementReader;
    private readonly CancellationTokenSource _cancellationTokenSource;

    /// <summary>
    /// When set, project, view, element and camera events are ignored entirely and are not queued
    /// for a later update.
    /// </summary>
    private bool _observersAreDisabled;

    /// <summary>
    /// Will be updated via <see cref="OnModelChanged"/> when the Archicad model changes in a relevant way.<br/>
    /// Allows the export to be postponed until options or the document are changed.
    /// </summary>
    private bool _isUpdatePending;

    /// <summary>
    /// Last camera pushed through OnCameraChanged; resent when camera sync is switched back on, so
    /// the viewport catches up on moves made while sync was off.
    /// </summary>
    private CameraInfo _latestCameraInfo;
    private API_SunAngleSettings_SunPositionOption _latestSunPosOpt;
    /// <summary>
    /// The OnModelChanged delegate is kept in a field for the whole session, so a callback
    /// registered with the host keeps pointing at a live delegate.
    /// </summary>
    private readonly HostApi.OnModelChangedMethod _onModelChangedMethod;

    /// <summary>
    /// Both are replaced by a fresh instance on every full export, so do not cache references to
    /// them across exports.
    /// </summary>
    internal FlatWorldContext WorldContext { get; private set; } = new();
    internal ArchicadExportCache ExportCache { get; private set; } = new();
    public CancellationToken CancellationToken { get; }
    private ICadDocument? _renderedDocument;

    /// <summary>
    /// Creates a new <see cref="ArchicadRenderingSession"/>
    /// </summary>
    /// <param name="dispatcher">Dispatcher to prepare Archicad Api calls on main thread.</param>
    /// <param name="world">Mutable world in which to export model to</param>
    /// <param name="documents">Accessor for (non modifiable) information about the Archicad projects. It is not</param>
    /// <param name="materialCollector">Handler for collecting materials.</param>
    /// <param name="geometryParser">Handler for parsing archicad geometry.</param>
    /// <param name="cameraParser">Handler for reading archicad's current camera settings.</param>
    /// <param name="sunAndLocationParser">Handler for reading sun information</param>
    /// <param name="renderingStateProvider">Accessor to observe relevant renderer state.</param>
    /// <param name="hostApi">Accessor to archicad's rendering api function.</param>
    /// <param name="logger">A logging instance.</param>
    /// <param name="viewObserver">Listener instance for Archicad view events.</param>
    /// <param name="projectObserver">Listener instance for Archicad project events.</param>
    /// <param name="elementObserver">Listener instance for Archicad element modifications.</param>
    public ArchicadRenderingSession(ICadDispatcher dispatcher, ISynchronizedLiveViewport liveViewport,
        IModifiableWorldTree world, IModifiableMaterialsCollection materials, ICadDocuments documents,
        IArchicadMaterialCollector materialCollector, IArchicadGeometryParser geometryParser,
        ArchicadCameraParser cameraParser, ArchicadSunAndLocationParser sunAndLocationParser,
        CurrentRenderingStateProvider renderingStateProvider,
        IHostApi hostApi, ILogger logger, IArchicadViewObserver viewObserver, IArchicadProjectObserver projectObserver,
        IArchicadElementObserver elementObserver, AssetModificator assetModificator, IBimElementReader bimElementReader)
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
        _cancellationTokenSource = new CancellationTokenSource();
        CancellationToken = _cancellationTokenSource.Token;
        _hostApi = hostApi;
        _logger = logger;
        _viewObserver = viewObserver;
        _projectObserver = projectObserver;
        _elementObserver = elementObserver;
        _onModelChangedMethod = OnModelChanged;
        _assetModificator = assetModificator;
        _bimElementReader = bimElementReader;
    }

    /// <summary>
    /// Closes the current session and releases associated resources and handlers.
    /// </summary>
    public void Close()
    {
        // The state is reset before the handlers are unsubscribed, so this change still reaches
        // OnCurrentRenderingStateChanged; it returns early because IsRunning is false.
        _renderingStateProvider.CurrentState = _renderingStateProvider.CurrentState with
        {
            IsRunning = false,
            AreLiveUpdatesPossible = true,
            AreLiveUpdatesEnforced = false,
            LiveViewport = null,
            Session = null
        };
        _renderingStateProvider.CurrentStateChanged -= OnCurrentRenderingStateChanged;
        _projectObserver.ProjectEventTriggered -= OnProjectEvent;
        _viewObserver.ViewEvent -= OnViewEvent;
        _elementObserver.ElementChanged -= OnElementChanged;
        _hostApi.ACWAPI_UnregisterModelObserver();
        // Passing null unregisters the sight callback, so camera events stop reaching this
        // session.
        _hostApi.ACWAPI_RegisterSightObserver_Safe(null);
    }

    /// <summary>
    /// Initiates a complete tear down of this <see cref="ArchicadRenderingSession"/>.
    /// </summary>
    /// <remarks>
    /// Cancels running tasks, unsubscribes from handlers, etc.
    /// </remarks>
    public async Task StopLiveSyncAsync()
    {
        // Cancel first so running exports stop, then unhook on the dispatcher thread; the source
        // is disposed only after Close, because Close runs on the dispatcher.
        await _cancellationTokenSource.CancelAsync();
        await _dispatcher.InvokeAsync(Close, DispatchSource.Internal);
        _cancellationTokenSource.Dispose();
    }

    /// <summary>
    /// Triggers an update to the given live viewport, when there are updates pending.
    /// </summary>
    public async Task ExportViewportAsync()
    {
        await _dispatcher.InvokeAndFlushAsync(_liveViewport.EventQueue,
            () =>
            {
                try
                {
                    // If another document is active, the pending update is dropped rather than
                    // applied to the wrong model. The finally block still clears the flags.
                    if (IsActiveDocumentRendered())
                    {
                        ExecuteDiffUpdate(CancellationToken);
                    }
                }
                finally
                {
                    // Cleared even when the diff update throws, so a failing update is not retried
                    // with the same stale reasons.
                    _isUpdatePending = false;
                    _updateReasons.Clear();
                }
            }, DispatchSource.Internal);
    }

    /// <inheritdoc />
    public Task ExportDocumentAsync(ICadDocument document)
    {
        throw new NotSupportedException();
    }

    /// <inheritdoc />
    public async Task ExportViewAsync(ICadView view)
    {
        await _dispatcher.InvokeAndFlushAsync(_liveViewport.EventQueue,
            () =>
            {
                // Views of documents other than the rendered one are ignored without any error.
                if (view.Document is ArchicadDocument archicadDocument && archicadDocument == _renderedDocument)
                {
                    if (_renderingStateProvider.CurrentState.IsCameraSyncEnabled)
                    {
                        // This only moves the host's view; the viewport then follows through the
                        // camera observer, so nothing is sent here when sync is off.
                        _hostApi.ACWAPI_ExecuteViewChange(view.Name);
                    }
                }
            }, DispatchSource.Internal);
    }

    /// <inheritdoc />
    public Task SetReportedViewAsync(ICadView? view)
    {
        return Task.FromResult(0);
    }

    /// <inheritdoc />
    public Task SetCaptureStateAsync(CaptureState captureState)
    {
        return Task.FromResult(0);
    }

    /// <inheritdoc />
    public Task SetLiveUpdatesRestrictionAsync(LiveUpdatesRestriction liveUpdatesRestriction)
    {
        // Values not listed here leave the state unchanged.
        switch (liveUpdatesRestriction)
        {
            case LiveUpdatesRestriction.Disabled:
                _renderingStateProvider.CurrentState = _renderingStateProvider.CurrentState with
                {
                    AreLiveUpdatesPossible = false, AreLiveUpdatesEnforced = false
                };
                break;
            case LiveUpdatesRestriction.Enforced:
                _renderingStateProvider.CurrentState = _renderingStateProvider.CurrentState with
                {
                    AreLiveUpdatesPossible = false, AreLiveUpdatesEnforced = true
                };
                break;
            case LiveUpdatesRestriction.None:
                _renderingStateProvider.CurrentState = _renderingStateProvider.CurrentState with
                {
                    AreLiveUpdatesPossible = true, AreLiveUpdatesEnforced = false
                };
                break;
        }

        return Task.FromResult(0);
    }

    /// <inheritdoc />
    public async Task OverwriteMaterialAsync(ICadMaterial material, Material data)
    {
        await _dispatcher.InvokeAndFlushAsync(_liveViewport.EventQueue,
            () =>
            {
                if (material.Document is ArchicadDocument archicadDocument && archicadDocument == _renderedDocument)
                {
                    // The override is stored first, so the diff update that follows picks it up.
                    _materials.AddOrUpdate(ArchicadMaterial.Identifier.CreateExportId(material), new WorldGraphMaterial { MainMaterial = data });
                    ExecuteDiffUpdate(CancellationToken);
                }
            }, DispatchSource.Internal);
    }

    private void VerifyIfDocumentIsRendered(ICadDocument document)
    {
        if (document != _renderedDocument)
        {
            throw new DocumentNotRenderedException(document);
        }
    }

    /// <inheritdoc />
    /// <exception cref="InvalidOperationException"></exception>
    public async Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(IProgress<int>? progress,
        params ICadAssetOperation[] operations)
    {
        return await _dispatcher.InvokeAndFlushAsync(_liveViewport.EventQueue,
            () =>
            {
                // Throws when no document has been rendered yet or when called from the wrong
                // thread, before any asset is touched.
                _renderedDocument.VerifyAccess();
                return _assetModificator.ExecuteAssetOperations(progress, WorldContext, operations);
            }, DispatchSource.Internal);
    }

    /// <inheritdoc/>
    /// <exception cref="InvalidOperationException"></exception>
    public async Task<IBimElement[]> GetAllBimElementsAsync()
    {
        return await _dispatcher.InvokeAsync(() =>
        {
            _renderedDocument.VerifyAccess();
            return _bimElementReader.GetBimElements(_world.RootInstance, _renderedDocument, WorldContext);
        }, DispatchSource.Internal);
    }

    private void ExecuteFullExport(ArchicadDocument document, ViewMaterialCache viewMaterialCache,
        ProgressReporter progressReporter, CancellationToken cancellationToken)
    {
        try
        {
            // Sync state is applied before the world is built, so the first camera the viewport
            // receives follows the current setting.
            _liveViewport.SetCameraSyncState(_renderingStateProvider.CurrentState.IsCameraSyncEnabled);

            // The context and cache are rebuilt from scratch, so nothing from an earlier document
            // leaks into this one.
            WorldContext = new FlatWorldContext();
            ExportCache = new ArchicadExportCache();
            UpdateViewport(progressReporter, viewMaterialCache,
                ViewportContext.CreateFromDocument(document), cancellationToken);
            // Set only on success; if the export throws, the previous document stays recorded and
            // the exception is only logged.
            _renderedDocument = document;
        }
        catch (Exception exception)
        {
            _logger.LogException(exception);
        }
    }

    #region Export handling

    /// <summary>
    /// Updates the given viewport, by passing along all model contents and materials.
    /// </summary>
    /// <remarks>
    /// Geometry content has to be exported before materials, as the material export might optimize geometry content.
    /// </remarks>
    /// <param name="progressReporter">Progress reporter, to indicate contents state of the export.</param>
    /// <param name="viewMaterialCache">Cache for material usages.</param>
    /// <param name="viewportContext">Context to provide to the renderer regarding the view to export from.</param>
    private void UpdateViewport(ProgressReporter progressReporter, ViewMaterialCache viewMaterialCache,
        ViewportContext viewportContext, CancellationToken cancellationToken)
    {
        // Materials are set before geometry is parsed, because the geometry parser looks materials
        // up in the view cache.
        _materials.Set(viewMaterialCache.ToWorldGraphMaterials());
        // A null cache forces a complete parse and not a diff.
        UpdateGeometry(null, viewMaterialCache, progressReporter, cancellationToken);

        ExportedWorld exportedWorld = new()
        {
            Geometry = _world.RootInstance,
            Materials = _materials.CreateSnapshot()
        };

        ViewContent viewContent = new()
        {
            World = new FlatWorldHandle(exportedWorld, WorldContext),
            Camera = _cameraParser.GetCurrentCamera(),
            SunPosition = _sunAndLocationParser.GetCurrentSunPosition(),
            GlobalSectionPlanes = null
        };
        _liveViewport.InitializeContext(viewportContext, viewContent);
    }
    #endregion

    #region Observers

    private void OnCurrentRenderingStateChanged(object? sender, RenderingStateChangedEventArgs e)
    {
        if (!IsActiveDocumentRendered())
        {
            return;
        }

        // Matches only states where IsRunning is true; a null NewState also returns here.
        if (e is not { NewState.IsRunning: true })
        {
            // Unrelated state change while rendering is not running.
            return;
        }

        if (e.OldState.IsCameraSyncEnabled != e.NewState.IsCameraSyncEnabled)
        {
            _liveViewport.SetCameraSyncState(e.NewState.IsCameraSyncEnabled);
            if (e.NewState.IsCameraSyncEnabled)
            {
                UpdateCameraInViewport(_latestCameraInfo);
                UpdateSunInViewport();
            }
        }
    }

    private void OnProjectEvent(object? sender, ProjectEventArgs e)
    {
        if (_observersAreDisabled)
        {
            return;
        }

        if (!IsActiveDocumentRendered())
        {
            return;
        }

        if (e.NotifId.HasFlag(API_NotifyEventID.ChangeWindow))
        {
            UpdateAreLiveUpdatesBlockedByCad();
        }
    }

    /// <summary>
    /// Event handler for <see cref="IArchicadViewObserver.ViewEvent"/> events.
    /// </summary>
    /// <param name="sender">Unused parameter.</param>
    /// <param name="e">Event to recept.</param>
    private void OnViewEvent(object? sender, ArchicadViewObserver.ViewEventArgs e)
    {
        if (_observersAreDisabled)
        {
            return;
        }

        switch (e.ViewEvent.NotifId)
        {
            case API_NotifyViewEventID.WindowChanged:
                UpdateAreLiveUpdatesBlockedByCad();
                break;
            case API_NotifyViewEventID.NewWindow:
                // The model is marked changed and the model observer attached only once pinning
                // succeeds. The sight observer is registered in every case.
                if (_hostApi.ACWAPI_PinSight() == HostApiErrCode.NoError)
                {
                    OnModelChanged(ModelChangedReason.ModelChanged);
                    _hostApi.ACWAPI_AttachModelObserver();
                }

                _hostApi.ACWAPI_RegisterSightObserver_Safe(OnCameraChanged);
                break;
        }
    }

    /// <summary>
    /// Handler for camera changed events.
    /// </summary>
    /// <param name="camera">Current camera information.</param>
    /// <param name="sunChanged">Indicator, if sun has changed in model.</param>
    /// <param name="sunPosOpt">Sun position option setting.</param>
    private void OnCameraChanged(in CameraInfo camera, Bool sunChanged,
        API_SunAngleSettings_SunPositionOption sunPosOpt)
    {
        if (!IsActiveDocumentRendered())
        {
            return;
        }

        if (_observersAreDisabled)
        {
            return;
        }


        // A new sun position option counts as a sun change even when the host does not flag one.
        // The option is recorded even while sync is off, so that later events are judged against
        // it.
        if (sunChanged || sunPosOpt != _latestSunPosOpt)
        {
            if (_renderingStateProvider.CurrentState.IsCameraSyncEnabled)
            {
                UpdateSunInViewport();
            }

            _latestSunPosOpt = sunPosOpt;
        }

        // Sun-only notifications carry no camera movement, so they stop here and the stored camera
        // stays as it was.
        if (sunChanged)
        {
            return;
        }

        // Repeated events with an unchanged camera are skipped, so the viewport is not flooded
        // with identical cameras.
        if (Equals(_latestCameraInfo, camera))
        {
            return;
        }

        _latestCameraInfo = camera;
        if (_renderingStateProvider.CurrentState.IsCameraSyncEnabled)
        {
            UpdateCameraInViewport(camera);
        }
    }

    /// <summary>
    /// Update the sun information in the live viewport.
    /// </summary>
    private void UpdateSunInViewport()
    {
        var sun = _sunAndLocationParser.GetCurrentSunPosition();
        _liveViewport.SetSunPosition(sun);
    }

    /// <summary>
    /// Updates the camera information in the live viewport.
    /// </summary>
    private void UpdateCameraInViewport(CameraInfo camera)
    {
        var cameraInfo = _cameraParser.ParseCamera(camera);
        _liveViewport.SetCamera(cameraInfo);
    }

    private void OnElementChanged(object? sender, ElementChangedEventArgs args)
    {
        if (_observersAreDisabled)
        {
            return;
        }

        _logger.LogDebug($"Trigger element update for {args.ElementGuid}");
        OnModelChanged(ModelChangedReason.ModelChanged);
    }

    /// <summary>
    /// Executes a fine grained update on the currently known data.
    /// </summary>
    private void ExecuteDiffUpdate(CancellationToken cancellationToken)
    {
        // Ensure we are 3D still. Only ACWAPI_OverwriteCurrentPreview is allowed during 2D mode.
        HostApiErrCode result;
        // Diff updates are allowed only in the 3D database. When the check fails or the view is
        // 2D, the update is dropped without retrying, and the caller still clears the pending
        // flags.
        Bool isIn3D = default;

        result = _hostApi.ACWAPI_IsCurrentDatabase3D(out isIn3D);
        if (result != HostApiErrCode.NoError)
        {
            _logger.LogError($"Could not read current database: {result}");
            return;
        }

        if (!isIn3D)
        {
            _logger.LogInformation("Currently not on 3D database, ignore this update");
            return;
        }

        _logger.LogDebug("Perform diff update");
        using var exportProgress = _liveViewport.StartExport();
        try
        {
            var progressReporter = new ProgressReporter(exportProgress);
            // Taken before any changes, so old and new material sets can be compared to find
            // deleted materials.
            var oldMaterials = _materials.CreateSnapshot();
            ViewMaterialCache viewMaterialCache = new(TextureParsingSettings.ForRenderer,
                _materialCollector, progressReporter,
                CancellationToken);

            var hasMaterialReasonChanged = _updateReasons.Contains(ModelChangedReason.MaterialChanged);

            // Material-only change: the full material set is rebuilt, and elements that used
            // deleted materials are re-parsed.
            if (hasMaterialReasonChanged && _updateReasons.Count == 1)
            {
                ExportMaterials(progressReporter, viewMaterialCache, oldMaterials, cancellationToken);
            }
            else if (hasMaterialReasonChanged)
            {
                // Materials plus other reasons: geometry diff, then an unfiltered collection of
                // all materials.
                ExportDiffUpdate(progressReporter, viewMaterialCache, null, cancellationToken);
            }
            else
            {
                // Model-only change: only materials newly referenced by the updated geometry are
                // collected, and existing ones are kept.
                var filterCreator =
                    new AddedMaterialFilterCreator(_world.RootInstance, oldMaterials, _logger);
                ExportDiffUpdate(progressReporter, viewMaterialCache, filterCreator, cancellationToken);
            }

            SendUpdate();
        }
        finally
        {
            _liveViewport.FinishExport();
        }
    }

    /// <summary>
    /// Updates the geometry of the given viewport.
    /// </summary>
    private void UpdateGeometry(ArchicadExportCache? currentCache, ViewMaterialCache viewMaterialCache,
        ProgressReporter progressReporter, CancellationToken cancellationToken)
    {
        var (exportedInstance, exportCacheResult) =
            _geometryParser.ParseCompleteDocument(currentCache,
                viewMaterialCache, progressReporter, cancellationToken);
        _world.Set(exportedInstance);

        ExportCache = exportCacheResult;
    }

    /// <summary>
    /// Gathers updated information about used materials of the Archicad Model and updates the given viewport.
    /// </summary>
    /// <param name="materialFilter">
    /// Optional filter to be applied while exporting.<br/>
    /// Preferably should be applied at export, preventing the populating the collectiona and having to remove
    /// selected data again.
    /// </param>

    private void UpdateMaterials(ProgressReporter progressReporter, CancellationToken cancellationToken,
        AddedMaterialFilterCreator.AddedMaterialFilter? materialFilter = null)
    {
        IList<(Material Material, ViewMaterialIndex Index)> materials = _materialCollector.CollectViewMaterials(
            TextureParsingSettings.ForRenderer, progressReporter, cancellationToken, materialFilter?.Filter);

        // With a filter, retained materials are the starting set and collected ones overwrite
        // entries with the same ExportId; without a filter, only collected materials remain.
        var materialsToSet = materialFilter?.RetainedMaterials
                             ?? new Dictionary<ExportId, WorldGraphMaterial>();

        foreach (var material in materials)
        {
            materialsToSet[ArchicadMaterial.Identifier.CreateExportId(material.Material)] = new WorldGraphMaterial { MainMaterial = material.Material };
        }

        _materials.Set(materialsToSet);
    }

    /// <summary>
    /// Exports materials in a non-diff way, updating overall instances dependent on these materials.
    /// </summary>
    /// <remarks>
    /// Does not perform a materials-only update, as this could introduce resources to linger for too long,
    /// when materials are constantly reordered during edit. Geometry updates will eliminate those.
    /// </remarks>
    private void ExportMaterials(ProgressReporter progressReporter, ViewMaterialCache viewMaterialCache,
        WorldGraphMaterials currentMaterials, CancellationToken cancellationToken)
    {
        // The new materials must be in place before the deleted set is computed, since
        // MarkElementsWithDeletedMaterialsAsDirty compares against the current snapshot.
        _materials.Set(viewMaterialCache.ToWorldGraphMaterials());
        var currentCache = ExportCache;
        // Removing those elements from the cache forces UpdateGeometry to re-parse them, so no
        // instance keeps pointing at a removed material.
        MarkElementsWithDeletedMaterialsAsDirty(currentCache, currentMaterials);
        UpdateGeometry(currentCache, viewMaterialCache, progressReporter, cancellationToken);
    }

    /// <summary>
    /// Performs diff updates on the viewport.
    /// </summary>
    /// <remarks>
    /// When a geometry change occured, this function can introduce duplicate materials.<br/>
    /// Currently, that tradeoff seems to be beneficial.
    /// </remarks>
    private void ExportDiffUpdate(ProgressReporter progressReporter,
        ViewMaterialCache viewMaterialCache,
        AddedMaterialFilterCreator? filterCreator, CancellationToken cancellationToken)
    {
        // The filter has to be built from the updated tree, so geometry goes first.
        UpdateGeometry(ExportCache, viewMaterialCache, progressReporter, cancellationToken);

        // Create the filter only after model-changed updates.
        var materialFilter = filterCreator?.CreateFilter(_world.RootInstance);
        UpdateMaterials(progressReporter, cancellationToken, materialFilter);
    }

    /// <summary>
    /// Sends an update to the viewport, which has to contain prior parsed content.
    /// </summary>
    private void SendUpdate()
    {
        ExportedWorld exportedWorld = new()
        {
            Geometry = _world.RootInstance,
            Materials = _materials.CreateSnapshot()
        };

        _liveViewport.SetWorld(new FlatWorldHandle(exportedWorld, WorldContext));
    }

    private void MarkElementsWithDeletedMaterialsAsDirty(ArchicadExportCache cache,
        WorldGraphMaterials oldMaterials)
    {
        var deletedMaterials = GetDeletedMaterials(oldMaterials, _materials.CreateSnapshot());
        var impactedElements = GetElementsWithMaterial(_world.RootInstance, deletedMaterials);
        foreach (var impactedElement in impactedElements)
        {
            // Only ids that are Guids are removed; other ids stay cached.
            if (impactedElement.Id is Guid guid)
            {
                cache.Remove(guid);
            }
        }
    }

    private ICollection<ExportId> GetDeletedMaterials(WorldGraphMaterials oldMaterials,
        WorldGraphMaterials newMaterials)
    {
        // For example, old keys {A,B,C} and new keys {B,C,D} give {A}; new keys are not included.
        return new HashSet<ExportId>(oldMaterials.Keys.Except(newMaterials.Keys));
    }

    private static ICollection<ExportId> GetElementsWithMaterial(ExportedModelInstance root,
        ICollection<ExportId> materials)
    {
        var result = new List<ExportId>();
        // With no deleted materials the tree walk is skipped and the result is empty.
        if (materials.Any())
        {
            Iterate(root);
        }

        return result;

        // Recursive walk over all sub-instances, so very deep nesting uses stack depth in
        // proportion to that depth.
        void Iterate(ExportedModelInstance instance)
        {
            if (materials.Contains(instance.FrontMaterial) ||
                materials.Contains(instance.BackMaterial) ||
                HasInstanceFaceMaterial(instance))
            {
                result.Add(instance.Id);
            }

            foreach (var subInstance in instance.Definition.SubInstances)
            {
                Iterate(subInstance);
            }
        }

        bool HasInstanceFaceMaterial(ExportedModelInstance instance)
        {
            if (instance.Definition.Content is ExportedGeometry geometry)
            {
                return geometry.Faces.Any(x =>
                    materials.Contains(x.MaterialFront) ||
                    materials.Contains(x.MaterialBack));
            }

            return false;
        }
    }
    #endregion

    private void UpdateAreLiveUpdatesBlockedByCad()
    {
        Bool isIn3D = default;
        // On failure, live updates are reported as blocked.
        var error = _hostApi.ACWAPI_IsCurrentDatabase3D(out isIn3D);
        if (error == HostApiErrCode.NoError)
        {
            var blocked = !isIn3D;
            _liveViewport.SetAreLiveUpdatesBlockedByCad(blocked);
            return;
        }

        _logger.LogError($"Could not query 3D view state from Archicad: {error}");
        // Clearly errouneous state, just assume we are blocked for stability reasons.
        _liveViewport.SetAreLiveUpdatesBlockedByCad(true);
    }

    /// <summary>
    /// Before the first successful export both sides can be null, and this returns true.
    /// </summary>
    private bool IsActiveDocumentRendered() => _documents.ActiveDocument == _renderedDocument;
}
