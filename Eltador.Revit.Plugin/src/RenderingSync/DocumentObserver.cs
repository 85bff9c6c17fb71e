/*
 * Keeps a live rendering viewport in step with one Revit 3D view by turning document events into
 * RevitTransaction diffs and replaying them through the transaction executor. StartAtView must run
 * first: it stores the view, viewport and long-term token, does a full export and initializes the
 * viewport, and until it has set a view IsDocumentChangeRelevant rejects every event. Each
 * DocumentChanged event builds a transaction, folds design option, sun/location and current-view
 * changes into it and merges it into the single pending transaction. ExecuteDiffTransaction diffs
 * the stored world tree and materials against the document, writes the result back into those
 * shared stores and clears the pending state. Material edits can be pushed to the viewport ahead
 * of the diff and are remembered so that diff skips them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Eltador.Revit.Plugin.Materials;
using Eltador.Revit.Plugin.Views;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Localization;
using Eltador.Threading;
using Eltador.UnitConversion;
using Eltador.WorldExport;
using GlmSharp;
using ExportedWorld = Eltador.Cad.ExportedWorld;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public partial class DocumentObserver : IDocumentObserver
    {
        private readonly UIControlledApplication _controlledApplication;
        private readonly ICadDispatcher _dispatcher;
        private readonly DocumentChangeIgnorer _documentChangeIgnorer;
        private readonly SunAndLocationParser _sunAndLocationParser;
        private readonly IRevitModifiableWorldTree _modifiableWorldTree;
        private readonly IModifiableMaterialsCollection _modifiableMaterialsCollection;
        private readonly IRevitTransactionExecutor _transactionExecutor;
        private readonly UIApplication _application;
        private readonly RevitViews _views;
        private readonly DesignOptionsDifferenceCalculator _designOptionsDifferenceCalculator;
        private readonly ViewDifferenceCalculator _viewDifferenceCalculator;
        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly IMaterialSourceSelector _materialSourceSelector;
        private readonly GraphicsOverrideParser _graphicsOverrideParser;
        private readonly ILogger _logger;
        /// <summary>
        /// Changes not yet applied to the viewport, or null when none are pending;
        /// AddToCurrentTransaction merges into it and ExecuteDiffTransaction consumes it and resets
        /// it to null.
        /// </summary>
        private RevitTransaction _currentTransaction;
        
        private TaskCompletionSource<object> _transactionFinishedCompletionSource;
        /// <summary>
        /// Ids of materials already refreshed by the early material update; they are removed from
        /// the next diff's modified set, and the set is cleared after each diff, on rollback and in
        /// StartAtView.
        /// </summary>
        private readonly HashSet<ElementId> _alreadyUpdatedMaterialIds;
        private RevitView _currentRevitView;
        private bool _executeTriggered;
        /// <summary>
        /// Read from the provider on every use, so a change of rendering state takes effect on the
        /// next event without any caching here.
        /// </summary>
        private bool AreLiveUpdatesEnabled => _currentRenderingStateProvider.CurrentState.AreLiveUpdatesEnabled;
        /// <summary>
        /// Active design option as last seen; HandleDesignOptionChange compares it by id with the
        /// current one to detect a switch.
        /// </summary>
        private DesignOption _selectedDesignOption;
        /// <summary>
        /// Paired with the world in every FlatWorldHandle sent to the viewport; a new instance is
        /// created after full exports, while diffs without NeedsFullExport and early material
        /// updates keep the existing one.
        /// </summary>
        public FlatWorldContext WorldContext { get; private set; }
        private ISynchronizedLiveViewport _viewport;
        /// <summary>
        /// Long-term token from StartAtView; once cancelled, IsDocumentChangeRelevant drops every
        /// later event, and it is also passed to diff and sync exports.
        /// </summary>
        private CancellationToken _cancellationToken;

        public event EventHandler<TransactionQueuedEventArgs> TransactionQueued;

        /// <summary>
        /// Subscribes to Revit events immediately, but the handlers do nothing until StartAtView
        /// sets a valid view.
        /// </summary>
        public DocumentObserver(
            UIControlledApplication controlledApplication,
            ICadDispatcher dispatcher,
            DocumentChangeIgnorer documentChangeIgnorer,
            SunAndLocationParser sunAndLocationParser,
            IRevitModifiableWorldTree modifiableWorldTree,
            IModifiableMaterialsCollection modifiableMaterialsCollection,
            IRevitTransactionExecutor transactionExecutor,
            UIApplication application,
            RevitViews views,
            DesignOptionsDifferenceCalculator designOptionsDifferenceCalculator,
            ViewDifferenceCalculator viewDifferenceCalculator,
            CurrentRenderingStateProvider currentRenderingStateProvider,
            IMaterialSourceSelector materialSourceSelector,
            GraphicsOverrideParser graphicsOverrideParser,
            ILogger logger)
        {
            _controlledApplication = controlledApplication;
            _dispatcher = dispatcher;
            _documentChangeIgnorer = documentChangeIgnorer;
            _sunAndLocationParser = sunAndLocationParser;
            _modifiableWorldTree = modifiableWorldTree;
            _modifiableMaterialsCollection = modifiableMaterialsCollection;
            _transactionExecutor = transactionExecutor;
            _application = application;
            _logger = logger;
            _views = views;
            _designOptionsDifferenceCalculator = designOptionsDifferenceCalculator;
            _viewDifferenceCalculator = viewDifferenceCalculator;
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _materialSourceSelector = materialSourceSelector;
            _graphicsOverrideParser = graphicsOverrideParser;
            _alreadyUpdatedMaterialIds = new HashSet<ElementId>();
            BindToEvents();
        }

        private void BindToEvents()
        {
            _controlledApplication.ControlledApplication.DocumentChanged += OnDocumentChanged;
            // Synchronizing with central and reloading the latest version both end in
            // OnDocumentWorksharingSync, which runs a full rather than a diff update.
            _controlledApplication.ControlledApplication.DocumentSynchronizedWithCentral +=
                (sender, args) => OnDocumentWorksharingSync(args.Document, args.Status);
            RevitMultiVersion.SubscribeDocumentReloadedLatest(
                _controlledApplication.ControlledApplication,
                (sender, args) => OnDocumentWorksharingSync(args.Document, args.Status));
            // When live updates are switched on while changes have accumulated, the pending
            // transaction is applied at once instead of waiting for the next document event.
            _currentRenderingStateProvider.CurrentStateChanged += (sender, args) =>
            {
                if (args.AreLiveUpdatesEnabled && _currentTransaction != null)
                {
                    ExecuteLiveUpdate();
                }
            };
        }

        /// <summary>
        /// Replaces the world tree, decals and materials with a complete export, then clears the
        /// graphics-override caches so nothing computed for the previous world is reused. Overrides
        /// are taken from _currentRevitView, which every caller has already set to the exported
        /// view.
        /// </summary>
        private ExportedWorld.ExportedWorld ExecuteFullUpdate(
            View3D view, ISynchronizedExportProgress exportProgress, CancellationToken cancellationToken)
        {
            var exportResult =
                _transactionExecutor.ExecuteFullUpdate(view, exportProgress, cancellationToken);

            _modifiableWorldTree.Set(exportResult.Geometry);
            _modifiableWorldTree.Decals = exportResult.Decals;
            _modifiableMaterialsCollection.Set(exportResult.Materials);

            _graphicsOverrideParser.ClearCaches();
            return _graphicsOverrideParser.ProcessGraphicsOverrides(_currentRevitView.View3D, exportResult);
        }

        private void ExecuteLiveUpdate()
        {
            // The finally block guarantees FinishExport pairs with StartExport even when the diff
            // or SetWorld throws.
            using (var exportProgress = _viewport.StartExport())
            {
                try
                {
                    var exportedWorld = ExecuteDiffTransaction(exportProgress);
                    _viewport.SetWorld(new FlatWorldHandle(exportedWorld, WorldContext));
                }
                finally
                {
                    _viewport.FinishExport();
                }
            }
        }

        /// <summary>
        /// Rebuilds the viewport world from the stored tree and a materials snapshot without
        /// reading the Revit document. The override caches are kept while overrides are enabled and
        /// dropped when they are not.
        /// </summary>
        public void ExportCurrentWorld()
        {
            var world = new ExportedWorld.ExportedWorld
            {
                Geometry = _modifiableWorldTree.RootInstance,
                Materials = _modifiableMaterialsCollection.CreateSnapshot(),
            };
            if (!_currentRenderingStateProvider.CurrentState.AreGraphicsOverridesEnabled)
            {
                _graphicsOverrideParser.ClearCaches();
            }
            world = _graphicsOverrideParser.ProcessGraphicsOverrides(_currentRevitView.View3D, world);

            _viewport.SetWorld(new FlatWorldHandle(world, WorldContext));
        }

        private ExportedWorld.ExportedWorld ExecuteDiffTransaction(
            ISynchronizedExportProgress exportProgress)
        {
            // Materials already pushed by the early update are taken out of the pending set here,
            // so the executor does not export them again.
            _currentTransaction.ModifiedElementIds.ExceptWith(_alreadyUpdatedMaterialIds);

            // The current stores are captured before the executor runs so it can work out the new
            // world as a difference against them.
            var oldWorld = new RevitExportedWorld
            {
                Geometry = _modifiableWorldTree.RootInstance,
                Decals = _modifiableWorldTree.Decals,
                Materials = _modifiableMaterialsCollection.CreateSnapshot(),
            };

            var newWorld =
                _transactionExecutor.ExecuteDiffTransaction(
                    _currentRevitView.View3D, _currentTransaction, oldWorld, exportProgress, _cancellationToken);

            // A full export invalidates the old context, so a fresh one pairs with the rebuilt
            // world.
            if (_currentTransaction.NeedsFullExport)
            {
                WorldContext = new FlatWorldContext();
            }

            _modifiableWorldTree.Set(newWorld.Geometry);
            _modifiableWorldTree.Decals = newWorld.Decals;
            _modifiableMaterialsCollection.Set(newWorld.Materials);

            // Only after the results are stored is the pending state reset, so the next event
            // starts a new transaction and no material id is still being skipped.
            _currentTransaction = null;
            _alreadyUpdatedMaterialIds.Clear();
            return _graphicsOverrideParser.ProcessGraphicsOverrides(_currentRevitView.View3D, newWorld);
        }

        /// <summary>
        /// Handles each document event: filters irrelevant ones, drops the early-update record on
        /// rollback, builds the transaction, adjusts it for design options, sun/location and the
        /// current view, merges it into the pending transaction and, if live updates are on,
        /// applies it.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs documentChangedEventArgs)
        {
            Document doc = documentChangedEventArgs.GetDocument();
            if (!IsDocumentChangeRelevant(doc))
            {
                return;
            }

            bool ShouldExecuteDirectly()
            {
                if (documentChangedEventArgs.Operation != UndoOperation.TransactionCommitted)
                {
                    return false;
                }

                RevitMultiVersion.IsInRaytraceMode(_application);
                return false;
            }

            // Finds materials modified directly or whose appearance asset was modified (a join on
            // AppearanceAssetId), refreshes each in the materials collection, records its id and
            // sends the updated world to the viewport before the diff runs.
            void ExecuteEarlyMaterialUpdates()
            {
                ICollection<ElementId> modifiedAppearanceIds =
                    documentChangedEventArgs.GetModifiedElementIds(new ElementClassFilter(typeof(AppearanceAssetElement)));
                // find material referencing modified asset
                IEnumerable<ElementId> assetReferencingMaterialIds = new FilteredElementCollector(doc)
                    .OfClass(typeof(Material))
                    .Cast<Material>()
                    .Join(
                        modifiedAppearanceIds,
                        m => m.AppearanceAssetId,
                        assetId => assetId,
                        (m, _) => m.Id);

                // also include modified materials
                IEnumerable<ElementId> updatedMaterialIds = documentChangedEventArgs
                    .GetModifiedElementIds(new ElementClassFilter(typeof(Material)))
                    .Union(assetReferencingMaterialIds);

                if (!updatedMaterialIds.Any())
                {
                    // If there are no updated materials, everything else will be handled on the UI thread
                    return;
                }

                foreach (ElementId materialId in updatedMaterialIds)
                {
                    var material = (Material)doc.GetElement(materialId);
                    // Passing a null MaterialNode builds the material from the Revit element
                    // alone.
                    var updatedMaterial = _materialSourceSelector.GetMaterialForWorld(material, (MaterialNode)null);
                    _modifiableMaterialsCollection.AddOrUpdate(new ExportedWorld.ExportId(materialId), updatedMaterial);
                    _alreadyUpdatedMaterialIds.Add(materialId);
                }

                var exportedWorld = new ExportedWorld.ExportedWorld
                {
                    Geometry = _modifiableWorldTree.RootInstance,
                    Materials = _modifiableMaterialsCollection.CreateSnapshot(),
                };
                exportedWorld = _graphicsOverrideParser.ProcessGraphicsOverrides(_currentRevitView.View3D, exportedWorld);

                _viewport.SetWorld(new FlatWorldHandle(exportedWorld, WorldContext));
            }

            // A rollback undoes the changes whose materials were pushed early, so the record is
            // dropped and later diffs no longer skip those materials.
            UndoOperation operation = documentChangedEventArgs.Operation;
            if (operation == UndoOperation.TransactionRolledBack || operation == UndoOperation.TransactionGroupRolledBack)
            {
                _alreadyUpdatedMaterialIds.Clear();
            }

            RevitTransaction transaction = CreateTransaction(documentChangedEventArgs);


            // Design options are read separately because CreateTransaction's modified set uses an
            // inverted filter that leaves DesignOption elements out.
            var modifiedDesignOptionIds =
                documentChangedEventArgs.GetModifiedElementIds(new ElementClassFilter(typeof(DesignOption)));
            HandleDesignOptionChange(transaction, modifiedDesignOptionIds, _currentRevitView.View3D);
            // This step removes sun and location elements from the modified set, so they reach the
            // viewport as a sun position and not through the executor.
            HandleSunAndPositionSettings(transaction.ModifiedElementIds);
            HandleCurrentView(transaction);
            // An undo that produced no element changes still marks the transaction for a
            // linked-project check.
            if (transaction.IsEmpty && documentChangedEventArgs.Operation == UndoOperation.TransactionUndone)
            {
                transaction.NeedsLinkedProjectCheck = true;
            }

            // With live updates off, changes only accumulate here until live updates are turned on
            // or a view switch executes them.
            AddToCurrentTransaction(transaction);

            // if live updates are enabled and the user didn't modify the document
            // in the UI, we get the event delivered here so we can update the viewer
            // On the document change event we still are on the Revit UI thread, all database accesses need to happen here.
            if (AreLiveUpdatesEnabled)
            {
                
                if (ShouldExecuteDirectly())
                {
                    ExecuteLiveUpdate();
                }
                else
                {
                    ExecuteEarlyMaterialUpdates();
                    TriggerTransactionExecution();
                }
            }
        }
        /// <summary>
        /// A change to the observed view element itself cannot be diffed element by element, so it
        /// forces a full export.
        /// </summary>
        private void HandleCurrentView(RevitTransaction transaction)
        {
            if (transaction.ModifiedElementIds.Contains(_currentRevitView.View3D.Id))
            {
                transaction.NeedsFullExport = true;
            }
        }

        /// <summary>
        /// The first transaction becomes the pending one as is; later ones are merged into it with
        /// Include.
        /// </summary>
        private void AddToCurrentTransaction(RevitTransaction transaction)
        {
            if (_currentTransaction == null)
            {
                _currentTransaction = transaction;
            }
            else
            {
                _currentTransaction.Include(transaction);
            }
        }

        /// <summary>
        /// With live updates off, any pending diff is replaced by an empty transaction marked for a
        /// full export, so the next execution rebuilds everything; with live updates on, a full
        /// update runs immediately and gets a new WorldContext. Failed syncs are ignored.
        /// </summary>
        private void OnDocumentWorksharingSync(Document document, RevitAPIEventStatus status)
        {
            if (!IsDocumentChangeRelevant(document))
            {
                return;
            }

            // Only handle the event if the event was success, not when upload failed etc.
            if (status != RevitAPIEventStatus.Succeeded)
            {
                return;
            }

            if (!AreLiveUpdatesEnabled)
            {
                _currentTransaction = new RevitTransaction
                {
                    NeedsFullExport = true,
                };
                return;
            }

            _logger.LogInformation($"Document {document.Title} synchronized with central. Starting full update ...");

            using (var exportProgress = _viewport.StartExport())
            {
                try
                {
                    var exportedWorld = ExecuteFullUpdate(_currentRevitView.View3D, exportProgress, _cancellationToken);
                    WorldContext = new FlatWorldContext();
                    _viewport.SetWorld(new FlatWorldHandle(exportedWorld, WorldContext));
                }
                finally
                {
                    _viewport.FinishExport();
                }
            }
        }

        /// <summary>
        /// Checks in order: long-term cancellation, the change ignorer, a missing or invalid view,
        /// then whether the event's document is the one owning the observed view, so changes to
        /// other open documents are ignored.
        /// </summary>
        private bool IsDocumentChangeRelevant(Document document)
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            if (_documentChangeIgnorer.IsIgnoring)
            {
                return false;
            }

            if (_currentRevitView == null || !_currentRevitView.IsValid())
            {
                return false;
            }

            return document.Equals(_currentRevitView.View3D.Document);
        }

        /// <summary>
        /// The ids are copied into HashSets the transaction owns, which later steps modify:
        /// HandleSunAndPositionSettings removes from the modified set and ExecuteDiffTransaction
        /// removes material ids. DesignOption elements are excluded from the modified set by the
        /// inverted filter.
        /// </summary>
        private RevitTransaction CreateTransaction(DocumentChangedEventArgs documentChangedEventArgs)
        {
            var addedElementIds = new HashSet<ElementId>(documentChangedEventArgs.GetAddedElementIds());
            var modifiedElementIds =
                new HashSet<ElementId>(
                    documentChangedEventArgs.GetModifiedElementIds(new ElementClassFilter(typeof(DesignOption), true)));
            var deletedElementIds = new HashSet<ElementId>(documentChangedEventArgs.GetDeletedElementIds());

            return new RevitTransaction(addedElementIds, modifiedElementIds, deletedElementIds);
        }

        private void HandleDesignOptionChange(
            RevitTransaction transaction,
            IEnumerable<ElementId> modifiedDesignOptionIds,
            View3D view)
        {
            Document document = view.Document;

            var newDesignOption = document.GetElement(DesignOption.GetActiveDesignOptionId(document)) as DesignOption;
            // Compares the active option with the one last seen by id, because GetElement returns a
            // new wrapper on each call; when it is unchanged no diff is added.
            if (Equals(_selectedDesignOption?.Id, newDesignOption?.Id))
            {
                // change did not relate to current design option
                return;
            }

            DesignOption oldDesignOption = _selectedDesignOption;
            _selectedDesignOption = newDesignOption;

            // Only options modified in this event are passed as affected; the capacity of two is
            // just a starting size.
            var affectedDesignOptions = new List<DesignOption>(2);
            affectedDesignOptions.AddRange(
                modifiedDesignOptionIds.Select(document.GetElement).OfType<DesignOption>());

            // The calculator gets the view, the previous and the new active option and the
            // modified options, and returns a transaction describing what changes between them.
            RevitTransaction diff =
                _designOptionsDifferenceCalculator.Calculate(view, oldDesignOption, _selectedDesignOption, affectedDesignOptions);

            // make sure old / new design option appear in transaction,
            // so that elements that were modified are included
            transaction.Include(diff);
        }

        /// <summary>
        /// Removes sun settings, site locations and project locations from the given modified set,
        /// which is the transaction's own, and updates the viewport sun instead. Sun settings owned
        /// by the current view win over location changes. Example: an event modifying only a
        /// ProjectLocation removes it and its SiteLocation, then resets the sun from the view's
        /// settings.
        /// </summary>
        private void HandleSunAndPositionSettings(
            ICollection<ElementId> modifiedElements)
        {
            Document document = _currentRevitView.View3D.Document;

            var processedElements = new List<ElementId>();
            SunPosition newSunPosition = null;
            var mustSetSunFromView = false;

            foreach (ElementId modifiedElementId in modifiedElements)
            {
                Element modifiedElement = document.GetElement(modifiedElementId);
                if (modifiedElement is SunAndShadowSettings sunSettings)
                {
                    // broad phase: remove all settings fitting in our horizon
                    processedElements.Add(modifiedElementId);

                    // only settings belonging to current view
                    if (!modifiedElement.ViewSpecific ||
                        modifiedElement.OwnerViewId != _currentRevitView.View3D.Id)
                    {
                        // ignore settings of any other view as well as document wide settings
                        continue;
                    }

                    newSunPosition = _sunAndLocationParser.Parse(sunSettings);
                }
                else if (modifiedElement is SiteLocation)
                {
                    processedElements.Add(modifiedElementId);
                    mustSetSunFromView = true;
                }
                else if (modifiedElement is ProjectLocation projectLocation)
                {
                    processedElements.Add(modifiedElementId);
                    SiteLocation siteLocation = RevitMultiVersion.GetSiteLocation(projectLocation);
                    processedElements.Add(siteLocation.Id);
                    mustSetSunFromView = true;
                }
            }

            // Removal happens after the loop because changing the collection while enumerating it
            // would throw.
            foreach (ElementId processedElement in processedElements)
            {
                modifiedElements.Remove(processedElement);
            }

            if (newSunPosition != null)
            {
                _viewport.SetSunPosition(newSunPosition);
            }
            else if (mustSetSunFromView)
            {
                SetSunPositionFromCurrentView();
            }
        }

        /// <summary>
        /// Does nothing when the view has no sun and shadow settings.
        /// </summary>
        private void SetSunPositionFromCurrentView()
        {
            if (_currentRevitView.View3D.SunAndShadowSettings != null)
            {
                _viewport.SetSunPosition(
                    _sunAndLocationParser.Parse(_currentRevitView.View3D.SunAndShadowSettings));
            }
        }

        /// <summary>
        /// The initial token only governs the first full export; the long-term token is stored for
        /// all later work. The active design option is recorded before the export, so the first
        /// change event compares against the exported state.
        /// </summary>
        public void StartAtView(
            RevitView revitView,
            ISynchronizedLiveViewport viewport,
            CancellationToken initialCancellationToken,
            CancellationToken longTermCancellationToken)
        {
            _currentRevitView = revitView;
            _viewport = viewport;
            _cancellationToken = longTermCancellationToken;

            Document document = _currentRevitView.View3D.Document;
            _selectedDesignOption = document.GetElement(DesignOption.GetActiveDesignOptionId(document)) as DesignOption;

            using (var exportProgress = _viewport.StartExport())
            {
                try
                {
                    var exportedWorld = ExecuteFullUpdate(revitView.View3D, exportProgress, initialCancellationToken);
                    WorldContext = new FlatWorldContext();

                    SetCurrentViewport(exportedWorld, _currentRevitView.View3D);
                    SetBimTrackTransformationFromCurrentDocument();
                }
                finally
                {
                    _viewport.FinishExport();
                }

                // Anything accumulated before or during the export is dropped, so tracking starts
                // from the freshly exported world.
                _currentTransaction = null;
                _alreadyUpdatedMaterialIds.Clear();
            }
        }
        
        /// <summary>
        /// Builds camera and sun from the view, passes them with the world to the viewport and
        /// applies the current camera-sync setting. If rendering is running, a copy of the state
        /// made with the record's with expression marks this view as both rendered and reported.
        /// </summary>
        private void SetCurrentViewport(ExportedWorld.ExportedWorld exportedWorld, View3D view3D)
        {
            RevitView revitView = _views.Get(view3D);
            var viewportContext = ViewportContext.CreateFromView(revitView);
            Camera camera = RevitCameraUtils.CalculateCamera(new ViewData { View3D = view3D });
            SunPosition sunPosition = _sunAndLocationParser.Parse(_currentRevitView.View3D.SunAndShadowSettings);

            var viewContent = new ViewContent
            {
                World = new FlatWorldHandle(exportedWorld, WorldContext),
                Camera = camera,
                SunPosition = sunPosition,
            };

            RenderingState state = _currentRenderingStateProvider.CurrentState;
            _viewport.SetCameraSyncState(state.IsCameraSyncEnabled);
            _viewport.InitializeContext(viewportContext, viewContent, true);

            if (state.IsRunning)
            {
                _currentRenderingStateProvider.CurrentState = state with
                {
                    RenderedView = revitView,
                    ReportedView = revitView,
                };
            }
        }

        private void SetBimTrackTransformationFromCurrentDocument()
        {
            Document doc = _currentRevitView.View3D.Document;
            dmat4 transformation = GetBimTrackTransformation(doc);
            _viewport.SetBimTrackIssueTransformation(transformation);
        }

        /// <summary>
        /// Returns identity when there is no active project location. Otherwise it rotates about Y
        /// by the project angle and translates by the negated east/west, elevation and north/south
        /// offsets converted from feet to meters, in x, y, z order. With Column3 holding the
        /// translation a point p maps to R·p + t, for example EastWest = 10 ft gives x translation
        /// -3.048 m.
        /// </summary>
        private dmat4 GetBimTrackTransformation(Document document)
        {
            if (document.ActiveProjectLocation == null)
            {
                return dmat4.Identity;
            }

            ProjectPosition projectPosition =
                RevitMultiVersion.GetProjectPosition(document.ActiveProjectLocation, XYZ.Zero);

            dmat4 rotation = dmat4.RotateY(projectPosition.Angle);
            var translation = new dvec3(
                -LengthUnitConverter.FootToMeter(projectPosition.EastWest),
                -LengthUnitConverter.FootToMeter(projectPosition.Elevation),
                -LengthUnitConverter.FootToMeter(projectPosition.NorthSouth));

            return new dmat4(rotation) { Column3 = new dvec4(translation, 1) };
        }

        /// <summary>
        /// An invalid current view is dropped, so the calculator is given null as the old view. The
        /// view difference is merged into any pending changes and executed immediately, whether or
        /// not live updates are enabled.
        /// </summary>
        public void SwitchToView(RevitView revitView)
        {
            if (_currentRevitView != null && !_currentRevitView.IsValid())
            {
                _currentRevitView = null;
            }

            RevitTransaction transaction = _viewDifferenceCalculator.Calculate(_currentRevitView?.View3D, revitView.View3D);

            _currentRevitView = revitView;
            AddToCurrentTransaction(transaction);

            using (var progress = _viewport.StartExport())
            {
                try
                {
                    var exportedWorld = ExecuteDiffTransaction(progress);
                    SetCurrentViewport(exportedWorld, _currentRevitView.View3D);
                    SetBimTrackTransformationFromCurrentDocument();
                }
                finally
                {
                    _viewport.FinishExport();
                }
            }
        }

        /// <summary>
        /// Refreshes every material in the snapshot from the document. ElementId keys resolve in
        /// the host document and ElementIdInLinkedProject keys through the link instance's
        /// document. Keys that resolve to no material keep their stored value. Geometry is left
        /// unchanged.
        /// </summary>
        public void ReloadMaterials()
        {
            if (_currentRevitView == null || !_currentRevitView.IsValid())
            {
                return;
            }

            Document document = _currentRevitView.View3D.Document;
            
            Material GetMaterial(object id)
            {
                switch (id)
                {
                    case ElementId elementId:
                        return document.GetElement(elementId) as Material;
                    case ElementIdInLinkedProject pair:
                        RevitLinkInstance link = document.GetElement(pair.LinkedProjectId) as RevitLinkInstance;
                        return link?.GetLinkDocument()?.GetElement(pair.ElementId) as Material;
                    default:
                        return null;
                }
            }

            var updatedMaterials = new Dictionary<ExportedWorld.ExportId, ExportedWorld.WorldGraphMaterial>();
            foreach (KeyValuePair<ExportedWorld.ExportId,ExportedWorld.WorldGraphMaterial> pair in _modifiableMaterialsCollection.CreateSnapshot())
            {
                ExportedWorld.ExportId exportId = pair.Key;
                
                Material revitMaterial = GetMaterial(exportId.Id);
                if (revitMaterial != null)
                {
                    updatedMaterials[pair.Key] = _materialSourceSelector.GetMaterialForWorld(revitMaterial, (MaterialNode)null);
                }
                else
                {
                    updatedMaterials[pair.Key] = pair.Value;
                }
            }
            _modifiableMaterialsCollection.Set(updatedMaterials);

            var exportedWorld = new ExportedWorld.ExportedWorld
            {
                Geometry = _modifiableWorldTree.RootInstance,
                Materials = new ExportedWorld.WorldGraphMaterials(updatedMaterials),
            };
            exportedWorld = _graphicsOverrideParser.ProcessGraphicsOverrides(_currentRevitView.View3D, exportedWorld);
            _viewport.SetWorld(new FlatWorldHandle(exportedWorld, WorldContext));
        }

        /// <summary>
        /// Returns a new transaction holding the pending changes only while live updates are off;
        /// with live updates on, it is empty. The caller gets a new instance rather than the
        /// pending one itself.
        /// </summary>
        public RevitTransaction GetPendingTransactionClone()
        {
            var transaction = new RevitTransaction();
            if (!AreLiveUpdatesEnabled && _currentTransaction != null)
            {
                transaction.Include(_currentTransaction);
            }

            return transaction;
        }
    }
}
