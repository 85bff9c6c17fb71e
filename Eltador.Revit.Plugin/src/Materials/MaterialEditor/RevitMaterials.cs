/*
 * Maintains a per-document cache that wraps each Revit material whose appearance uses the generic
 * schema in a RevitMaterial, and serves it through ICadMaterials. A document's cache is built on
 * first request by GetMaterialDictionary. After that it is kept current in two ways:
 * OnDocumentChanged diffs each change set, and SynchronizeAllMaterials rescans the whole document.
 * Both paths remove stale entries, refresh surviving ones and add new ones in that order, then
 * queue removed, changed and added events on the synchronized event queue. Public async methods
 * run their work on the CAD dispatcher, and the helpers check thread access before touching a
 * document. Closing a document discards its cache.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using Eltador.Async;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Localization;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.DependencyInjection;
using Eltador.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static Eltador.Localization.Revit;
using Material = Autodesk.Revit.DB.Material;
using DocumentClosedEventArgs = Eltador.Cad.Documents.DocumentClosedEventArgs;

namespace Eltador.Revit.Plugin.Materials.MaterialEditor
{
    public partial class RevitMaterials : ICadMaterials
    {
        /// <summary>
        /// Characters stripped by SanitizeMaterialNameAsync: backslash, colon, braces, square
        /// brackets, pipe, semicolon, angle brackets, question mark, backtick and tilde.
        /// </summary>
        private static readonly Regex InvalidMaterialNameCharacterPattern = new Regex(@"[\\:\{\}\[\]\|;<>\?`~]");
        /// <summary>
        /// Returned when sanitizing removes every character, for example for the input "&lt;&gt;?".
        /// </summary>
        private const string DefaultMaterialName = "Eltador Material";

        private readonly ICadDispatcher _dispatcher;
        private readonly IRevitMaterialFactory _revitMaterialFactory;
        private readonly RevitDocuments _documents;
        private readonly INativeMaterialCreator _nativeMaterialCreator;
        private readonly IMaterialUpdater _materialUpdater;
        private readonly ISynchronizedEventQueue _eventQueue;
        private readonly ILogger _logger;

        /// <summary>
        /// Maps each document to its material wrappers, keyed by element id. A document only gets
        /// an entry through GetMaterialDictionary, and the change handlers ignore documents that
        /// have no entry. The entry is removed when the document closes.
        /// </summary>
        private readonly Dictionary<ICadDocument, Dictionary<ElementId, RevitMaterial>> _allMaterials =
            new Dictionary<ICadDocument, Dictionary<ElementId, RevitMaterial>>();

        public RevitMaterials(
            ICadDispatcher dispatcher,
            IRevitMaterialFactory revitMaterialFactory,
            UIApplication uiApplication,
            RevitDocuments documents,
            INativeMaterialCreator nativeMaterialCreator,
            IMaterialUpdater materialUpdater,
            ISynchronizedEventQueue eventQueue,
            ILogger logger)
        {
            _dispatcher = dispatcher;
            _revitMaterialFactory = revitMaterialFactory;
            _documents = documents;
            _nativeMaterialCreator = nativeMaterialCreator;
            _materialUpdater = materialUpdater;
            _eventQueue = eventQueue;
            _logger = logger;

            // Dropping the cache on close keeps no wrappers alive for a closed document.
            documents.DocumentClosing += OnDocumentClosing;
            // Each committed change set is diffed against the cache in OnDocumentChanged.
            uiApplication.Application.DocumentChanged += OnDocumentChanged;
            // Synchronizing with central can change materials without a usable per-element change
            // list, so it goes to the worksharing handler with the document and sync status.
            uiApplication.Application.DocumentSynchronizedWithCentral += (sender, args) =>
                OnDocumentWorksharingSync(args.Document, args.Status);
            
            // Reload events go to the same worksharing handler as central synchronization, so both
            // cases react the same way.
            RevitMultiVersion.SubscribeDocumentReloadedLatest(uiApplication.Application, (sender, args) =>
                OnDocumentWorksharingSync(args.Document, args.Status));
        }

        public bool AreMaterialEventsSupported => true;
        public TextureTransformationUnit TextureTransformationUnit => default;

        #region Events

        public event EventHandler<MaterialAddedEventArgs>? MaterialAdded;
        public event EventHandler<MaterialRemovedEventArgs>? MaterialRemoved;
        public event EventHandler<MaterialChangedEventArgs>? MaterialChanged;
        public event EventHandler<SelectedMaterialChangedEventArgs>? SelectedMaterialChanged;

        #endregion

        #region GetAllMaterialsAsync

        /// <summary>
        /// Running on the dispatcher lets the VerifyAccess check inside GetAllMaterials pass.
        /// </summary>
        public async Task<ICadMaterial[]> GetAllMaterialsAsync(ICadDocument document)
        {
            return await _dispatcher.InvokeAsync(() => GetAllMaterials(document));
        }

        #endregion

        #region GetAllMaterials

        /// <summary>
        /// The cast requires a RevitDocument and throws InvalidCastException for any other
        /// ICadDocument. The first call for a document builds its cache.
        /// </summary>
        public RevitMaterial[] GetAllMaterials(ICadDocument document)
        {
            var revitDocument = (RevitDocument)document;

            revitDocument.VerifyAccess();

            // Returns a snapshot array, so later cache changes do not alter arrays already handed
            // out.
            return GetMaterialDictionary(revitDocument).Values.ToArray();
        }

        #endregion

        #region ImportMaterialAsync

        public async Task<(ICadMaterial Material, MaterialImportResult Result)> ImportMaterialAsync(
            ICadDocument document,
            string name,
            Eltador.Cad.Materials.Material material)
        {
            // Unlike the read-only methods, this dispatch is given the event queue along with the
            // work.
            var result = await _dispatcher.InvokeAndFlushAsync(
                _eventQueue,
                () =>
                {
                    var revitDocument = (RevitDocument)document;

                    revitDocument.VerifyAccess();

                    // The transaction group gathers the transactions made while getting or
                    // creating and writing the material. Assimilate merges them into one undo
                    // step; if an exception escapes first, the group is disposed while still
                    // started.
                    using var transactionGroup =
                        new TransactionGroup(revitDocument.Document, MaterialEdit_Import_Name);

                    transactionGroup.Start();

                    // The result tells the caller whether a new material was created or an
                    // existing one with the same name was reused.
                    var mat = GetOrCreateMaterial(revitDocument, name, out var importResult);

                    // Graphics on the native material are updated from the incoming data first,
                    // and then the wrapper writes the material.
                    _materialUpdater.UpdateGraphics(mat.Material, material);
                    mat.Write(material);

                    transactionGroup.Assimilate();

                    return (mat, importResult);
                });

            // Unpacks the dispatcher's tuple into the named tuple the interface declares.
            return (result.mat, result.importResult);
        }

        #endregion

        #region SanitizeMaterialNameAsync

        /// <summary>
        /// Needs no document access, so it runs synchronously and returns a completed task. For
        /// example, "a:b" becomes "ab", and a 300-character clean name is cut to its first 246
        /// characters.
        /// </summary>
        public Task<string> SanitizeMaterialNameAsync(string materialName)
        {
            // Remove invalid characters
            var sanitizedName = InvalidMaterialNameCharacterPattern.Replace(materialName, string.Empty);

            // Use default material name if everything was removed
            if (string.IsNullOrEmpty(sanitizedName))
                return Task.FromResult(DefaultMaterialName);

            // String needs to be at most 246 characters, otherwise the Revit validator will return false
            var sanitizedLength = Math.Min(sanitizedName.Length, 246);
            sanitizedName = sanitizedName.Substring(0, sanitizedLength);

            return Task.FromResult(sanitizedName);
        }

        #endregion

        #region ValidateMaterialNameAsync

        /// <summary>
        /// IsNameValid is always true. Only the duplicate count varies.
        /// </summary>
        public async Task<MaterialNameValidationResult> ValidateMaterialNameAsync(
            ICadDocument document,
            string materialName)
        {
            return await _dispatcher.InvokeAsync(
                () =>
                {
                    var revitDocument = (RevitDocument)document;

                    revitDocument.VerifyAccess();

                    // Counts every material in the document, including non-generic ones that are
                    // not cached, ignoring case. If "Steel" and "STEEL" both exist, a check of
                    // "steel" returns 2.
                    var numberOfNameDuplicates = GetMaterials(revitDocument.Document)
                        .Count(m => m.Name.Equals(materialName, StringComparison.OrdinalIgnoreCase));

                    return new MaterialNameValidationResult
                    {
                        IsNameValid = true,
                        NumberOfNameDuplicates = numberOfNameDuplicates,
                    };
                });
        }

        #endregion

        #region GetAppearanceGroupAsync

        public async Task<ICadMaterial[]> GetAppearanceGroupAsync(ICadMaterial material)
        {
            return await _dispatcher.InvokeAsync(
                () =>
                {
                    var revitMaterial = (RevitMaterial)material;

                    revitMaterial.VerifyAccess();

                    var appearanceAssetId = revitMaterial.Material.AppearanceAssetId;

                    // The indexer requires a cache for the material's document and throws
                    // KeyNotFoundException if none exists. The result lists every cached material
                    // that shares the appearance asset id, including the given material when it is
                    // cached.
                    return _allMaterials[material.Document]
                        .Values.Where(rm => rm.Material.AppearanceAssetId == appearanceAssetId)
                        .ToArray();
                });
        }

        #endregion

        #region SelectMaterialAsync

        public Task SelectMaterialAsync(ICadMaterial material)
        {
            return Task.FromResult(0);
        }

        #endregion

        #region RequestOpenMaterialEditorAsync

        public event EventHandler<MaterialEditorOpenEventArgs>? OpenMaterialEditorRequested;

        public async Task RequestOpenMaterialEditorAsync()
        {
            // Awaits the subscribers through the async event helper. The args carry no data.
            await OpenMaterialEditorRequested.InvokeAsync(this, new MaterialEditorOpenEventArgs());
        }

        #endregion

        #region RequestOpenMaterialLibraryAsync

        public event EventHandler<AsyncEventArgs>? OpenMaterialLibraryRequested;

        public async Task RequestOpenMaterialLibraryAsync()
        {
            await OpenMaterialLibraryRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        #endregion

        #region Utility

        /// <summary>
        /// Retrieves an existing material with the given name or creates a new one
        /// </summary>
        private RevitMaterial GetOrCreateMaterial(
            RevitDocument document,
            string name,
            out MaterialImportResult result)
        {
            // The name match covers all materials in the document, not only editable ones, and
            // ignores case.
            var materials = GetMaterials(document.Document);

            var material = materials.FirstOrDefault(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

            if (material == null)
            {
                result = MaterialImportResult.Added;

                material = _nativeMaterialCreator.CreateMaterial(document.Document, name);
            }
            else
            {
                result = MaterialImportResult.Replaced;

                // An existing match whose appearance is not generic is passed to
                // SetGenericAppearance before the wrapper lookup below.
                if (!IsEditable(material))
                {
                    _nativeMaterialCreator.SetGenericAppearance(material);
                }
            }

            // First requires a cached entry with this id. If the cache is built by this call, it
            // is read from the current document state. Otherwise the change handling must already
            // have added the entry.
            return GetMaterialDictionary(document).Values.First(m => m.ElementId == material.Id);
        }

        /// <summary>
        /// Synchronizes all materials stored in the Eltador.Revit.Plugin's cache with the Revit materials inside the Revit documents.
        /// Changes to the Revit materials in the Revit document are reflected in the cached Revit materials in Eltador.
        /// </summary>
        /// <param name="document">The Revit document, whose materials should be synchronized.</param>
        internal void SynchronizeAllMaterials(Document document)
        {
            // Unlike the change handler, this path works without a change set and recomputes the
            // diff from the full material list.
            var revitDocument = _documents.Get(document);

            // No cache means nothing to reconcile. The cache will be built fresh from the document
            // when it is first requested.
            if (!_allMaterials.TryGetValue(revitDocument, out var oldMaterials))
            {
                return;
            }

            var currentMaterials = GetMaterials(document);

            var currentMaterialIds = new HashSet<ElementId>(currentMaterials.Select(m => m.Id));

            // An entry counts as removed when its native object is invalid, its appearance is no
            // longer generic, or its id is gone. Example: cache {1,2}, document now holds generic
            // materials {2,3}; then removed is [1], kept is [2] and added is [3].
            var removedMaterials = oldMaterials.Values
                .Where(m => !m.Material.IsValidObject || !IsEditable(m.Material) ||
                            !currentMaterialIds.Contains(m.ElementId)).ToList();

            // With no change set to consult, every surviving entry is refreshed and later raised
            // as changed.
            var unchangedMaterials = oldMaterials.Values.Except(removedMaterials).ToList();

            // An id that is cached but whose object is invalid is both removed and added. This
            // lets a new native object replace the old wrapper.
            var addedMaterials = currentMaterials.Where(newMaterial =>
                (!oldMaterials.ContainsKey(newMaterial.Id) || !oldMaterials[newMaterial.Id].Material.IsValidObject) &&
                newMaterial.IsValidObject && IsEditable(newMaterial)).ToList();

            // Removal must come before adding. Dictionary.Add throws on a duplicate key, which
            // would happen for the re-added ids above.
            RemoveMaterials(removedMaterials, revitDocument);
            UpdateMaterials(unchangedMaterials);
            var revitMaterials = AddMaterials(addedMaterials, revitDocument);

            InvokeMaterialEvents(removedMaterials, unchangedMaterials, revitMaterials);
        }

        private Dictionary<ElementId, RevitMaterial> GetMaterialDictionary(RevitDocument document)
        {
            if (_allMaterials.TryGetValue(document, out var materials))
            {
                return materials;
            }

            // Only materials that use the generic appearance schema are cached. Element ids are
            // unique within a document, so ToDictionary gets distinct keys.
            var revitRevitMaterials = GetMaterials(document.Document)
                .Where(IsEditable)
                .ToDictionary(
                    m => m.Id,
                    m => _revitMaterialFactory.CreateMaterial(m, document));

            _allMaterials.Add(document, revitRevitMaterials);

            return revitRevitMaterials;
        }

        private static List<Material> GetMaterials(Document document)
        {
            // Returns every Material element, generic or not. Callers filter with IsEditable where
            // needed.
            return new FilteredElementCollector(document)
                .OfClass(typeof(Material))
                .Cast<Material>()
                .ToList();
        }

        #region Event Handler

        private void OnDocumentClosing(object sender, DocumentClosedEventArgs e)
        {
            // Remove does nothing if the document was never cached.
            _allMaterials.Remove(e.Document);
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Documents that are not tracked yield null and are ignored.
            var revitDocument = _documents.Get(e.GetDocument());

            if (revitDocument == null)
                return;

            // An uncached document is skipped. Its cache will later be built from the then-current
            // state.
            if (!_allMaterials.ContainsKey(revitDocument))
                return;

            // All three lists are computed before the cache is mutated, because
            // EvaluateAddedMaterials relies on the cache's current keys.
            var removedMaterials = EvaluateRemovedMaterials(e);
            var modifiedMaterials = EvaluateModifiedMaterials(e);
            var addedMaterials = EvaluateAddedMaterials(e);

            RemoveMaterials(removedMaterials, revitDocument);
            UpdateMaterials(modifiedMaterials);
            var revitAddedMaterials = AddMaterials(addedMaterials, revitDocument);

            // The cache steps above do nothing when every list is empty. Only event raising is
            // skipped.
            if (!modifiedMaterials.Any() && !addedMaterials.Any() && !removedMaterials.Any())
            {
                return;
            }

            InvokeMaterialEvents(removedMaterials, modifiedMaterials, revitAddedMaterials);
        }

        private List<RevitMaterial> EvaluateRemovedMaterials(DocumentChangedEventArgs e)
        {
            var document = e.GetDocument();
            var revitDocument = _documents.Get(document);

            // Deleted ids are not used. The whole cache is scanned instead, so a material that
            // still exists but whose appearance is no longer generic also counts as removed.
            return _allMaterials[revitDocument].Values
                .Where(m => !m.Material.IsValidObject || !IsEditable(m.Material)).ToList();
        }

        private List<RevitMaterial> EvaluateModifiedMaterials(DocumentChangedEventArgs e)
        {
            var revitDocument = _documents.Get(e.GetDocument());

            var modifiedAppearanceAssetIds = e.GetModifiedElementIds(
                new ElementClassFilter(typeof(AppearanceAssetElement)));
            // Invalid objects are filtered out first, because reading AppearanceAssetId from a
            // deleted Revit element throws. The join then picks each cached material whose
            // appearance asset appears among the modified ids.
            var modifiedMaterialsFromChangedApperances = _allMaterials[revitDocument].Values
                .Where(m => m.Material.IsValidObject)
                .Join(modifiedAppearanceAssetIds, mat => mat.Material.AppearanceAssetId, ap => ap, (mat, _) => mat);

            var modifiedMaterialsFromChangedMaterial = e.GetModifiedElementIds(
                    new ElementClassFilter(typeof(Material)))
                .Select(e.GetDocument().GetElement)
                .OfType<Material>()
                .Select(m =>
                {
                    // Modified materials that are not cached are skipped here.
                    // EvaluateAddedMaterials picks them up if they are now editable.
                    if (_allMaterials[revitDocument].TryGetValue(m.Id, out var revitMaterial))
                    {
                        return revitMaterial;
                    }

                    return null;
                })
                .Where(x => x != null);

            // Union drops a material that is reported both through its asset and through itself.
            var modifiedMaterialsFromBoth =
                modifiedMaterialsFromChangedApperances.Union(modifiedMaterialsFromChangedMaterial);
            // Materials that stopped being editable are left out here. EvaluateRemovedMaterials
            // already reports them as removed.
            return modifiedMaterialsFromBoth.Where(m => IsEditable(m.Material)).ToList();
        }

        private List<Material> EvaluateAddedMaterials(DocumentChangedEventArgs e)
        {
            var document = e.GetDocument();
            var revitDocument = _documents.Get(document);

            var filter = new ElementClassFilter(typeof(Material));
            var addedMaterials = e.GetAddedElementIds(filter)
                .Select(document.GetElement)
                .OfType<Material>()
                .Where(IsEditable);

            // A modified material that is not yet cached but is now editable, such as one whose
            // appearance now uses the generic schema, is treated as added.
            var newMaterials = e.GetModifiedElementIds(filter)
                .Select(document.GetElement)
                .OfType<Material>()
                .Where(m => !_allMaterials[revitDocument].ContainsKey(m.Id))
                .Where(IsEditable);

            return addedMaterials.Concat(newMaterials).ToList();
        }

        /// <summary>
        /// Remove all known Revit materials for the Revit documents, which have been removed
        /// </summary>
        /// <param name="removedMaterials">The removed Revit materials.</param>
        /// <param name="revitDocument">The Revit document.</param>
        private void RemoveMaterials(List<RevitMaterial> removedMaterials, RevitDocument revitDocument)
        {
            foreach (var removedMaterial in removedMaterials)
            {
                // Remove does nothing for an id that is not cached.
                _allMaterials[revitDocument].Remove(removedMaterial.ElementId);
            }
        }

        /// <summary>
        /// Update all known Revit materials for the Revit documents, which have been modified
        /// </summary>
        /// <param name="modifiedMaterials">The modified Revit materials.</param>
        private static void UpdateMaterials(List<RevitMaterial> modifiedMaterials)
        {
            foreach (var modifiedMaterial in modifiedMaterials)
            {
                // Refreshes the wrapper's properties from its native material in place, so
                // references held elsewhere stay current.
                modifiedMaterial.UpdateProperties();
            }
        }

        /// <summary>
        /// Invoke all relevant Revit material events
        /// </summary>
        /// <param name="removedMaterials">The removed Revit materials.</param>
        /// <param name="changedMaterials">The modified Revit materials.</param>
        /// <param name="addedMaterials">The added Revit materials.</param>
        private void InvokeMaterialEvents(
            List<RevitMaterial> removedMaterials,
            List<RevitMaterial> changedMaterials,
            List<RevitMaterial> addedMaterials)
        {
            // Events are queued on the synchronized queue rather than raised directly, always in
            // the order removed, changed, added.
            foreach (var removedMaterial in removedMaterials)
            {
                _eventQueue.Invoke(MaterialRemoved,
                    this,
                    new MaterialRemovedEventArgs {Material = removedMaterial}
                );
            }

            foreach (var changedMaterial in changedMaterials)
            {
                _eventQueue.Invoke(MaterialChanged,
                    this,
                    new MaterialChangedEventArgs {Material = changedMaterial}
                );
            }

            foreach (var addedMaterial in addedMaterials)
            {
                _eventQueue.Invoke(MaterialAdded,
                    this,
                    new MaterialAddedEventArgs {Material = addedMaterial}
                );
            }
        }

        /// <summary>
        /// Create RevitMaterial from added RevitMaterials and add them to list of Revit materials for the Revit document
        /// </summary>
        /// <param name="addedMaterials">The added RevitMaterials.</param>
        /// <param name="revitDocument">The Revit document.</param>
        private List<RevitMaterial> AddMaterials(List<Material> addedMaterials, RevitDocument revitDocument)
        {
            var revitMaterials = new List<RevitMaterial>();

            foreach (var newMaterial in addedMaterials)
            {
                var revitMaterial = _revitMaterialFactory.CreateMaterial(newMaterial, revitDocument);
                // Add throws on a duplicate id, so callers remove stale entries first.
                _allMaterials[revitDocument].Add(newMaterial.Id, revitMaterial);
                revitMaterials.Add(revitMaterial);
            }

            return revitMaterials;
        }

        /// <summary>
        /// Returns whether or not a Revit material can be edited and synchronized via the <see cref="ICadMaterials"/>
        /// interface.
        /// </summary>
        /// <param name="material">The Revit material.</param>
        /// <returns><c>true</c> if the material's appearance uses the generic schema.</returns>
        public static bool IsEditable(Material material)
        {
            // The as-cast and the null-conditional chain turn a missing asset, a missing rendering
            // asset or a missing schema property into false.
            var asset = material.Document.GetElement(material.AppearanceAssetId) as AppearanceAssetElement;
            var schemaName = asset?.GetRenderingAsset()?.FindByName(SchemaCommon.BaseSchema) as AssetPropertyString;

            // The schema name must match "GenericSchema" exactly, including case.
            return schemaName?.Value == "GenericSchema";
        }

        #endregion

        #endregion
    }
}
