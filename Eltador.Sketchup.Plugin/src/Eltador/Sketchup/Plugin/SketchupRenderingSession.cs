/*
 * Keeps a live renderer viewport in step with an open SketchUp model. Opening a document registers
 * the session as an observer on the model, its view, entities, definitions, materials, layers,
 * rendering options and shadow info, then runs a full export that seeds the shared world tree and
 * materials collection. Observer callbacks between a transaction's start and its commit, undo or
 * redo collect changes into one pending SketchupTransaction. TriggerDiffUpdate applies that to the
 * world and materials and pushes a new world handle. View, shadow, frame and state callbacks push
 * camera, sun, section-plane and resolution changes straight to the viewport. Most public
 * operations run their SketchUp work through the CAD dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Cad.Assets;
using Eltador.Cad;
using Eltador.Cad.Bim;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Localization;
using Eltador.Sketchup.Plugin.Export;
using Eltador.Sketchup.Plugin.Observers;
using Eltador.Sketchup.Plugin.SceneManagement;
using Eltador.Sketchup.SketchupApi;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.WorldExport;
using GlmSharp;

namespace Eltador.Sketchup.Plugin
{
    /// <summary>
    /// Acts as the rendering session and as every SketchUp observer it registers, so all callbacks
    /// share the same world, materials, pending transaction and cached view state.
    /// </summary>
    public class SketchupRenderingSession : ICadRenderingSession, IModelObserver, IViewObserver,
        IShadowInfoObserver, IToolsObserver, IDefinitionsObserver, IEntitiesObserver, IMaterialsObserver, ILayersObserver,
        IRenderingOptionsObserver, IFrameChangeObserver
    {
        /// <summary>
        /// Runs work that touches SketchUp objects; the public async methods route their model
        /// access through it.
        /// </summary>
        private readonly ICadDispatcher _cadDispatcher;
        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly ISketchupDocuments _documents;
        private readonly ISketchupViews _views;
        private readonly ISynchronizedLiveViewport _liveViewport;
        private readonly ILogger _logger;
        /// <summary>
        /// Geometry tree of the current export; full exports replace it, while diffs, visibility
        /// changes and scatter-proxy updates modify it in place.
        /// </summary>
        private readonly IModifiableWorldTree _world;
        /// <summary>
        /// Materials of the current export, kept alongside the world tree; each pushed world
        /// carries a snapshot of it.
        /// </summary>
        private readonly IModifiableMaterialsCollection _materials;
        private readonly SketchupGeometryParser _geometryParser;
        private readonly ISketchupMaterialParser _materialParser;
        private readonly ISketchupViewParser _viewParser;
        private readonly ISketchupShadowInfoParser _shadowInfoParser;
        private readonly SketchupTransactionExecutor _transactionExecutor;
        private readonly RenderInstancesObserver _renderInstancesObserver;
        private readonly ISketchupExportIdGenerator _exportIdGenerator;
        private readonly AssetModificator _assetModificator;
        private readonly SketchupSectionPlaneParser _sectionPlaneParser;
        private readonly ISketchup _sketchup;
        /// <summary>
        /// Ids of materials seen in OnMaterialAdd, kept so a removal can still be reported by id.
        /// It is cleared on every model switch, so only materials added since then produce removal
        /// entries.
        /// </summary>
        private readonly Dictionary<IMaterial, EntityId> _materialIds = new Dictionary<IMaterial, EntityId>();

        /// <summary>
        /// View the session observes; OnActiveToolChanged moves the view observer when the model's
        /// active view differs from it.
        /// </summary>
        private IView _latestView;
        /// <summary>
        /// Model whose observers are registered; null until the first SwitchToModel, and
        /// OnCurrentRenderingStateChanged ignores changes while it is null.
        /// </summary>
        private IModel _model;
        /// <summary>
        /// Last section plane sent to the viewport, compared in UpdateSectionPlane so unchanged
        /// planes are not resent.
        /// </summary>
        private SectionPlane _latestSectionPlane = new NoSectionPlane();
        /// <summary>
        /// Changes gathered since the last transaction start; null after a commit, abort, empty
        /// transaction or model switch.
        /// </summary>
        private SketchupTransaction _transaction;
        /// <summary>
        /// Context that every world handle sent to the viewport is paired with; a full export
        /// replaces it, and later diffs share it until the next full export.
        /// </summary>
        internal FlatWorldContext WorldContext { get; private set; } = new FlatWorldContext();

        private readonly CancellationToken _cancellationToken;

        private readonly bool _areViewportResolutionEventsWorking;
        private ivec2? _latestViewportResolution;
        /// <summary>
        /// Handle returned by AddObserver, needed to remove the frame-change observer in
        /// UnregisterObservers.
        /// </summary>
        private readonly int _frameChangeObserverId;

        /// <summary>
        /// <see cref="DisableObservers"/>
        /// </summary>
        private bool _observersAreDisabled;

        /// <summary>
        /// Only stores dependencies and subscribes to events; Initialize must be called to register
        /// model observers and export. Close, through UnregisterObservers, removes each of these
        /// subscriptions.
        /// </summary>
        public SketchupRenderingSession(
            ICadDispatcher cadDispatcher,
            CurrentRenderingStateProvider currentRenderingStateProvider,
            ISketchupDocuments documents,
            ISketchupViews views,
            ISynchronizedLiveViewport liveViewport,
            CancellationToken cancellationToken,
            ILogger logger,
            IModifiableWorldTree world,
            IModifiableMaterialsCollection materials,
            SketchupGeometryParser geometryParser,
            SketchupMaterialParser materialParser,
            ISketchupViewParser viewParser,
            ISketchupShadowInfoParser shadowInfoParser,
            SketchupTransactionExecutor transactionExecutor,
            RenderInstancesObserver renderInstancesObserver,
            ISketchupExportIdGenerator exportIdGenerator,
            AssetModificator assetModificator,
            SketchupSectionPlaneParser sectionPlaneParser,
            ISketchup sketchup)
        {
            _cadDispatcher = cadDispatcher;
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _documents = documents;
            _views = views;
            _liveViewport = liveViewport;
            _cancellationToken = cancellationToken;
            _logger = logger;
            _world = world;
            _materials = materials;
            _geometryParser = geometryParser;
            _materialParser = materialParser;
            _viewParser = viewParser;
            _shadowInfoParser = shadowInfoParser;
            _transactionExecutor = transactionExecutor;
            _renderInstancesObserver = renderInstancesObserver;
            _exportIdGenerator = exportIdGenerator;
            _assetModificator = assetModificator;
            _sectionPlaneParser = sectionPlaneParser;
            _sketchup = sketchup;
            _areViewportResolutionEventsWorking = _sketchup.VersionNumber >= 19_20_00_0000;
            _documents.DocumentOpening += OnDocumentOpening;
            _renderInstancesObserver.ObserverAttached += OnRenderInstanceObserverAttached;
            _renderInstancesObserver.RenderInstancesUpdated += OnRenderInstancesUpdated;
            _currentRenderingStateProvider.CurrentStateChanged += OnCurrentRenderingStateChanged;
            _frameChangeObserverId = _sketchup.AddObserver(this);
        }

        /// <summary>
        /// The session becomes the running one: the toolbar's state shows it, and the document is exported
        /// and observed.
        /// </summary>
        public void Initialize(SketchupDocument document)
        {
            // Setting the state raises CurrentStateChanged, but OnCurrentRenderingStateChanged
            // returns early because _model is still null at this point.
            _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with
            {
                IsRunning = true,
                LiveViewport = _liveViewport,
                Session = this
            };
            SwitchToModel(document);
        }

        /// <summary>
        /// Close runs on the dispatcher because it removes observers from SketchUp objects.
        /// </summary>
        public Task StopLiveSyncAsync() => _cadDispatcher.InvokeAsync(Close);

        public Task ExportViewAsync(ICadView view) => SelectViewAsync(view);

        public Task ExportDocumentAsync(ICadDocument document) =>
            _cadDispatcher.InvokeAsync(() => ExecuteFullExport((SketchupDocument)document));

        public Task ExportViewportAsync() => ExecuteFullExportOnActiveDocumentAsync();

        public Task SetCaptureStateAsync(CaptureState captureState) => SetCaptureStateAsync(captureState.IsCapturing);

        public void Close()
        {
            // Resets capture and live-update flags to their defaults so a later session starts
            // from the unrestricted state.
            _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with
            {
                IsRunning = false,
                IsCapturing = false,
                AreLiveUpdatesPossible = true,
                AreLiveUpdatesEnforced = false,
                RenderedDocument = null,
                LiveViewport = null,
                Session = null
            };
            // The world and materials are cleared before observers go away; a later session gets
            // fresh content from its own full export.
            _world.Clear();
            _materials.Clear();
            UnregisterObservers();
        }

        #region ICadRenderingSession

        /// <summary>
        /// Selects the SketchUp scene for the view and rebuilds viewport content from it. Hidden
        /// entities, camera and shadow info are taken only where the page is set to use them,
        /// otherwise left null.
        /// </summary>
        public async Task SelectViewAsync(ICadView view)
        {
            await _cadDispatcher.InvokeAsync(() =>
            {
                var sketchupView = (SketchupView)view;
                sketchupView.VerifyAccess();
                var page = sketchupView.Page;
                // Observers are disabled while the page is selected, so the OnViewChanged and
                // OnFrameChange calls it triggers push nothing; the content built below is sent in
                // one InitializeContext instead.
                using (DisableObservers())
                {
                    SelectPageWithoutAnimation(page);
                }

                var model = page.Model;
                var sectionPlane = GetVisibleSectionPlane(model);
                var world = ApplyHiddenEntitiesAndLayers(page);
                var camera = page.UseCamera ? _viewParser.ParseCamera(page.Camera, model.ActiveView) : null;
                var sunPosition = page.UseShadowInfo ? _shadowInfoParser.ParseSunPosition(model.ShadowInfo) : null;
                // Stored before InitializeContext so later UpdateSectionPlane calls compare
                // against the plane just sent.
                _latestSectionPlane = sectionPlane;
                var context = ViewportContext.CreateFromView(view);
                var content = new ViewContent
                {
                    World = world,
                    Camera = camera,
                    SunPosition = sunPosition,
                    GlobalSectionPlanes = ToGlobalSectionPlanes(sectionPlane)
                };
                _liveViewport.InitializeContext(context, content, true);
            });
        }

        public Task SetReportedViewAsync(ICadView view)
        {
            // It is done bidirectionally and viewports are not part of SketchUp UI
            return Task.FromResult(0);
        }

        /// <summary>
        /// Only flips IsCapturing in the shared state; listeners of CurrentStateChanged react to
        /// it.
        /// </summary>
        public async Task SetCaptureStateAsync(bool isCapturing)
        {
            await _cadDispatcher.InvokeAsync(() =>
            {
                var oldState = _currentRenderingStateProvider.CurrentState;
                _currentRenderingStateProvider.CurrentState = oldState with { IsCapturing = isCapturing };
            });
        }

        public async Task SetLiveUpdatesRestrictionAsync(LiveUpdatesRestriction liveUpdatesRestriction)
        {
            await _cadDispatcher.InvokeAsync(() =>
            {
                var oldState = _currentRenderingStateProvider.CurrentState;
                // Each restriction maps to a fixed pair of flags: None allows live updates,
                // Disabled blocks them, Enforced blocks them while marking them enforced. Any
                // other value leaves the state unchanged.
                switch (liveUpdatesRestriction)
                {
                    case LiveUpdatesRestriction.None:
                        _currentRenderingStateProvider.CurrentState = oldState with { AreLiveUpdatesPossible = true, AreLiveUpdatesEnforced = false };
                        break;
                    case LiveUpdatesRestriction.Disabled:
                        _currentRenderingStateProvider.CurrentState = oldState with { AreLiveUpdatesPossible = false, AreLiveUpdatesEnforced = false };
                        break;
                    case LiveUpdatesRestriction.Enforced:
                        _currentRenderingStateProvider.CurrentState = oldState with { AreLiveUpdatesPossible = false, AreLiveUpdatesEnforced = true };
                        break;
                }
            });
        }

        public async Task OverwriteMaterialAsync(ICadMaterial material, Material data)
        {
            // The check runs before the first await, so in this async method the ArgumentException
            // surfaces through the returned task.
            if (!(material is SketchupMaterial sketchupMaterial))
            {
                throw new ArgumentException("Only SketchupMaterials can be overwritten", nameof(material));
            }

            await _cadDispatcher.InvokeAsync(() =>
            {
                sketchupMaterial.VerifyAccess();
                // The material's export id keys the override, so it replaces whatever entry the
                // full export or a diff stored for that material.
                var exportId = _exportIdGenerator.Export(sketchupMaterial.Material);
                _materials.AddOrUpdate(exportId, new WorldGraphMaterial { MainMaterial = data });
            });
            // Runs after the dispatcher call returns, pushing the whole current world with a fresh
            // materials snapshot so the overridden material reaches the viewport.
            _liveViewport.SetWorld(new FlatWorldHandle(new ExportedWorld
            {
                Geometry = _world.RootInstance,
                Materials = _materials.CreateSnapshot()
            }, WorldContext));
        }

        public async Task<AssetOperationResult[]> ExecuteAssetOperationsAsync(IProgress<int> progress, params ICadAssetOperation[] operations)
        {
            return await _cadDispatcher.InvokeAsync(() =>
            {
                // Works on the rendered document recorded by SwitchToModel, not the active one;
                // the cast expects a SketchupDocument there.
                var document = (SketchupDocument)_currentRenderingStateProvider.CurrentState.RenderedDocument;
                document.VerifyAccess();
                return _assetModificator.ExecuteAssetOperations(document.Model, progress, WorldContext, operations);
            });
        }

        public Task<IBimElement[]> GetAllBimElementsAsync()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IModelObserver

        public void OnActivePathChanged(IModel model)
        {
            var path = model.ActivePath;
        }

        public void OnPreSaveModel(IModel model)
        {
        }

        public void OnPostSaveModel(IModel model)
        {
        }

        /// <summary>
        /// An aborted transaction drops everything collected since OnTransactionStart, so nothing
        /// reaches the world.
        /// </summary>
        public void OnTransactionAbort(IModel model)
        {
            _transaction = null;
        }

        /// <summary>
        /// Commit is the point where collected changes are applied; TriggerDiffUpdate also resets
        /// _transaction.
        /// </summary>
        public void OnTransactionCommit(IModel model)
        {
            TriggerDiffUpdate();
        }

        /// <summary>
        /// An empty transaction has nothing to apply, so the pending changes are discarded.
        /// </summary>
        public void OnTransactionEmpty(IModel model)
        {
            _transaction = null;
        }

        public void OnTransactionRedo(IModel model)
        {
            // Marked as undo/redo so HasData accepts it even when no entity or material callbacks
            // recorded changes.
            GetTransaction().IsUndoRedo = true;
            TriggerDiffUpdate();
        }

        public void OnTransactionStart(IModel model)
        {
            // Starts a fresh change set; anything collected without a start is kept by
            // GetTransaction's lazy creation instead.
            _transaction = new SketchupTransaction();
        }

        public void OnTransactionUndo(IModel model)
        {
            GetTransaction().IsUndoRedo = true;
            TriggerDiffUpdate();
        }

        #endregion

        #region IViewObserver

        public void OnViewChanged(IView view)
        {
            // Skips all updates while a DisableObservers scope is open.
            if (_observersAreDisabled)
            {
                return;
            }

            // Resolution is checked on every view change, independent of camera sync or live
            // updates; UpdateResolution only sends it when it differs.
            UpdateResolution(view);

            var state = _currentRenderingStateProvider.CurrentState;
            if (state.IsCameraSyncEnabled)
            {
                var camera = _viewParser.ParseCamera(view.Camera, view);
                _liveViewport.SetCamera(camera);
            }
            // Section cuts are refreshed here only with live updates on;
            // OnCurrentRenderingStateChanged catches up when they are switched back on.
            if (state.AreLiveUpdatesEnabled)
            {
                UpdateSectionPlane();
            }
        }

        #endregion

        #region IShadowInfoObserver

        public void OnShadowInfoChanged(IShadowInfo shadowInfo, ShadowInfoChangeType type)
        {
            if (_observersAreDisabled)
            {
                return;
            }

            // Only time, date, latitude and longitude changes move the sun; other shadow settings
            // are ignored here.
            switch (type)
            {
                case ShadowInfoChangeType.Time:
                case ShadowInfoChangeType.Date:
                case ShadowInfoChangeType.Latitude:
                case ShadowInfoChangeType.Longitude:
                    var sunPosition = _shadowInfoParser.ParseSunPosition(shadowInfo);
                    _liveViewport.SetSunPosition(sunPosition);
                    break;
            }
        }

        #endregion

        #region RenderInstancesObserver

        /// <summary>
        /// Fills the scatter container with proxies once the render-instance observer attaches.
        /// Single throws unless the root has exactly one sub-instance with the special container
        /// id.
        /// </summary>
        private void OnRenderInstanceObserverAttached(object sender, EventArgs eventArgs)
        {
            var rootDefinition = _world.RootInstance.Definition.SubInstances.Single(x => x.Id == ExportId.SpecialSkatterContainer).Definition;
            var arraySketchupComponents = _geometryParser.ParseSkatteredProxies(_model, _world.CreateOverlayComponentDefinitions(), _cancellationToken);
            // The record copy keeps the container definition and swaps only its sub-instances, and
            // Replace swaps it into the world tree.
            var newRootDefinition = rootDefinition with { SubInstances = arraySketchupComponents };
            _world.Replace(rootDefinition, newRootDefinition);
            _liveViewport.SetWorld(new FlatWorldHandle(new ExportedWorld
            {
                Geometry = _world.RootInstance,
                Materials = _materials.CreateSnapshot()
            }, WorldContext));
        }

        /// <summary>
        /// Refreshes the proxies of one component definition inside the scatter container and
        /// pushes the whole world again.
        /// </summary>
        private void OnRenderInstancesUpdated(object sender, RenderInstancesUpdatedEventArgs e)
        {
            var componentDefinition = e.ComponentDefinition;
            var definitionId = componentDefinition.Id;
            var rootDefinition = _world.RootInstance.Definition.SubInstances.Single(x => x.Id == ExportId.SpecialSkatterContainer).Definition;
            var arraySketchupComponents = _geometryParser.ParseSkatteredProxies(_model, _world.CreateOverlayComponentDefinitions(), componentDefinition, _cancellationToken);
            // Keeps proxies of every other definition and appends the re-parsed ones for this
            // definition, so its old proxies are replaced rather than duplicated.
            var allSketchupComponents = rootDefinition.SubInstances.Where(x => x.Definition.Id != new ExportId(definitionId))
                .Concat(arraySketchupComponents).ToArray();
            var newRootDefinition = rootDefinition with { SubInstances = allSketchupComponents };
            _world.Replace(rootDefinition, newRootDefinition);
            _liveViewport.SetWorld(new FlatWorldHandle(new ExportedWorld
            {
                Geometry = _world.RootInstance,
                Materials = _materials.CreateSnapshot()
            }, WorldContext));
        }

        #endregion

        #region IToolsObserver

        /// <summary>
        /// A tool change is used as the moment to check whether the active view changed; if so the
        /// view observer is moved to the new view and OnViewChanged runs once to push its state.
        /// </summary>
        public void OnActiveToolChanged(int activeToolId, string activeToolName)
        {
            var activeView = _model.ActiveView;
            if (!activeView.Equals(_latestView))
            {
                _latestView.RemoveObserver(this);
                _latestView = activeView;
                activeView.AddObserver(this);
                OnViewChanged(activeView);
            }
        }

        #endregion

        #region IDefinitionsObserver

        public void OnComponentAdded(IComponentDefinition definition)
        {
            // New definitions get an entities observer like those registered in RegisterObservers,
            // so edits inside them are tracked.
            definition.Entities.AddObserver(this);
            // Re-adds the model observer after the new entities observer, keeping it last in the
            // same order RegisterObservers sets up.
            MoveModelObserverToTheEnd(definition.Model);
            GetTransaction().Geometry.AddedEntities
                .Add(new HostedEntity(definition, _model));
        }

        public void OnComponentRemoved()
        {
            // Removed definitions are only flagged, since no definition is passed to this
            // callback.
            GetTransaction().HasRemovedDefinition = true;
        }

        #endregion

        #region IEntitiesObserver

        public void OnElementAdded(IEntities entities, IEntity entity)
        {
            GetTransaction().Geometry.AddedEntities
                .Add(new HostedEntity(entity, entities.Parent));
        }

        /// <summary>
        /// Records the modified entity unless it is an attribute dictionary, then also records its
        /// nearest drawing-element or material ancestor found by GetRealEntity. Material ancestors
        /// go to the material changes instead of the geometry list.
        /// </summary>
        public void OnElementModified(IEntities entities, IEntity entity)
        {
            var list = GetTransaction().Geometry.ModifiedEntities;

            if (!(entity is IAttributeDictionary))
            {
                list.Add(new HostedEntity(entity, entities.Parent));
            }

            var realEntity = GetRealEntity(entity);
            if (!(realEntity is null))
            {
                if (realEntity is IMaterial material)
                {
                    GetTransaction().Materials.ModifiedMaterials.Add(material);
                }
                else
                {
                    list.Add(new HostedEntity(realEntity, entities.Parent));
                }
            }
        }

        public void OnElementRemoved(IEntities entities, EntityId entityId)
        {
            // Only the id and host are kept, since the entity itself is gone.
            GetTransaction().Geometry.RemovedEntityIds.Add(new HostedEntityId(entityId, entities.Parent));
        }

        public void OnEraseEntities(IEntities entities)
        {
        }

        #endregion

        #region IMaterialsObserver

        public void OnMaterialAdd(IMaterial material)
        {
            // Remembers the id so OnMaterialRemove can report it after the material is removed.
            _materialIds[material] = material.Id;
            GetTransaction().Materials.ModifiedMaterials.Add(material);
        }

        public void OnMaterialChange(IMaterial material)
        {
            GetTransaction().Materials.ModifiedMaterials.Add(material);
        }

        /// <summary>
        /// Drops any pending modification for the material and records its id as removed, but only
        /// when OnMaterialAdd saw it since the last model switch.
        /// </summary>
        public void OnMaterialRemove(IMaterial material)
        {
            if (_materialIds.TryGetValue(material, out var id))
            {
                _materialIds.Remove(material);
                var materials = GetTransaction().Materials;
                materials.ModifiedMaterials.Remove(material);
                materials.RemovedMaterialIds.Add(id);
            }
        }

        public void OnMaterialUndoRedo(IMaterial material)
        {
            GetTransaction().Materials.ModifiedMaterials.Add(material);
        }

        public void OnMaterialSetCurrent(IMaterial material)
        {
        }

        #endregion

        #region ILayersObserver

        public void OnCurrentLayerChanged(ILayers layers, ILayer layer)
        {
        }

        /// <summary>
        /// Layer callbacks only flag that layers changed, so a commit carries no per-layer detail.
        /// </summary>
        public void OnLayerAdded(ILayers layers, ILayer layer)
        {
            GetTransaction().Layers.HasChanges = true;
        }

        public void OnLayerChanged(ILayers layers, ILayer layer)
        {
            GetTransaction().Layers.HasChanges = true;
        }

        public void OnLayerRemoved(ILayers layers)
        {
            GetTransaction().Layers.HasChanges = true;
        }

        public void OnRemoveAllLayers(ILayers layers)
        {
        }

        public void OnLayerFolderChanged(ILayers layers, ILayerFolder layerFolder)
        {
            GetTransaction().Layers.HasChanges = true;
        }

        public void OnLayerFolderRemoved(ILayers layers)
        {
            GetTransaction().Layers.HasChanges = true;
        }

        public void OnParentFolderChanged(ILayers layers, ILayer layer)
        {
            GetTransaction().Layers.HasChanges = true;
        }

        #endregion

        #region IRenderingOptionsObserver

        /// <summary>
        /// Display of section cuts is a rendering option, so a change may hide or show the active
        /// plane.
        /// </summary>
        public void OnRenderingOptionsChanged(IRenderingOptions renderingOptions)
        {
            if (_currentRenderingStateProvider.CurrentState.AreLiveUpdatesEnabled)
            {
                UpdateSectionPlane();
            }
        }

        #endregion

        #region IFrameChangeObserver

        /// <summary>
        /// Called during scene transitions. Without an animated transition, scene content and
        /// update both happen at percentDone &gt;= 1. With a transition, say 2 s, the world and
        /// camera are sent at percentDone 0 and the sun and section plane at percentDone &gt;= 1.
        /// </summary>
        public void OnFrameChange(IPage toScene, double percentDone)
        {
            // True when the model hides transitions or the target scene's transition time is 0,
            // meaning the scene switches with no animation.
            var sceneTransition = !_model.Options.PageOptions.ShowTransition || toScene.TransitionTime == 0;
            var haveToUpdate = percentDone >= 1;

            var enforceScene = sceneTransition ? percentDone >= 1 : percentDone == 0;

            // The checks above are computed first, but nothing is sent while observers are
            // disabled, as during SelectViewAsync.
            if (_observersAreDisabled)
            {
                return;
            }

            if (enforceScene || haveToUpdate)
            {
                var context = ViewportContext.CreateFromView(_views.Get(toScene));
                // Parts not computed for this frame stay null in the content passed to
                // InitializeContext.
                IFlatWorldHandle exportedWorld = null;
                Camera camera = null;
                SunPosition sunPosition = null;
                if (enforceScene)
                {
                    exportedWorld = ApplyHiddenEntitiesAndLayers(toScene);
                    if (toScene.UseCamera)
                    {
                        camera = _viewParser.ParseCamera(toScene.Camera, _model.ActiveView);
                    }
                }
                if (haveToUpdate)
                {
                    if (toScene.UseShadowInfo)
                    {
                        sunPosition = _shadowInfoParser.ParseSunPosition(toScene.ShadowInfo);
                    }
                    UpdateSectionPlane();
                }
                var content = new ViewContent
                {
                    World = exportedWorld,
                    Camera = camera,
                    SunPosition = sunPosition
                };
                // Passes false as the last argument, unlike the full export and SelectViewAsync,
                // which pass true.
                _liveViewport.InitializeContext(context, content, false);
            }
        }

        #endregion

        /// <summary>
        /// Full export everything in the model to create an initial world.
        /// <para>
        ///     Use sparingly!
        /// </para>
        /// </summary>
        public Task ExecuteFullExportOnActiveDocumentAsync()
        {
            // Exports whichever document is active now, which may differ from the rendered
            // document.
            return _cadDispatcher.InvokeAsync(() => ExecuteFullExport((SketchupDocument)_documents.ActiveDocument));
        }

        /// <summary>
        /// Reacts to state changes only while a model is registered and the session is running.
        /// </summary>
        private void OnCurrentRenderingStateChanged(object sender, RenderingStateChangedEventArgs e)
        {
            if (_model is null || !e.NewState.IsRunning)
            {
                return;
            }

            // Only a real toggle of camera sync informs the viewport; when sync turns on, the
            // current camera is pushed at once.
            var syncChange = e.OldState.IsCameraSyncEnabled != e.NewState.IsCameraSyncEnabled;
            if (syncChange)
            {
                e.NewState.LiveViewport.SetCameraSyncState(e.NewState.IsCameraSyncEnabled);
                if (e.NewState.IsCameraSyncEnabled)
                {
                    var camera = _viewParser.ParseCamera(_model.ActiveView.Camera, _model.ActiveView);
                    _liveViewport.SetCamera(camera);
                }
            }

            // Section plane updates were skipped while live updates were off, so the plane is
            // resynchronised when they turn on.
            if (!e.OldState.AreLiveUpdatesEnabled && e.NewState.AreLiveUpdatesEnabled)
            {
                UpdateSectionPlane();
            }
        }

        /// <summary>
        /// A newly opening document becomes the rendered one and is fully exported.
        /// </summary>
        private void OnDocumentOpening(object sender, DocumentOpenedEventArgs e)
        {
            SwitchToModel((SketchupDocument)e.Document);
        }

        /// <summary>
        /// Clears per-model state before registering observers on the new model and exporting it.
        /// The previous model's observers are not removed here.
        /// </summary>
        private void SwitchToModel(SketchupDocument document)
        {
            _materialIds.Clear();
            _transaction = null;
            _currentRenderingStateProvider.CurrentState = _currentRenderingStateProvider.CurrentState with { RenderedDocument = document };
            RegisterObservers(document.Model);
            ExecuteFullExport(document);
        }

        /// <summary>
        /// Parses geometry, materials, section plane, camera and sun from the model and sends them
        /// as fresh content. FinishExport runs in the finally block, so the viewport leaves export
        /// mode even when parsing throws or is cancelled.
        /// </summary>
        private void ExecuteFullExport(SketchupDocument document)
        {
            var model = document.Model;
            var exportProgress = _liveViewport.StartExport();

            try
            {
                var world = _geometryParser.ParseCompleteGeometry(model,
                    tuple =>
                    {
                        // Geometry fills the first half of progress with integer arithmetic: 30 of
                        // 60 items gives 30 * 50 / 60 = 25.
                        exportProgress.ReportProgress(new ProgressInfo(tuple.Item1 * 50 / tuple.Item2, Commands.Start_Progress_Geometry_Name));
                    }, true, _cancellationToken);
                var materials = _materialParser.ParseAllMaterialsAndTextures(model, tuple =>
                {
                    // Materials fill the second half: 30 of 60 gives 25 + 50 = 75.
                    exportProgress.ReportProgress(new ProgressInfo(tuple.Item1 * 50 / tuple.Item2 + 50, Commands.Start_Progress_Materials_Name));
                }, _cancellationToken);

                var sectionPlane = GetVisibleSectionPlane(model);

                // A full export starts a new world context; later diffs are taken against this world.
                WorldContext = new FlatWorldContext();
                var exportedWorld = new FlatWorldHandle(new ExportedWorld
                {
                    Geometry = world,
                    Materials = new WorldGraphMaterials(materials)
                }, WorldContext);
                var camera = _viewParser.ParseCamera(model.ActiveView.Camera, model.ActiveView);
                var sunPosition = _shadowInfoParser.ParseSunPosition(model.ShadowInfo);

                // The world and materials are stored only after all parsing succeeded, so a failed
                // export leaves the previous content in place.
                _world.Set(world);
                _materials.Set(materials);
                _latestSectionPlane = sectionPlane;
                var activePage = model.Pages.SelectedPage;
                // Context comes from the selected scene's view when a scene is selected, otherwise
                // from the document.
                var context = activePage != null
                    ? ViewportContext.CreateFromView(_views.Get(activePage))
                    : ViewportContext.CreateFromDocument(document);
                var content = new ViewContent
                {
                    World = exportedWorld,
                    Camera = camera,
                    SunPosition = sunPosition,
                    GlobalSectionPlanes = ToGlobalSectionPlanes(sectionPlane)
                };
                _liveViewport.InitializeContext(context, content, true);
            }
            finally
            {
                _liveViewport.FinishExport();
            }
        }

        /// <summary>
        /// Switches scenes instantly by zeroing the page's transition time; the finally block
        /// restores the old time even if selection throws.
        /// </summary>
        private void SelectPageWithoutAnimation(IPage page)
        {
            var transitionTime = page.TransitionTime;
            try
            {
                page.TransitionTime = 0;
                _model.Pages.SelectedPage = page;
            }
            finally
            {
                page.TransitionTime = transitionTime;
            }
        }

        /// <summary>
        /// Applies the page's hidden entities, layers and layer folders to the shared world tree in
        /// place and returns a handle for it. Returns null when the page uses none of these
        /// settings, leaving the world untouched.
        /// </summary>
        private IFlatWorldHandle ApplyHiddenEntitiesAndLayers(IPage page)
        {
            // Hidden geometry and hidden objects both come from HiddenEntities, each gated by its
            // own page flag.
            var hiddenGeometry = page.UseHiddenGeometry ? page.HiddenEntities : null;
            var hiddenObjects = page.UseHiddenObjects ? page.HiddenEntities : null;
            var hiddenLayers = page.UseHiddenLayers ? page.HiddenLayers : null;
            var hiddenFolders = page.UseHiddenLayers ? page.HiddenLayerFolders : null;
            if (hiddenGeometry != null || hiddenObjects != null || hiddenLayers != null || hiddenFolders != null)
            {
                VisibilityUpdater.SetHiddenEntitiesAndLayers(_world, hiddenGeometry, hiddenObjects, hiddenLayers, hiddenFolders);
                return new FlatWorldHandle(new ExportedWorld
                {
                    Geometry = _world.RootInstance,
                    Materials = _materials.CreateSnapshot()
                }, WorldContext);
            }

            return null;
        }

        /// <summary>
        /// Creates a transaction lazily so changes reported without a preceding OnTransactionStart
        /// are still collected.
        /// </summary>
        private SketchupTransaction GetTransaction()
        {
            if (_transaction is null)
            {
                _transaction = new SketchupTransaction();
            }

            return _transaction;
        }

        /// <summary>
        /// Maps an entity to the element whose change matters: materials map to themselves and
        /// drawing elements to null, because they are recorded directly. Other entities walk up
        /// parents until a drawing element, a material or null is reached.
        /// </summary>
        private IEntity GetRealEntity(IEntity entity)
        {
            if (entity is IMaterial)
            {
                return entity;
            }
            if (entity is IDrawingElement)
            {
                return null;
            }
            do
            {
                entity = entity.Parent;
            } while (!(entity is IDrawingElement) && !(entity is IMaterial) && entity != null);

            return entity;
        }

        /// <summary>
        /// Applies the collected change set to the world and materials and pushes the result. The
        /// section plane is refreshed first, even when no transaction is pending.
        /// </summary>
        private void TriggerDiffUpdate()
        {
            if (_currentRenderingStateProvider.CurrentState.AreLiveUpdatesEnabled)
            {
                UpdateSectionPlane();
            }

            if (_transaction is null)
            {
                _logger.LogDebug("Transaction not started!");
                return;
            }

            // A transaction without recorded changes is discarded so no identical world is pushed.
            if (!HasData(_transaction))
            {
                _transaction = null;
                return;
            }

            // The executor gets the current model through the transaction; geometry is applied
            // before materials, and both are in place before the snapshot below is taken.
            _transaction.Model = _model;
            _transactionExecutor.Execute(_world, _transaction);
            _transactionExecutor.Execute(_materials, _transaction.Materials);
            var exportedWorld = new ExportedWorld { Geometry = _world.RootInstance, Materials = _materials.CreateSnapshot() };
            _liveViewport.SetWorld(new FlatWorldHandle(exportedWorld, WorldContext));
            _transaction = null;
        }

        /// <summary>
        /// Any undo/redo, geometry change, material change or layer flag counts as data; only a
        /// transaction with none of these is empty.
        /// </summary>
        private bool HasData(SketchupTransaction transaction)
        {
            if (transaction.IsUndoRedo)
            {
                return true;
            }

            if (transaction.Geometry.AddedEntities.Any() || transaction.Geometry.ModifiedEntities.Any()
                || transaction.Geometry.RemovedEntityIds.Any())
            {
                return true;
            }

            if (transaction.Materials.ModifiedMaterials.Any() || transaction.Materials.RemovedMaterialIds.Any())
            {
                return true;
            }

            if (transaction.Layers.HasChanges)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hidden section cuts count as no plane, so the renderer clears its cut when display is
        /// turned off.
        /// </summary>
        private SectionPlane GetVisibleSectionPlane(IModel model)
        {
            if (!model.RenderingOptions.DisplaySectionCuts)
            {
                return new NoSectionPlane();
            }

            return _sectionPlaneParser.ParseActiveSectionPlane(model);
        }

        /// <summary>
        /// Sends the visible section plane only when it differs from the last one sent, using the
        /// comparison defined below.
        /// </summary>
        private void UpdateSectionPlane()
        {
            var sectionPlane = GetVisibleSectionPlane(_model);
            if (!Equals(sectionPlane, _latestSectionPlane))
            {
                _latestSectionPlane = sectionPlane;
                _liveViewport.SetGlobalSectionPlanes(ToGlobalSectionPlanes(sectionPlane));
            }
        }

        // ReSharper disable once UnusedMember.Local
        private async Task PollResolutionAsync()
        {
            while (!_cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(1), _cancellationToken);
                    await _cadDispatcher.InvokeAsync(() =>
                    {
                        _cancellationToken.ThrowIfCancellationRequested();
                        UpdateResolution(_model.ActiveView);
                    });
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception e)
                {
                    _logger.LogException(e);
                }
            }
        }

        /// <summary>
        /// Sends the size only when it changed; the nullable cache is null at first, so the first
        /// call always sends.
        /// </summary>
        private void UpdateResolution(IView view)
        {
            var resolution = new ivec2(view.ViewportWidth, view.ViewportHeight);
            if (resolution != _latestViewportResolution)
            {
                _latestViewportResolution = resolution;
                _liveViewport.SetViewportResolution(resolution.x, resolution.y);
            }
        }

        /// <summary>
        /// The renderer takes the global section planes; no plane clears them.
        /// </summary>
        private static GlobalSectionPlanes ToGlobalSectionPlanes(SectionPlane sectionPlane) =>
            (GlobalSectionPlanes)((sectionPlane as ExplicitSectionPlane)?.SectionPlane);

        // ReSharper disable once InconsistentNaming
        private static bool Equals(SectionPlane a, SectionPlane b)
        {
            switch (a)
            {
                case NoSectionPlane _ when b is NoSectionPlane:
                    return true;
                case ExplicitSectionPlane explicitA when b is ExplicitSectionPlane explicitB:
                    return object.Equals(explicitA.SectionPlane, explicitB.SectionPlane);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Stores the model and attaches the session to every source it observes, including each
        /// existing definition's entities. The model observer is added last.
        /// </summary>
        private void RegisterObservers(IModel model)
        {
            _model = model;
            model.AddObserver(this as IToolsObserver);
            model.AddObserver(this as IDefinitionsObserver);
            model.Entities.AddObserver(this);
            model.Materials.AddObserver(this);
            model.Layers.AddObserver(this);
            model.RenderingOptions.AddObserver(this);
            _latestView = model.ActiveView;
            _latestView.AddObserver(this);
            model.ShadowInfo.AddObserver(this);
            foreach (var definition in model.Definitions())
            {
                definition.Entities.AddObserver(this);
            }
            model.AddObserver(this as IModelObserver);
        }

        /// <summary>
        /// Removing and re-adding places the model observer after observers added since
        /// registration.
        /// </summary>
        private void MoveModelObserverToTheEnd(IModel model)
        {
            model.RemoveObserver(this as IModelObserver);
            model.AddObserver(this as IModelObserver);
        }

        /// <summary>
        /// Event subscriptions and the frame observer are always removed; SketchUp observers are
        /// skipped when no model was registered or the model is no longer valid.
        /// </summary>
        private void UnregisterObservers()
        {
            _documents.DocumentOpening -= OnDocumentOpening;
            _renderInstancesObserver.ObserverAttached -= OnRenderInstanceObserverAttached;
            _renderInstancesObserver.RenderInstancesUpdated -= OnRenderInstancesUpdated;
            _currentRenderingStateProvider.CurrentStateChanged -= OnCurrentRenderingStateChanged;
            _sketchup.RemoveObserver(_frameChangeObserverId);

            if (_model is null || !_model.IsValid)
            {
                return;
            }

            _model.RemoveObserver(this as IToolsObserver);
            _model.RemoveObserver(this as IDefinitionsObserver);
            _model.Entities.RemoveObserver(this);
            _model.Materials.RemoveObserver(this);
            _model.Layers.RemoveObserver(this);
            _model.RenderingOptions.RemoveObserver(this);
            // Removes from _latestView, which OnActiveToolChanged keeps pointing at the view that
            // holds the observer.
            _latestView.RemoveObserver(this);
            _model.ShadowInfo.RemoveObserver(this);
            foreach (var definition in _model.Definitions())
            {
                definition.Entities.RemoveObserver(this);
            }
            _model.RemoveObserver(this as IModelObserver);
        }

        /// <summary>
        /// Returns a scope that mutes the view, shadow and frame callbacks until it is disposed.
        /// </summary>
        public IDisposable DisableObservers()
        {
            return new ObserversDisabledScope(this);
        }

        /// <summary>
        /// The flag is a plain bool, not a counter, so disposing any scope re-enables observers,
        /// even when another scope is still open.
        /// </summary>
        private class ObserversDisabledScope : Disposable
        {
            private readonly SketchupRenderingSession _session;

            public ObserversDisabledScope(SketchupRenderingSession session)
            {
                _session = session;
                _session._observersAreDisabled = true;
            }

            protected override void Dispose(bool disposing)
            {
                _session._observersAreDisabled = false;
            }
        }
    }
}
