/*
 * Keeps a rendering viewport in step with one Revit 3D view by turning document change events into
 * incremental exports. Revit change events are filtered to the observed document, then converted
 * into a pending RevitTransaction that accumulates added, modified and deleted element ids. Design
 * option, sun and site location, and current-view changes are folded into the same transaction.
 * When live updates are on, the pending transaction is exported as a diff against the stored world
 * tree and materials; otherwise it waits until live updates are switched on. StartAtView must run
 * first, because it sets the view, viewport and cancellation token that every other path reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Eltador.Cad;
using Eltador.Cad.Base;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.Export;
using Eltador.Revit.Plugin.Revit;
using Eltador.UnitConversion;
using Autodesk.Revit.UI;
using Eltador.WorldExport;
using GlmSharp;
using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;
using Material = Autodesk.Revit.DB.Material;

namespace Eltador.Revit.Plugin.UpdateLogic
{
    /// <summary>
    /// Observes the current document to handle changes and create diffs.
    /// </summary>
    public partial class DocumentObserver
    {
        private readonly UIControlledApplication _controlledApplication;
        private readonly IRevitApiDispatcher _revitApiDispatcher;
        private readonly DocumentChangeIgnorer _documentChangeIgnorer;
        private readonly SunAndLocationParser _sunAndLocationParser;
        private readonly IRevitModifiableWorldTree _modifiableWorldTree;
        private readonly IModifiableMaterialsCollection _modifiableMaterialsCollection;
        private readonly RevitTransactionExecutor _transactionExecutor;
        private readonly ILogger _logger;
        private readonly UIApplication _application;
        private readonly RevitViews _views;
        private readonly DesignOptionsDifferenceCalculator _designOptionsDifferenceCalculator;
        private readonly ViewDifferenceCalculator _viewDifferenceCalculator;
        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly IMaterialSourceSelector _materialSourceSelector;
        /// <summary>
        /// Pending changes not yet exported; null means nothing is pending. Changes merge into it
        /// while live updates are off, and it is reset to null after each diff export and after
        /// StartAtView.
        /// </summary>
        private RevitTransaction _currentTransaction;
        private TaskCompletionSource<object> _transactionFinishedCompletionSource;
        /// <summary>
        /// Ids of materials already pushed to the viewport during a document change, so that the
        /// next diff export skips them; cleared after each diff export, at StartAtView and on undo
        /// or redo.
        /// </summary>
        private readonly HashSet<ElementId> _alreadyUpdatedMaterialIds;

        /// <summary>
        /// Read from the provider on every access, so a toggle in the rendering state takes effect
        /// at the next document change without any extra bookkeeping here.
        /// </summary>
        private bool AreLiveUpdatesEnabled => _currentRenderingStateProvider.CurrentState.AreLiveUpdatesEnabled;
        private View3D _currentView;
        private bool _executeTriggered;
        private DesignOption _selectedDesignOption;
        private ILiveViewport _viewport;
        private CancellationToken _cancellationToken;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentObserver"/> class.
        /// </summary>
        /// <param name="controlledApplication">The current controlled application.</param>
        /// <param name="revitApiDispatcher">The current dispatcher.</param>
        /// <param name="documentChangeIgnorer">Documents are ignored if it has an existing document change ignorer.</param>
        /// <param name="sunAndLocationParser">Sun and location parser.</param>
        /// <param name="modifiableWorldTree">The collection with all objects.</param>
        /// <param name="modifiableMaterialsCollection">The collection with all materials.</param>
        /// <param name="transactionExecutor">Allows executing a transaction.</param>
        /// <param name="logger">Use to log relevant information.</param>
        /// <param name="application">The Autodesk.Revit.UI.UIApplication, that is needed ...</param>
        /// <param name="views">The views used to determine the current view.</param>
        /// <param name="designOptionsDifferenceCalculator">Calculates the difference between two design options.</param>
        /// <param name="viewDifferenceCalculator">Calculates the difference between a design option and the elements, that are still in the exported document.</param>
        /// <param name="currentRenderingStateProvider">The provider for the current rendering state.</param>
        /// <param name="materialSourceSelector">The source selector for materials.</param>
        public DocumentObserver(
            UIControlledApplication controlledApplication, IRevitApiDispatcher revitApiDispatcher,
            DocumentChangeIgnorer documentChangeIgnorer, SunAndLocationParser sunAndLocationParser,
            IRevitModifiableWorldTree modifiableWorldTree, IModifiableMaterialsCollection modifiableMaterialsCollection,
            RevitTransactionExecutor transactionExecutor, ILogger logger, UIApplication application, RevitViews views,
            DesignOptionsDifferenceCalculator designOptionsDifferenceCalculator,
            ViewDifferenceCalculator viewDifferenceCalculator,
            CurrentRenderingStateProvider currentRenderingStateProvider, IMaterialSourceSelector materialSourceSelector)
        {
            _controlledApplication = controlledApplication;
            _revitApiDispatcher = revitApiDispatcher;
            _documentChangeIgnorer = documentChangeIgnorer;
            _sunAndLocationParser = sunAndLocationParser;
            _modifiableWorldTree = modifiableWorldTree;
            _modifiableMaterialsCollection = modifiableMaterialsCollection;
            _transactionExecutor = transactionExecutor;
            _logger = logger;
            _application = application;
            _views = views;
            _designOptionsDifferenceCalculator = designOptionsDifferenceCalculator;
            _viewDifferenceCalculator = viewDifferenceCalculator;
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _materialSourceSelector = materialSourceSelector;
            _alreadyUpdatedMaterialIds = new HashSet<ElementId>();
            // Subscribing last means no handler can run before every field above has been
            // assigned.
            BindToEvents();
        }


        /// <summary>
        /// Occurs when a transaction is created on document change. The task is being awaited until the transaction in revit has been completed.
        /// This event is only called when automatic updates are being disabled and the viewport is not at render mode.
        /// </summary>
        public event EventHandler<TransactionQueuedEventArgs> TransactionQueued;

        private void BindToEvents()
        {
            _controlledApplication.ControlledApplication.DocumentChanged += OnDocumentChanged;
            _controlledApplication.ControlledApplication.DocumentSynchronizedWithCentral +=
                OnDocumentSynchronizedWithCentral;
            // When live updates are switched on while changes are pending, those changes are
            // exported at once instead of waiting for the next document change; with nothing
            // pending, enabling does nothing here.
            _currentRenderingStateProvider.CurrentStateChanged += (sender, args) =>
            {
                if (args.AreLiveUpdatesEnabled && _currentTransaction != null)
                {
                    ExecuteLiveUpdate();
                }
            };
        }

        private ExportedWorld.ExportedWorld ExecuteFullUpdate(View3D view, IExportProgress exportProgress)
        {
            // A full export replaces the geometry tree, decals and materials wholesale, so any
            // earlier diff state is discarded rather than merged.
            var exportedWorld = _transactionExecutor.ExecuteFullUpdate(view, exportProgress, _cancellationToken);
            _modifiableWorldTree.Set(exportedWorld.Geometry);
            _modifiableWorldTree.Decals = exportedWorld.Decals;
            _modifiableMaterialsCollection.Set(exportedWorld.Materials);
            return exportedWorld;
        }


        private void ExecuteLiveUpdate()
        {
            // StartExport and FinishExport bracket the work; the finally block ends the export
            // even when the diff throws or is cancelled, so the viewport is not left in an
            // exporting state.
            var exportProgress = _viewport.StartExport();

            try
            {
                var exportedWorld = ExecuteDiffTransaction(exportProgress);
                _viewport.SetWorld(exportedWorld);
            }
            finally
            {
                _viewport.FinishExport();
            }


        }

        private ExportedWorld.ExportedWorld ExecuteDiffTransaction(IExportProgress exportProgress)
        {
            // Materials already written by the early material update are removed from the modified
            // set so they are not converted a second time. This reads _currentTransaction
            // directly, so every caller must make sure a transaction is pending.
            _currentTransaction.ModifiedElementIds.ExceptWith(_alreadyUpdatedMaterialIds);
            // The current tree, decals and a material snapshot form the baseline the diff is
            // computed against.
            var oldExportedWorld = new RevitExportedWorld
            {
                Geometry = _modifiableWorldTree.RootInstance,
                Decals = _modifiableWorldTree.Decals,
                Materials = _modifiableMaterialsCollection.CreateSnapshot()
            };
            var exportedWorld = _transactionExecutor.ExecuteDiffTransaction(_currentView, _currentTransaction,
                oldExportedWorld, exportProgress, _cancellationToken);
            // The diff result becomes the new baseline for the next change, so this write must
            // happen before the pending state is cleared.
            _modifiableWorldTree.Set(exportedWorld.Geometry);
            _modifiableWorldTree.Decals = exportedWorld.Decals;
            _modifiableMaterialsCollection.Set(exportedWorld.Materials);
            // Clearing the pending transaction and the early material ids together keeps both in
            // step: the next change starts from an empty diff.
            _currentTransaction = null;
            _alreadyUpdatedMaterialIds.Clear();
            return exportedWorld;
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs documentChangedEventArgs)
        {
            var changedDocument = documentChangedEventArgs.GetDocument();

            // Changes to other documents, changes while cancelled or ignored, and changes made
            // before a valid view is set are dropped before any transaction is built.
            if (!IsDocumentChangeRelevant(changedDocument))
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

            // All material changes that are set in revit by user interaction are adopted to the viewport instantly.
            // This is needed because we can only execute DocumentChangedEvents that indicate a success.
            // All other undo actions are executed in real time.
            void ExecuteEarlyMaterialUpdates()
            {
                // Update the modified materials early
                var changedMaterialAppearanceAssetIds = documentChangedEventArgs.GetModifiedElementIds(new ElementClassFilter(typeof(AppearanceAssetElement)));
                // Finds materials whose appearance asset was edited by joining every Material in
                // the document on AppearanceAssetId against the modified asset ids. For example,
                // if asset 42 changed and materials 7 and 9 both use asset 42, the join yields 7
                // and 9.
                var updatedMaterialIds = new FilteredElementCollector(changedDocument).OfClass(typeof(Material))
                            .Cast<Material>()
                            .Join(
                                changedMaterialAppearanceAssetIds,
                                materialClassElement => materialClassElement.AppearanceAssetId, assetId => assetId,
                                (m, assetId) => m.Id);

                // Materials that were modified directly are added to the asset-derived ones; Union
                // removes duplicates, so a material that was both edited and uses an edited asset
                // is handled once.
                var joinedAssetsWithMaterials = documentChangedEventArgs.GetModifiedElementIds(new ElementClassFilter(typeof(Material)));
                var allUpdatedMaterialIds = joinedAssetsWithMaterials.Union(updatedMaterialIds);

                if (!allUpdatedMaterialIds.Any())
                {
                    return;
                }

                foreach (var materialId in allUpdatedMaterialIds)
                {
                    // The ids come only from Material class filters or from Material joins, so the
                    // cast holds for every id in the set.
                    var changedMaterial = (Material)changedDocument.GetElement(materialId);
                    var worldGraphMaterial =
                        _materialSourceSelector.GetMaterialForWorld(changedMaterial, null);
                    _modifiableMaterialsCollection.AddOrUpdate(new ExportId(materialId), worldGraphMaterial);
                    _alreadyUpdatedMaterialIds.Add(materialId);
                }

                // The viewport is given the unchanged geometry together with the new material
                // snapshot, so only the material appearance changes on screen at this point.
                _viewport.SetWorld(new ExportedWorld.ExportedWorld()
                {
                    Geometry = _modifiableWorldTree.RootInstance,
                    Materials = _modifiableMaterialsCollection.CreateSnapshot()
                });
            }

            // Undo and redo can revert a material that was already pushed early, so the skip set
            // is cleared to let the diff export process those materials again.
            if (documentChangedEventArgs.Operation == UndoOperation.TransactionUndone ||
                documentChangedEventArgs.Operation == UndoOperation.TransactionRedone)
            {
                _alreadyUpdatedMaterialIds.Clear();
            }

            var transaction = CreateTransaction(documentChangedEventArgs);

            // Design options are collected separately here because CreateTransaction leaves them
            // out of its modified set.
            var modifiedDesignOptionIds =
                documentChangedEventArgs.GetModifiedElementIds(
                    new ElementClassFilter(typeof(DesignOption)));
            // Runs before the sun and view handling so that any elements added by the design
            // option difference are already in the transaction those steps inspect.
            HandleDesignOptionChange(transaction, modifiedDesignOptionIds, _currentView);

            // Mutates the transaction's modified set: sun and location elements are consumed here
            // and are removed before export.
            HandleSunAndPositionSettings(transaction.ModifiedElementIds);

            HandleCurrentView(transaction);

            // A rolled-back transaction group can report no element changes at all; such an empty
            // transaction is flagged so the export still checks linked projects instead of doing
            // nothing.
            if (transaction.IsEmpty &&
                documentChangedEventArgs.Operation == UndoOperation.TransactionGroupRolledBack)
            {
                transaction.NeedsLinkedProjectCheck = true;
            }

            // Merging happens whether live updates are on or off, so changes made while updates
            // are paused are kept until the next export.
            AddToCurrentTransaction(transaction);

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

        private void HandleCurrentView(RevitTransaction transaction)
        {
            // An edit to the observed view itself, such as changes to its settings, cannot be
            // expressed as element diffs, so the whole world is re-exported.
            if (transaction.ModifiedElementIds.Contains(_currentView.Id))
            {
                transaction.NeedsFullExport = true;
            }
        }

        private void AddToCurrentTransaction(RevitTransaction transaction)
        {
            if (_currentTransaction == null)
            {
                _currentTransaction = transaction;
            }
            else
            {
                // Include merges the new ids into the existing pending transaction, so several
                // changes made while updates are off end up in one export.
                _currentTransaction.Include(transaction);
            }
        }

        private void OnDocumentSynchronizedWithCentral(object sender, DocumentSynchronizedWithCentralEventArgs args)
        {
            var syncDocument = args.Document;

            if (!IsDocumentChangeRelevant(syncDocument))
            {
                return;
            }

            // Sync not successful -> nothing to do
            if (args.Status != RevitAPIEventStatus.Succeeded)
            {
                return;
            }

            if (AreLiveUpdatesEnabled)
            {
                _logger.LogInformation(
                    $"Document {syncDocument.Title} synchronized with central. Starting full update ...");

                // Synchronizing with central can bring in changes from other users that no local
                // change event reported, so a full export is done instead of a diff.
                var exportProgress = _viewport.StartExport();
                try
                {
                    var exportedWorld = ExecuteFullUpdate(_currentView, exportProgress);
                    _viewport.SetWorld(exportedWorld);
                }
                finally
                {
                    _viewport.FinishExport();
                }
            }
            else
            {
                // With live updates off, any accumulated changes are replaced by a single
                // full-export request, because a full export already covers them.
                _currentTransaction = new RevitTransaction
                {
                    NeedsFullExport = true
                };
            }
        }

        private bool IsDocumentChangeRelevant(Document document)
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                // document change is irrelevant, if we are cancelled
                return false;
            }

            if (_documentChangeIgnorer.IsIgnoring)
            {
                // document change is irrelevant, if we are ignoring it (temporarily)
                return false;
            }

            // Checking the view before comparing documents guarantees _currentView is non-null and
            // valid on the next line and in every handler that passes this check.
            if (_currentView == null || !_currentView.IsValidObject)
            {
                // document change is irrelevant, if we've not rendering currently
                return false;
            }

            if (!document.Equals(_currentView.Document))
            {
                // document change is irrelevant if we're not looking at this document
                return false;
            }

            return true;
        }

        private RevitTransaction CreateTransaction(DocumentChangedEventArgs documentChangedEventArgs)
        {
            var addedElementIds = new HashSet<ElementId>(documentChangedEventArgs.GetAddedElementIds());

            // Factory method
            var modifiedElementIds =
                new HashSet<ElementId>(documentChangedEventArgs.GetModifiedElementIds(
                    new ElementClassFilter(typeof(DesignOption), true)));
            var deletedElementIds = new HashSet<ElementId>(documentChangedEventArgs.GetDeletedElementIds());
            // Each set is a fresh HashSet copy, so later removals, such as those made by the sun
            // handling, only affect this transaction.
            return new RevitTransaction(addedElementIds, modifiedElementIds, deletedElementIds);
        }

        private void HandleDesignOptionChange(RevitTransaction transaction,
            IEnumerable<ElementId> modifiedDesignOptionIds, View3D view)
        {
            var document = view.Document;
            // A null active option id resolves to a null DesignOption, which stands for the main
            // model both here and in _selectedDesignOption.
            var activeDesignOption =
                document.GetElement(DesignOption.GetActiveDesignOptionId(document)) as DesignOption;

            // The options are compared by id, because GetElement returns a new wrapper on each
            // call; a null active option means the main model.
            if (!Equals(_selectedDesignOption?.Id, activeDesignOption?.Id))
            {
                // The previous option is kept before the field is overwritten so the calculator
                // receives both the option that was left and the option that was entered.
                var lastDesignOption = _selectedDesignOption;
                _selectedDesignOption = activeDesignOption;

                // Besides the two switched options, any design option elements modified in the
                // same change are passed in, so their content differences are also included.
                var allInvolvedDesignOptions = new List<DesignOption>(2);
                allInvolvedDesignOptions.AddRange(modifiedDesignOptionIds.Select(document.GetElement)
                    .OfType<DesignOption>());

                var designDifference = _designOptionsDifferenceCalculator.Calculate(view, lastDesignOption,
                    _selectedDesignOption, allInvolvedDesignOptions);
                // The difference is merged into the same transaction, so a single export covers
                // both the element edits and the design option switch.
                transaction.Include(designDifference);
            }
        }

        private void HandleSunAndPositionSettings(ICollection<ElementId> modifiedElements)
        {
            var document = _currentView.Document;

            // Ids are gathered first and removed after the loop, because removing from
            // modifiedElements while enumerating it would invalidate the enumeration.
            var removeElements = new List<ElementId>();

            SunPosition sunPosition = null;
            var retrieveSiteLocationPosition = false;

            foreach (var modifiedElementId in modifiedElements)
            {
                var modifiedElement = document.GetElement(modifiedElementId);
                if (modifiedElement is SunAndShadowSettings sun)
                {
                    removeElements.Add(modifiedElementId);

                    // Sun settings that belong to other views, or that are not view specific, are
                    // still removed from the set but do not move the sun in this viewport.
                    if (modifiedElement.ViewSpecific && modifiedElement.OwnerViewId == _currentView.Id)
                    {
                        sunPosition = _sunAndLocationParser.Parse(sun);
                    }
                }

                if (modifiedElement is SiteLocation)
                {
                    removeElements.Add(modifiedElementId);
                    retrieveSiteLocationPosition = true;
                }

                if (modifiedElement is ProjectLocation projectLocation)
                {
                    removeElements.Add(modifiedElementId);

                    // Changing the project location also moves the site location, so both ids are
                    // removed and the sun is recomputed from the view.
                    var siteLocation = RevitMultiVersion.GetSiteLocation(projectLocation);
                    removeElements.Add(siteLocation.Id);
                    retrieveSiteLocationPosition = true;
                }
            }

            foreach (var removeElementId in removeElements)
            {
                modifiedElements.Remove(removeElementId);
            }

            // An explicit sun change on the observed view takes precedence; the view's own sun
            // settings are re-read only when a location changed and no such sun change occurred.
            if (sunPosition != null)
            {
                _viewport.SetSunPosition(sunPosition);
            }
            else if (retrieveSiteLocationPosition)
            {
                SetSunPositionFromCurrentView();
            }
        }

        private void SetSunPositionFromCurrentView()
        {
            // Views without sun and shadow settings leave the viewport's sun unchanged.
            if (_currentView.SunAndShadowSettings != null)
            {
                _viewport.SetSunPosition(_sunAndLocationParser.Parse(_currentView.SunAndShadowSettings));
            }
        }

        /// <summary>
        /// Starts observing a specific document instead of always the active document.
        /// </summary>
        /// <param name="view">The view to use.</param>
        /// <param name="viewport">The viewport to use.</param>
        /// <param name="cancellationToken">The ability to cancel the update.</param>
        public void StartAtView(View3D view, ILiveViewport viewport, CancellationToken cancellationToken)
        {
            // These fields are set before any export, because ExecuteFullUpdate reads the
            // cancellation token and the later handlers read the view and viewport.
            _currentView = view;
            _viewport = viewport;
            _cancellationToken = cancellationToken;

            var document = view.Document;

            // The active option at start becomes the baseline, so HandleDesignOptionChange only
            // reacts to switches made after observing began.
            _selectedDesignOption =
                document.GetElement(DesignOption.GetActiveDesignOptionId(document)) as DesignOption;

            var exportProgress = _viewport.StartExport();
            try
            {
                var exportedWorld = ExecuteFullUpdate(view, exportProgress);
                SetCurrentViewport(exportedWorld, _currentView);
                SetBimTrackTransformationFromCurrentDocument();
            }
            finally
            {
                _viewport.FinishExport();
            }

            // The full export already contains every change, so any earlier pending transaction
            // and early material ids are discarded.
            _currentTransaction = null;
            _alreadyUpdatedMaterialIds.Clear();
        }

        private void SetCurrentViewport(ExportedWorld.ExportedWorld exportedWorld, View3D view3D)
        {
            var view = _views.Get(view3D);

            // The context is built from the wrapper returned by _views, while the camera and sun
            // come straight from the Revit view.
            var viewportContext = ViewportContext.CreateFromView((ICadView)view);
            var camera = RevitCameraUtils.CalculateCamera(new ViewData { View3D = view3D });
            var sunPosition = _sunAndLocationParser.Parse(_currentView.SunAndShadowSettings);
            var viewContent = new ViewContent
            {
                World = exportedWorld,
                Camera = camera,
                SunPosition = sunPosition
            };
            _viewport.InitializeContext(viewportContext, viewContent, true);

            var currentState = _currentRenderingStateProvider.CurrentState;
            // Only a running render state is updated, and the record copy made by with keeps every
            // other property of the state unchanged.
            if (currentState.IsRunning)
            {
                _currentRenderingStateProvider.CurrentState = currentState with { RenderedView = view, ReportedView = view };
            }
        }

        private void SetBimTrackTransformationFromCurrentDocument()
        {
            var document = _currentView.Document;
            var bimTrackTransformation = GetBimTrackTransformation(document);
            _viewport.SetBimTrackIssueTransformation(bimTrackTransformation);
        }

        private dmat4 GetBimTrackTransformation(Document document)
        {
            // Without an active project location the issue transformation falls back to the
            // identity, so issue positions are used as they are.
            if (document.ActiveProjectLocation == null)
            {
                return dmat4.Identity;
            }

            // Shared coordinates are read at the internal origin, giving the offset and rotation
            // between project and shared coordinates.
            var projectPosition =
                RevitMultiVersion.GetProjectPosition(document.ActiveProjectLocation, XYZ.Zero);
            
            // The rotation is about Y, because Y is the up axis in the target space and the three
            // offsets below are stored in Y-up order.
            var matrix = dmat4.RotateY(projectPosition.Angle);
            // Each offset is converted from feet to meters and negated to move from shared back to
            // project coordinates. For example, EastWest = 10 ft gives east = -3.048 m and
            // NorthSouth = 5 ft gives south = -1.524 m.
            var east = -LengthUnitConverter.FootToMeter(projectPosition.EastWest);
            var up = -LengthUnitConverter.FootToMeter(projectPosition.Elevation);
            var south = -LengthUnitConverter.FootToMeter(projectPosition.NorthSouth);
            var transformation = new dvec4(east, up, south, 1.0);
            // The rotation fills the upper 3x3 part and Column3 holds the translation, so the
            // matrix rotates first and then shifts.
            return new dmat4(matrix) { Column3 = transformation };
        }

        /// <summary>
        /// Switches to a different view
        /// </summary>
        /// <param name="view">View to switch to</param>
        public void SwitchToView(View3D view)
        {
            // A deleted or closed view is treated as no view, so the calculator compares against
            // nothing rather than touching an invalid object.
            if (_currentView != null && !_currentView.IsValidObject)
            {
                _currentView = null;
            }

            var transaction = _viewDifferenceCalculator.Calculate(_currentView, view);

            _currentView = view;

            // The view difference is merged with any pending changes, so switching views also
            // flushes edits made while live updates were off.
            if (_currentTransaction == null)
            {
                _currentTransaction = transaction;
            }
            else
            {
                _currentTransaction.Include(transaction);
            }

            var exportProgress = _viewport.StartExport();

            try
            {
                // Unlike document changes, a view switch is exported at once regardless of whether
                // live updates are enabled, so _viewport must already be set by StartAtView.
                var exportedWorld = ExecuteDiffTransaction(exportProgress);

                SetCurrentViewport(exportedWorld, _currentView);
                SetBimTrackTransformationFromCurrentDocument();
            }
            finally
            {
                _viewport.FinishExport();
            }
        }

        /// <summary>
        /// Reload in use materials.
        /// This includes the substitution of already loaded linked material by their host counterparts.
        /// </summary>
        public void ReloadMaterials()
        {
            // Without a valid view there is no document in which to resolve material ids, so the
            // stored materials are left as they are.
            if (_currentView == null || !_currentView.IsValidObject)
            {
                return;
            }

            var document = _currentView.Document;
            Material GetMaterial(object id)
            {
                if (id is ElementId hostMaterialId)
                {
                    // Material is host material, cast to Material
                    return document.GetElement(hostMaterialId) as Material;
                }

                // Linked ids are resolved in two steps: the link instance is found in the host
                // document, then the element is read from its linked document; a missing link or
                // an unloaded link document gives null.
                if (id is ElementIdInLinkedProject materialInLink)
                {
                    // Material is linked, get from the linked project and cast to Material
                    return document.GetElement(materialInLink.LinkedProjectId) is RevitLinkInstance link
                        ? link.GetLinkDocument()?.GetElement(materialInLink.ElementId) as Material
                        : null;
                }

                return null;
            }

            var materials = new Dictionary<ExportId, WorldGraphMaterial>();
            var oldMaterials = _modifiableMaterialsCollection.CreateSnapshot();
            // Every stored entry is copied to the new dictionary, so the number of materials and
            // their keys stay the same; only their values can change.
            foreach (var kvp in oldMaterials)
            {
                var exportId = kvp.Key;
                // Get Material to see if it's a linked material or not
                var material = GetMaterial(exportId.Id);

                // found a element behind source and parsed into material
                if (material != null)
                {
                    // replace the linked material with a new version, that uses the linked element ids
                    materials[kvp.Key] = _materialSourceSelector.GetMaterialForWorld(material, null);
                }
                else
                {
                    // Entries whose source element can no longer be found keep their previous
                    // material, so nothing disappears from the viewport.
                    materials[kvp.Key] = kvp.Value;
                }
            }

            _modifiableMaterialsCollection.Set(materials);
            // Geometry is passed through unchanged; only the rebuilt materials differ from what
            // the viewport already shows.
            _viewport.SetWorld(new ExportedWorld.ExportedWorld()
            {
                Geometry = _modifiableWorldTree.RootInstance,
                Materials = new WorldGraphMaterials(materials)
            });
        }
    }
}
