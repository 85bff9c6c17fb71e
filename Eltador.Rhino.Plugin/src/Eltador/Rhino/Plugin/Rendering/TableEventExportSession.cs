using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.Materials;
using Eltador.Cad.Rendering;
using Eltador.Cad.Views;
using Eltador.Rhino.Plugin.Documents;
using Eltador.Rhino.Plugin.Materials;
using Eltador.Rhino.Plugin.Views;
using Eltador.WorldExport;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Render;
using ExportedModelInstance = Eltador.Cad.ExportedWorld.ExportedModelInstance;
using ExportedWorld = Eltador.Cad.ExportedWorld.ExportedWorld;
using ExportId = Eltador.Cad.ExportedWorld.ExportId;
using ViewContent = Eltador.Cad.RenderingSync.ViewContent;
using WorldGraphMaterial = Eltador.Cad.ExportedWorld.WorldGraphMaterial;
using WorldGraphMaterials = Eltador.Cad.ExportedWorld.WorldGraphMaterials;
using Loc = Eltador.Localization.Commands;

namespace Eltador.Rhino.Plugin.Rendering
{
    /// <summary>
    /// A export session implementation based on table events.
    /// </summary>
    public partial class TableEventExportSession : Disposable, IExportSession
    {
        /// <summary>
        /// Unique identifier of this export session.
        /// </summary>
        private readonly Guid _id = Guid.NewGuid();

        /// <summary>
        /// The export session world.
        /// </summary>
        private readonly IRhinoModifiableWorldTree _world = new RhinoModifiableWorldTree();

        /// <summary>
        /// Material collection.
        /// </summary>
        private readonly IModifiableMaterialsCollection _materialsCollection = new ModifiableMaterialsCollection();

        /// <summary>
        /// Geometry parser.
        /// </summary>
        private readonly RhinoGeometryParser _geometryParser;

        /// <summary>
        /// Material parser.
        /// </summary>
        private readonly RhinoMaterialParser _materialParser;

        /// <summary>
        /// File finder session factory.
        /// </summary>
        private readonly IFileFinderSessionFactory _fileFinderSessionFactory;

        /// <summary>
        /// Camera parser.
        /// </summary>
        private readonly RhinoCameraParser _cameraParser;

        /// <summary>
        /// Sun parser.
        /// </summary>
        private readonly RhinoSunParser _sunParser;

        /// <summary>
        /// Clipping plane parser.
        /// </summary>
        private readonly RhinoClippingPlaneParser _clippingPlaneParser;

        /// <summary>
        /// Light parser.
        /// </summary>
        private readonly RhinoLightParser _lightParser;

        /// <summary>
        /// The version of Rhino.
        /// </summary>
        private readonly RhinoVersion _version;

        /// <summary>
        /// Cad Dispatcher.
        /// </summary>
        private readonly ICadDispatcher _cadDispatcher;

        /// <summary>
        /// Rhino transaction executor.
        /// </summary>
        private readonly RhinoTransactionExecutor _transactionExecutor;

        /// <summary>
        /// Logger.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Rhino document reference.
        /// </summary>
        private readonly RhinoDoc _rhinoDoc;

        /// <summary>
        /// Current transaction. Null means no open transaction.
        /// </summary>
        private RhinoTransaction _currentTransaction;

        /// <summary>
        /// ID of the currently established clipping plane.
        /// A null value means that no clipping plane is established.
        /// </summary>
        private Guid? _activeClippingPlaneId;

        /// <summary>
        /// Last exported viewport.
        /// </summary>
        private RhinoViewport _lastExportedViewport;

        /// <summary>
        /// Last exported viewport revision.
        /// </summary>
        private uint _lastExportedViewportRevision;

        /// <summary>
        /// Whether this instance is already initialized.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Export session aggregation context.
        /// </summary>
        private AggregationContext _aggregationContext;

        /// <summary>
        /// Currently active world.
        /// </summary>
        private ExportedWorld _currentWorld;

        /// <summary>
        /// Currently active camera.
        /// </summary>
        private Camera _currentCamera;

        /// <summary>
        /// The active section plane.
        /// </summary>
        private SectionPlane _currentSectionPlane;

        /// <summary>
        /// The currently active sun position.
        /// </summary>
        private SunPosition _currentSunPosition;

        /// <summary>
        /// The exported Rhino Document.
        /// </summary>
        public RhinoDocument Document { get; }

        /// <inheritdoc />
        public ViewContent ViewContent => new()
        {
            World = _currentWorld == null ? null : new FlatWorldHandle(_currentWorld, FlatWorldContext),
            Camera = _currentCamera,
            GlobalSectionPlanes = (GlobalSectionPlanes)(_currentSectionPlane as ExplicitSectionPlane)?.SectionPlane,
            SunPosition = _currentSunPosition
        };

        /// <summary>
        /// Event that triggers when the camera gets updated.
        /// Will trigger even for small changes and often.
        /// </summary>
        public event EventHandler<Camera> CameraDiffUpdate;

        /// <summary>
        /// Event that triggers when the exported world gets updated.
        /// Even small changes, like moving a single object can trigger this event.
        /// </summary>
        public event EventHandler<ExportedWorld> ExportedWorldDiffUpdate;

        /// <summary>
        /// Event that triggers when the sun position gets updated.
        /// </summary>
        public event EventHandler<SunPosition> SunPositionDiffUpdate;

        /// <summary>
        /// Event that triggers when the section plane gets updated.
        /// </summary>
        public event EventHandler<SectionPlane> SectionPlaneDiffUpdate;

        /// <summary>
        /// Constructor for export sessions.
        /// </summary>
        /// <param name="document">The Rhino Document.</param>
        /// <param name="geometryParser">The geometry parser.</param>
        /// <param name="materialParser">The material parser.</param>
        /// <param name="fileFinderSessionFactory">The file finder session factory.</param>
        /// <param name="cameraParser">The camera parser.</param>
        /// <param name="sunParser">The sun parser.</param>
        /// <param name="clippingPlaneParser">The clipping plane parser.</param>
        /// <param name="lightParser">The light parser.</param>
        /// <param name="version">The version of Rhino.</param>
        /// <param name="cadDispatcher">The CAD dispatcher.</param>
        /// <param name="transactionExecutor">The transaction executor.</param>
        /// <param name="logger">The logger.</param>
        public TableEventExportSession(
            RhinoDocument document,
            RhinoGeometryParser geometryParser,
            RhinoMaterialParser materialParser,
            IFileFinderSessionFactory fileFinderSessionFactory,
            RhinoCameraParser cameraParser,
            RhinoSunParser sunParser,
            RhinoClippingPlaneParser clippingPlaneParser,
            RhinoLightParser lightParser,
            RhinoVersion version,
            ICadDispatcher cadDispatcher,
            RhinoTransactionExecutor transactionExecutor,
            ILogger logger
        )
        {
            _geometryParser = geometryParser;
            _materialParser = materialParser;
            _fileFinderSessionFactory = fileFinderSessionFactory;
            _cameraParser = cameraParser;
            _sunParser = sunParser;
            _clippingPlaneParser = clippingPlaneParser;
            _lightParser = lightParser;
            _version = version;
            _cadDispatcher = cadDispatcher;
            _transactionExecutor = transactionExecutor;
            _logger = logger;
            Document = document;
            _rhinoDoc = document.Document;
        }

        /// <inheritdoc />
        public void Initialize(ISynchronizedExportProgress exportProgress)
        {
            // Initialize binds document and application events, so a second call would subscribe
            // every handler twice and parse the model again; the flag turns that into an immediate
            // failure instead.
            if (_isInitialized)
            {
                throw new InvalidOperationException(
                    "Initialize can only be executed once per session."
                );
            }

            // The flag is set before any parsing, so an exception later in this method still
            // leaves the session marked as initialized and a retry throws.
            _isInitialized = true;

            _logger.LogInformation($"Initialized {nameof(TableEventExportSession)} {_id}");

            // IMPORTANT: Binding events must happen before parsing the document
            AddEventBindings();

            ProgressCalculator progressCalculator = new ProgressCalculator(_rhinoDoc);

            int numFinishedObjects = 0;
            // Counts finished objects across callbacks; the pre-increment passes 1 for the first
            // finished object, never 0.
            void ProgressObjectStep()
            {
                int progress = progressCalculator.CalculateProgressInObjectsStep(++numFinishedObjects);
                ReportProgress(progress);
            }

            // We are going to parse the entire model -- Initialize document
            ExportedModelInstance geometry = _geometryParser
                                             .ParseDocument(_rhinoDoc, ProgressObjectStep);


            // Texture mappings are parsed after the geometry and stored next to it, so
            // OnTextureMappingEvent can look up the object that uses a modified mapping.
            var textureMappings = _geometryParser.ParseAllTextureMappings(_rhinoDoc);

            int numFinishedMaterials = 0;
            void ProgressMaterialsStep()
            {
                int progress = progressCalculator.CalculateProgressInMaterialsStep(++numFinishedMaterials);
                ReportProgress(progress);
            }

            void ReportProgress(int progress)
            {
                exportProgress.ReportProgress(new ProgressInfo(progress, Loc.Start_Progress_GeometryMaterials_Name));
            }

            // A fresh file finder session is created for this single full material parse.
            Dictionary<ExportId, WorldGraphMaterial> materials = 
                _materialParser.ParseAllMaterials(_rhinoDoc, // We are going to parse all materials -- Initialize document
                                                      _fileFinderSessionFactory.CreateSession(_rhinoDoc),
                                                      ProgressMaterialsStep);

            // Assumes an active view exists while initializing; the camera, section plane and
            // viewport baseline all come from this one viewport.
            RhinoViewport rhinoViewport = _rhinoDoc.Views.ActiveView.ActiveViewport;
            Camera camera = _cameraParser.GetCamera(new ViewportInfo(rhinoViewport),
                                                    _rhinoDoc.ModelUnitSystem
                                                   );
            // A null camera keeps the previous value, which is still null on the first call, so
            // consumers must accept a missing camera.
            _currentCamera = camera ?? _currentCamera;

            SunPosition sunPosition = _sunParser.ParseSun(_rhinoDoc);
            _currentSunPosition = sunPosition ?? _currentSunPosition;

            // The mutable world and material collection are seeded here; later transactions are
            // applied to these as incremental changes rather than reparsing.
            _world.Set(geometry);
            _world.SetTextureMappings(textureMappings);
            _materialsCollection.Set(materials);

            // With several clipping planes on this viewport the last one the document returns
            // wins; the same rule applies in the idle and transaction paths.
            ClippingPlaneObject clippingPlane = GetArbitraryClippingPlane(rhinoViewport);
            SectionPlane sectionPlane = _clippingPlaneParser.ParseClippingPlane(clippingPlane);
            _currentSectionPlane = sectionPlane ?? _currentSectionPlane;

            _currentWorld = new ExportedWorld
            {
                Geometry = geometry,
                Materials = new WorldGraphMaterials(materials)
            };
            // Stays null when no clipping plane clips the viewport, which later code reads as "no
            // clipping plane established".
            _activeClippingPlaneId = clippingPlane?.Id;

            // Recording the viewport and its change counter sets the baseline, so the first idle
            // tick does not resend the camera that was just parsed.
            _lastExportedViewport = rhinoViewport;
            _lastExportedViewportRevision = rhinoViewport.ChangeCounter;
        }

        /// <inheritdoc />
        public void ReplaceMaterial(IRhinoMaterial material, Eltador.Cad.Materials.Material data)
        {
            // Keyed by the render material instance id, so replacing an existing material
            // overwrites its entry instead of adding a duplicate.
            ExportId exportId = new ExportId(new RhinoMaterialId { RenderMaterialId = material.EltadorRenderMaterialInstanceId });
            _materialsCollection.AddOrUpdate(exportId, new WorldGraphMaterial { MainMaterial = data });

            // A new snapshot object is built instead of mutating the current world, so consumers
            // that hold the earlier ViewContent keep a consistent view.
            _currentWorld = new ExportedWorld
            {
                Geometry = _world.RootInstance,
                Materials = _materialsCollection.CreateSnapshot()
            };
        }

        /// <inheritdoc />
        public IDisposable OpenDiffAggregationContext()
        {
            // Only one aggregation context may be open at a time; nested or overlapping batches
            // are rejected rather than merged.
            if (_aggregationContext != null)
            {
                throw new InvalidOperationException("Previous context wasn't completed.");
            }

            _aggregationContext = new AggregationContext(this);
            return _aggregationContext;
        }

        /// <summary>
        /// Apply the batched changes.
        /// </summary>
        private void ApplyBatchChanges()
        {
            // Events that arrived while the context was open are only collected into the
            // transaction; they take effect here when the context is disposed.
            if (_currentTransaction != null)
            {
                ExecuteTransaction(_currentTransaction );
            }

            // Clearing the context last makes the camera, sun and section plane setters raise
            // their diff events again.
            _aggregationContext = null;
        }

        /// <summary>
        /// Adds table event bindings.
        /// </summary>
        private void AddEventBindings()
        {
            RhinoDoc.MaterialTableEvent += OnMaterialTableEvent;
            RhinoDoc.AddRhinoObject += OnAddRhinoObject;
            RhinoDoc.UndeleteRhinoObject += OnAddRhinoObject;
            RhinoDoc.DeleteRhinoObject += OnDeleteRhinoObject;
            RhinoDoc.ModifyObjectAttributes += OnModifyObjectAttributes;
            RhinoDoc.InstanceDefinitionTableEvent += OnInstanceDefinitionTableEvent;
            RhinoDoc.LightTableEvent += OnLightTableEvent;
            RhinoDoc.LayerTableEvent += OnLayerTableEvent;
            // Texture mapping events are subscribed only when the Rhino version reports support;
            // Dispose checks the same flag so subscribe and unsubscribe stay paired.
            if (_version.SupportsTextureMappingEvent)
            {
                RhinoDoc.TextureMappingEvent += OnTextureMappingEvent;
            }

            // Render content events are raised statically, not per document, so these handlers can
            // also see content from other open documents.
            RenderContent.ContentAdded += OnContentAdded;
            RenderContent.ContentChanged += OnContentChanged;
            RenderContent.ContentDeleted += OnContentDeleted;

            Sun.Changed += OnSunChanged;

            // Setup idle event to check for viewport changes (clipping plane, camera)
            RhinoApp.Idle += OnIdle;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Handlers are removed unconditionally, whatever the value of disposing, because
            // static event sources keep this instance alive until unsubscribed.
            _logger.LogInformation($"Disposed {nameof(TableEventExportSession)} {_id}");

            RhinoDoc.MaterialTableEvent -= OnMaterialTableEvent;
            RhinoDoc.AddRhinoObject -= OnAddRhinoObject;
            RhinoDoc.UndeleteRhinoObject -= OnAddRhinoObject;
            RhinoDoc.DeleteRhinoObject -= OnDeleteRhinoObject;
            RhinoDoc.ModifyObjectAttributes -= OnModifyObjectAttributes;
            RhinoDoc.InstanceDefinitionTableEvent -= OnInstanceDefinitionTableEvent;
            RhinoDoc.LightTableEvent -= OnLightTableEvent;
            RhinoDoc.LayerTableEvent -= OnLayerTableEvent;
            if (_version.SupportsTextureMappingEvent)
            {
                RhinoDoc.TextureMappingEvent -= OnTextureMappingEvent;
            }

            RenderContent.ContentAdded -= OnContentAdded;
            RenderContent.ContentChanged -= OnContentChanged;
            RenderContent.ContentDeleted -= OnContentDeleted;

            Sun.Changed -= OnSunChanged;

            RhinoApp.Idle -= OnIdle;
        }

        /// <summary>
        /// Converts the transaction events to world updates that can be synchronized to the renderer.
        /// </summary>
        /// <param name="transaction">The rhino transaction.</param>
        private void ExecuteTransaction(RhinoTransaction transaction)
        {
            // The transaction is detached first so events raised while it is being applied start a
            // new transaction instead of changing this one.
            _currentTransaction = null;

            // Clipping planes are resolved before the transaction executor runs, using the object
            // changes recorded in this same transaction.
            ExecuteClippingPlaneChanges(transaction);

            _transactionExecutor.Execute(transaction, _world, _materialsCollection);
            
            _currentWorld = new ExportedWorld
            {
                Geometry = _world.RootInstance,
                Materials = _materialsCollection.CreateSnapshot()
            };
        }

        /// <summary>
        /// Material table event handler.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnMaterialTableEvent(object sender, MaterialTableEventArgs e)
        {
            // Only modifications matter here, and only when the render material reference changed;
            // other material table changes are ignored.
            if (e.EventType != MaterialTableEventType.Modified)
            {
                return;
            }

            global::Rhino.DocObjects.Material newSettings = _rhinoDoc.Materials.FindIndex(e.Index);
            if (e.OldSettings.RenderMaterialInstanceId != newSettings.RenderMaterialInstanceId)
            {
                // The rendermaterial was swapped.
                RhinoTransaction transaction = GetTransaction();
                // Assigning by material id means repeated swaps within one batch keep only the
                // latest render material.
                transaction.MaterialAssignments[newSettings.Id] = newSettings.RenderMaterial;
            }
        }

        /// <summary>
        /// Add RhinoObject event handler.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnAddRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            RhinoTransaction transaction = GetTransaction();
            RhinoObject rhObj = e.TheObject;
            Guid id = rhObj.Id;
            transaction.Objects.Add(id, rhObj, _logger);
        }

        /// <summary>
        /// Add DeleteRhinoObject event handler
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnDeleteRhinoObject(object sender, RhinoObjectEventArgs e)
        {
            RhinoTransaction transaction = GetTransaction();
            Guid id = e.TheObject.Id;

            transaction.Objects.Delete(id, _logger);
        }

        /// <summary>
        /// Add OnModifyObjectAttributes event handler.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnModifyObjectAttributes(object sender, RhinoModifyObjectAttributesEventArgs e)
        {
            RhinoTransaction transaction = GetTransaction();
            RhinoObject obj = e.RhinoObject;
            Guid id = obj.Id;

            // Attribute changes on lights are tracked as light modifications, not object
            // modifications, so they reach the light part of the transaction.
            if (obj is LightObject light)
            {
                transaction.Lights.Modify(id, light, _logger);
                return;
            }
            
            transaction.Objects.Modify(id, obj, _logger);
        }

        /// <summary>
        /// Add InstanceDefinitionTableEvent event handler
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnInstanceDefinitionTableEvent(object sender, InstanceDefinitionTableEventArgs e)
        {
            RhinoTransaction transaction = GetTransaction();
            InstanceDefinition newDefinition = e.NewState;
            Guid id = newDefinition.Id;

            switch (e.EventType)
            {
                case InstanceDefinitionTableEventType.Added:
                case InstanceDefinitionTableEventType.Undeleted:
                    transaction.Definitions.Add(id, newDefinition, _logger);

                    break;
                case InstanceDefinitionTableEventType.Modified:
                    transaction.Definitions.Modify(id, newDefinition, _logger);

                    break;
                case InstanceDefinitionTableEventType.Deleted:
                    transaction.Definitions.Delete(id, _logger);

                    break;
            }
        }

        /// <summary>
        /// Add LightTableEvent event handler.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnLightTableEvent(object sender, LightTableEventArgs e)
        {
            // rhino physical lights are not supported in the 3D World Export - skip the event
            bool supportedLight = _lightParser.IsSupportedLight(e.NewState.LightGeometry);
            // Unsupported lights are dropped before a transaction is requested, so they never open
            // an empty transaction.
            if (!supportedLight)
            {
                return;
            }

            RhinoTransaction transaction = GetTransaction();
            LightObject newLight = e.NewState;
            Guid id = newLight.Id;

            switch (e.EventType)
            {
                case LightTableEventType.Added:
                case LightTableEventType.Undeleted:
                    transaction.Lights.Add(id, newLight, _logger);

                    break;
                case LightTableEventType.Modified:
                    transaction.Lights.Modify(id, newLight, _logger);

                    break;
                case LightTableEventType.Deleted:
                    transaction.Lights.Delete(id, _logger);

                    break;
            }
        }

        /// <summary>
        /// Add OnLayerTableEvent event handler.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnLayerTableEvent(object sender, LayerTableEventArgs e)
        {
            RhinoTransaction transaction = GetTransaction();
            Layer newLayer = e.NewState;
            Guid id = newLayer.Id;

            switch (e.EventType)
            {
                case LayerTableEventType.Added:
                // Undelete is handled the same as add.
                case LayerTableEventType.Undeleted:
                    transaction.Layers.Add(id, newLayer, _logger);
                    break;
                case LayerTableEventType.Modified:
                    transaction.Layers.Modify(id, newLayer, _logger);
                    break;
                case LayerTableEventType.Deleted:
                    transaction.Layers.Delete(id, _logger);
                    break;
            }
        }

        /// <summary>
        /// Add OnTextureMappingEvent event handler (for textures and mapping changes).
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnTextureMappingEvent(object sender, RhinoDoc.TextureMappingEventArgs e)
        {
            // Only modified mappings are tracked; a mapping that was added or deleted produces no
            // update here.
            if (e.EventType != RhinoDoc.TextureMappingEventType.Modified)
            {
                return;
            }

            var textureId = e.NewMapping.Id;
            // A mapping change is expressed as a modification of the object that uses it, and is
            // skipped if that object is no longer in the document.
            if (_world.TryGetObjectOfTextureMapping(textureId, out Guid objectId))
            {
                var rhinoObject = _rhinoDoc.Objects.Find(objectId);
                if (rhinoObject != null)
                {
                    var transaction = GetTransaction();
                    transaction.Objects.Modify(objectId, rhinoObject, _logger);
                }
            }
        }

        /// <summary>
        /// Render content added.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnContentAdded(object sender, RenderContentEventArgs e)
        {
            // Only top-level render materials are tracked; child content reaches the transaction
            // through OnContentChanged via its top-level parent.
            if (e.Content is RenderMaterial material && e.Content.TopLevel)
            {
                RhinoTransaction transaction = GetTransaction();
                Guid id = material.Id;
                transaction.RenderMaterials.Add(id, material, _logger);
            }
        }

        /// <summary>
        /// Rendercontent changed event handler
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnContentChanged(object sender, RenderContentChangedEventArgs e)
        {
            // A transaction is requested even if the content turns out not to be a material, so a
            // batch can end up with no changes to apply.
            RhinoTransaction transaction = GetTransaction();

            switch (e.Content)
            {
                case RenderMaterial material when e.Content.TopLevel:
                    transaction.RenderMaterials.Modify(material.Id, material, _logger);
                    break;
                // A change to nested content such as a texture is reported as a modification of
                // its owning top-level material.
                case RenderContent content when content.TopLevelParent is RenderMaterial topLevelMaterial:
                    transaction.RenderMaterials.Modify(topLevelMaterial.Id, topLevelMaterial, _logger);
                    break;
            }
        }

        /// <summary>
        /// Rendercontent deleted event handler.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnContentDeleted(object sender, RenderContentEventArgs e)
        {
            if (e.Content is RenderMaterial material && e.Content.TopLevel)
            {
                RhinoTransaction transaction = GetTransaction();
                Guid id = material.Id;
                transaction.RenderMaterials.Delete(id, _logger);
            }
        }

        /// <summary>
        /// OnIdle event handler
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="eventArgs">Event arguments.</param>
        private void OnIdle(object sender, EventArgs eventArgs)
        {
            // Runs on every idle tick, so both checks return early when nothing changed.
            RhinoViewport viewport = _rhinoDoc.Views.ActiveView.ActiveViewport;

            HandleClippingPlanes();
            HandleCameraSync();

            void HandleClippingPlanes()
            {
                // Clipping planes are looked up again only after the active viewport switches;
                // changes within the same viewport arrive through transactions.
                if (_lastExportedViewport.Id == viewport.Id)
                {
                    return;
                }

                // The current clipping plane is kept if it also clips the new viewport; otherwise
                // the last matching plane is used, or none.
                if (!TryFindActiveClippingPlane(viewport))
                {
                    ClippingPlaneObject clippingPlane = GetArbitraryClippingPlane(viewport);
                    SetClippingPlane(clippingPlane);
                }
            }

            void HandleCameraSync()
            {
                // The change counter detects camera edits within the same viewport; a different
                // viewport id forces a resend even when the counters match.
                if (_lastExportedViewport.Id == viewport.Id
                    && _lastExportedViewportRevision == viewport.ChangeCounter)
                {
                    return;
                }

                SetCamera(viewport);
            }
        }

        /// <summary>
        /// Sun changed event handler.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="renderPropertyChangedEvent">Event arguments.</param>
        private void OnSunChanged(object sender, RenderPropertyChangedEvent renderPropertyChangedEvent)
        {
            // The sun state is always refreshed, but the event is held back while a batch is open;
            // nothing re-raises it when the batch closes, so consumers read it from ViewContent.
            _currentSunPosition = _sunParser.ParseSun(_rhinoDoc);
            if (_aggregationContext == null)
            {
                SunPositionDiffUpdate?.Invoke(this, _currentSunPosition);
            }
        }

        /// <summary>
        /// Executes ClippingPlane changes of a given RhinoTransaction.
        /// </summary>
        /// <param name="transaction">The rhino transaction.</param>
        private void ExecuteClippingPlaneChanges(RhinoTransaction transaction)
        {
            RhinoTransactionPart<RhinoObject> objects = transaction.Objects;
            RhinoViewport viewport = _rhinoDoc.Views.ActiveView.ActiveViewport;
            // Priority order: first a modified active plane that still clips the viewport, then
            // the last newly added plane for the viewport, and finally a fallback lookup when the
            // active plane was removed or moved elsewhere.
            if (_activeClippingPlaneId != null
                && objects.TryGetModified(_activeClippingPlaneId.Value, out ClippingPlaneObject updatedCurrentClippingPlane)
                && IsClippingViewport(updatedCurrentClippingPlane, viewport))
            {
                // The current clipping plane was updated, use it as the new active clipping plane.
                SetClippingPlane(updatedCurrentClippingPlane);
                return;
            }

            // When several new planes clip the viewport, the last one added in the batch becomes
            // active.
            ClippingPlaneObject newClippingPlane = objects.NewElements.OfType<ClippingPlaneObject>().LastOrDefault(x => IsClippingViewport(x, viewport));
            if (newClippingPlane != null)
            {
                // A new clipping plane was created, use it as the new active clipping plane.
                SetClippingPlane(newClippingPlane);
                return;
            }

            // If the old clipping plane was deleted or updated to not belong to this viewport anymore, we must retrieve a
            // new clipping plane from the document.
            if (_activeClippingPlaneId != null)
            {
                // A modified active plane that no longer clips this viewport is treated the same
                // as a deleted one.
                if ((objects.TryGetModified(_activeClippingPlaneId.Value, out ClippingPlaneObject updatedClippingObject) && !IsClippingViewport(updatedClippingObject, viewport))
                    || objects.IsDeleted(_activeClippingPlaneId.Value))
                {
                    ClippingPlaneObject activeClippingPlane = GetArbitraryClippingPlane(viewport);
                    SetClippingPlane(activeClippingPlane);
                }
            }
        }

        /// <summary>
        /// Sets the exported active camera.
        /// </summary>
        /// <param name="viewport">The currently active Rhino viewport.</param>
        private void SetCamera(RhinoViewport viewport)
        {
            // The event is suppressed inside a batch, but the camera is still stored, so
            // ViewContent reflects it afterwards.
            _currentCamera = _cameraParser.GetCamera(new ViewportInfo(viewport), _rhinoDoc.ModelUnitSystem);
            if (_aggregationContext == null)
            {
                CameraDiffUpdate?.Invoke(this, _currentCamera);
            }

            // The baseline is updated even while a batch is open, so the idle check does not fire
            // again for the same change.
            _lastExportedViewport = viewport;
            _lastExportedViewportRevision = viewport.ChangeCounter;
        }

        /// <summary>
        /// Sets the exported clipping plane.
        /// </summary>
        /// <param name="clippingPlane">The Rhino clipping plane.</param>
        private void SetClippingPlane(ClippingPlaneObject clippingPlane)
        {
            // A null clipping plane is passed on to the parser and sets the id to null, which
            // clears the established plane.
            _currentSectionPlane = _clippingPlaneParser.ParseClippingPlane(clippingPlane);

            if (_aggregationContext == null)
            {
                SectionPlaneDiffUpdate?.Invoke(this, _currentSectionPlane);
            }

            _activeClippingPlaneId = clippingPlane?.Id;
        }

        /// <summary>
        /// Tries to find the active clipping plane.
        /// </summary>
        /// <param name="viewport">The currently active Rhino viewport.</param>
        /// <returns><c>true</c> if an active clipping plane was found, <c>false</c> otherwise.</returns>
        private bool TryFindActiveClippingPlane(RhinoViewport viewport)
        {
            if (_activeClippingPlaneId == null)
            {
                return false;
            }

            // A direct cast, so a different object type under this id would throw; a missing
            // object returns false.
            ClippingPlaneObject clippingPlane = (ClippingPlaneObject)_rhinoDoc.Objects.FindId(_activeClippingPlaneId.Value);
            return clippingPlane != null && IsClippingViewport(clippingPlane, viewport);
        }

        /// <summary>
        /// Gets an arbitrary clipping plane.
        /// </summary>
        /// <param name="viewport">The currently active Rhino viewport.</param>
        /// <returns>An arbitrary <see cref="ClippingPlaneObject"/>.</returns>
        private ClippingPlaneObject GetArbitraryClippingPlane(RhinoViewport viewport)
        {
             // The last matching plane in document order wins, which keeps the fallback choice
             // consistent across all call sites.
             return _rhinoDoc.Objects
                             .FindByObjectType(ObjectType.ClipPlane)
                             .Cast<ClippingPlaneObject>()
                             .LastOrDefault(x => IsClippingViewport(x, viewport));
        }

        /// <summary>
        /// Checks whether the clipping plane belongs to the given viewport.
        /// </summary>
        /// <param name="clippingPlane">The clipping plane to be tested.</param>
        /// <param name="viewport">The viewport.</param>
        /// <returns><c>true</c> if the clipping plane belongs to the viewport, <c>false</c> otherwise.</returns>
        private static bool IsClippingViewport(ClippingPlaneObject clippingPlane, RhinoViewport viewport)
            => clippingPlane.ClippingPlaneGeometry.ViewportIds().Contains(viewport.Id);

        /// <summary>
        /// Export session aggregation context. Aggregates diff updates until the context is disposed.
        /// </summary>
        private class AggregationContext : Disposable
        {
            /// <summary>
            /// The export session.
            /// </summary>
            private readonly TableEventExportSession _exportSession;

            /// <summary>
            /// Constructor for the aggregation context.
            /// </summary>
            /// <param name="exportSession">The export session.</param>
            public AggregationContext(TableEventExportSession exportSession)
            {
                _exportSession = exportSession;
            }

            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
                // Disposing the context is what flushes the batch; if it is never disposed, later
                // OpenDiffAggregationContext calls keep throwing.
                _exportSession.ApplyBatchChanges();
            }
        }
    }
}
