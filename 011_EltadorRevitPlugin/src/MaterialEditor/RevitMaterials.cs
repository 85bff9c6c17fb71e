/*
 * Keeps a per-document cache of Revit materials whose appearance asset uses the generic schema,
 * wraps each as a RevitMaterial, and serves them through ICadMaterials. Public async members run
 * their Revit work through the API dispatcher. A document's cache is built on its first lookup and
 * dropped when the documents service reports that document closed. Change detection produces
 * removed, modified and added sets, either from DocumentChangedEventArgs or from a full rescan in
 * SynchronizeAllMaterialsAsync. The cache is updated from those sets before MaterialRemoved,
 * MaterialChanged and MaterialAdded are raised in that order.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Localization;
using Eltador.Revit.Plugin.Revit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Material = Autodesk.Revit.DB.Material;

namespace Eltador.Revit.Plugin.MaterialEditor
{
    public partial class RevitMaterials : ICadMaterials
    {
        private readonly IRevitApiDispatcher _apiDispatcher;
        private readonly IRevitMaterialFactory _revitMaterialFactory;
        private readonly RevitDocuments _documents;
        /// <summary>
        /// Cache keyed first by document, then by material element id; it holds only materials that
        /// pass IsEditable, and every add or remove below goes through the inner dictionary of the
        /// matching document.
        /// </summary>
        private readonly Dictionary<ICadDocument, Dictionary<ElementId, RevitMaterial>> _allMaterials = new Dictionary<ICadDocument, Dictionary<ElementId, RevitMaterial>>();
        private readonly INativeMaterialCreator _nativeMaterialCreator;
        private readonly IMaterialUpdater _materialUpdater;
        private readonly ILogger _logger;

        /// <summary>
        /// Returned by SanitizeMaterialNameAsync when stripping invalid characters leaves an empty
        /// name.
        /// </summary>
        private const string DefaultMaterialName = "Eltador Material";

        /// <summary>
        /// Characters stripped from names in SanitizeMaterialNameAsync, for example "Brick[1]"
        /// becomes "Brick1".
        /// </summary>
        private static readonly Regex InvalidMaterialNameCharacterPattern = new Regex(@"[\\:\{\}\[\]\|;<>\?`~]");

        public RevitMaterials(
            IRevitApiDispatcher apiDispatcher, 
            IRevitMaterialFactory revitMaterialFactory,
            UIApplication uiApplication,
            RevitDocuments documents,
            INativeMaterialCreator nativeMaterialCreator,
            IMaterialUpdater materialUpdater,
            ILogger logger)
        {
            _apiDispatcher = apiDispatcher;
            _revitMaterialFactory = revitMaterialFactory;
            _documents = documents;
            _nativeMaterialCreator = nativeMaterialCreator;
            _materialUpdater = materialUpdater;
            _logger = logger;

            // The cache is cleared per document on close, and the Revit application events let
            // changes made outside this class reach the cache.
            documents.DocumentClosed += OnDocumentClosed;
            uiApplication.Application.DocumentChanged += OnDocumentChanged;
            uiApplication.Application.DocumentSynchronizedWithCentral += OnDocumentSynchronizedWithCentral;
        }

        public bool AreMaterialEventsSupported => true;

        public TextureTransformationUnit TextureTransformationUnit => TextureTransformationUnit.Inches;

        public event EventHandler<MaterialAddedEventArgs> MaterialAdded;
        public event EventHandler<MaterialRemovedEventArgs> MaterialRemoved;
        public event EventHandler<MaterialChangedEventArgs> MaterialChanged;
        public event EventHandler<SelectedMaterialChangedEventArgs> SelectedMaterialChanged;
        public event EventHandler<MaterialEditorOpenEventArgs> OpenMaterialEditorRequested;

        public async Task<ICadMaterial[]> GetAllMaterialsAsync(ICadDocument document)
        {
            ICadMaterial[] materials = await _apiDispatcher.InvokeAsync(() => GetAllMaterials(document), DispatchSource.External);

            return materials;
        }

        public RevitMaterial[] GetAllMaterials(ICadDocument document)
        {
            // The cast throws InvalidCastException for any ICadDocument that is not a
            // RevitDocument.
            RevitDocument revitDocument = (RevitDocument)document;

            revitDocument.VerifyAccess();

            return GetMaterialDictionary(revitDocument).Values.ToArray();
        }

        public async Task<(ICadMaterial material, MaterialImportResult result)> ImportMaterialAsync(ICadDocument document, string name, Eltador.Cad.Materials.Material material)
        {
            var (importedMaterial, importResult) = await _apiDispatcher.InvokeAsync(() =>
            {
                RevitDocument revitDocument = (RevitDocument)document;

                revitDocument.VerifyAccess();

                // The group merges the transactions opened by the creator and updater into one
                // undo entry; if an exception escapes before Assimilate, disposing the still-open
                // group rolls them back.
                using (TransactionGroup transactionGroup = new TransactionGroup(revitDocument.Document, Eltador.Localization.Revit.MaterialEdit_Import_Name))
                {
                    transactionGroup.Start();

                    // Name matching is case-insensitive, so importing "brick" updates an existing
                    // "Brick" rather than creating a second material.
                    RevitMaterial revitMaterial = GetOrCreateMaterial(revitDocument, name, out MaterialImportResult result);
                    // Graphics are updated on the native material before the wrapper writes the
                    // remaining properties.
                    _materialUpdater.UpdateGraphics(revitMaterial.Material, material);
                    revitMaterial.Write(material);

                    transactionGroup.Assimilate();

                    return (revitMaterial, result);
                }
            }, DispatchSource.External);

            return (material: importedMaterial, result: importResult);
        }

        public Task<string> SanitizeMaterialNameAsync(string materialName)
        {
            // A null name makes Regex.Replace throw ArgumentNullException rather than falling back
            // to the default name.
            string result = InvalidMaterialNameCharacterPattern.Replace(materialName, string.Empty);

            if (string.IsNullOrEmpty(result))
            {
                return Task.FromResult(DefaultMaterialName);
            }

            // Only the length is capped; a 300-character name keeps its first 246 characters,
            // while a 40-character name is left as is.
            int maxLength = Math.Min(result.Length, 246); // 230 for Revit + 16 for duplicate name indications (e.g. "##2")
            result = result.Substring(0, maxLength);

            return Task.FromResult(result);
        }

        public async Task<MaterialNameValidationResult> ValidateMaterialNameAsync(ICadDocument document, string materialName)
        {
            return await _apiDispatcher.InvokeAsync(() =>
            {
                RevitDocument revitDocument = (RevitDocument)document;

                revitDocument.VerifyAccess();

                // Counts every Material in the document, including ones without a generic
                // appearance, and compares case-insensitively; the name itself is always reported
                // as valid.
                int numberOfDuplicates = GetMaterials(revitDocument.Document).Count(m => m.Name.Equals(materialName, StringComparison.OrdinalIgnoreCase));

                return new MaterialNameValidationResult
                {
                    IsNameValid = true,
                    NumberOfNameDuplicates = numberOfDuplicates
                };
            }, DispatchSource.External);
        }

        public async Task<ICadMaterial[]> GetAppearanceGroupAsync(ICadMaterial material)
        {
            return await _apiDispatcher.InvokeAsync(() =>
            {
                RevitMaterial revitMaterial = (RevitMaterial)material;

                revitMaterial.VerifyAccess();

                ElementId appearanceAssetId = revitMaterial.Material.AppearanceAssetId;

                // Returns every cached material sharing the same appearance asset id, including
                // the given material itself; the indexer throws if the material's document has no
                // cache entry.
                return _allMaterials[material.Document].Values.Where(rm => rm.Material.AppearanceAssetId == appearanceAssetId).ToArray<ICadMaterial>();
            }, DispatchSource.External);
        }

        //Revit doesn't allow to select a material
        public Task SelectMaterialAsync(ICadMaterial material) => Task.FromResult(0);

        public async Task RequestOpenMaterialEditorAsync()
        {
            await OpenMaterialEditorRequested.InvokeAsync(this, new MaterialEditorOpenEventArgs());
        }

        public event EventHandler<AsyncEventArgs> OpenMaterialLibraryRequested;

        public async Task RequestOpenMaterialLibraryAsync()
        {
            await OpenMaterialLibraryRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        /// <summary>
        /// Finds an existing material by case-insensitive name or creates one, then returns its
        /// cached wrapper; result reports which of the two happened.
        /// </summary>
        private RevitMaterial GetOrCreateMaterial(RevitDocument document, string name, out MaterialImportResult result)
        {
            List<Material> materials = GetMaterials(document.Document);

            Material material = materials.FirstOrDefault(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

            if (material == null)
            {
                result = MaterialImportResult.MaterialCreated;
                material = _nativeMaterialCreator.CreateMaterial(document.Document, name);
            }
            else
            {
                result = MaterialImportResult.MaterialUpdated;

                if (!IsEditable(material))
                {
                    // A found material without a generic-schema appearance gets a generic
                    // appearance here, so that it passes IsEditable like newly created ones.
                    _nativeMaterialCreator.SetGenericAppearance(material);
                }
            }

            // If the document's cache does not exist yet, it is built now from a fresh scan that
            // includes this material; otherwise the id must already be in the cache, and First
            // throws InvalidOperationException when it is not.
            return GetMaterialDictionary(document).Values.First(m => m.ElementId == material.Id);
        }

        /// <summary>
        /// Rebuilds the cache contents of one document by comparing them with a full scan, then
        /// raises events for the differences.
        /// </summary>
        internal async Task SynchronizeAllMaterialsAsync(Document document)
        {
            RevitDocument revitDocument = _documents.Get(document);

            // A document that was never cached has nothing to compare against, so no events are
            // raised for it.
            if (!_allMaterials.TryGetValue(revitDocument, out Dictionary<ElementId, RevitMaterial> oldMaterials))
            {
                return;
            }

            List<Material> newMaterials = GetMaterials(document);
            HashSet<ElementId> newMaterialIds = new HashSet<ElementId>(newMaterials.Select(m => m.Id));

            // A cached entry counts as removed when its element is deleted or invalid, when its
            // appearance is no longer generic-schema, or when the scan no longer finds its id.
            List<RevitMaterial> removedMaterials = oldMaterials.Values
                .Where(m => !m.Material.IsValidObject || !IsEditable(m.Material) || !newMaterialIds.Contains(m.ElementId))
                .ToList();

            // Every surviving cached entry is treated as modified, not only ones that actually
            // changed, so MaterialChanged fires for each of them.
            List<RevitMaterial> modifiedMaterials = oldMaterials.Values.Except(removedMaterials).ToList();

            List<Material> addedMaterials = newMaterials.Where(newMaterial => !oldMaterials.ContainsKey(newMaterial.Id) && IsEditable(newMaterial)).ToList();

            // Example: the cache has ids 1, 2 and 3, and the scan finds 2, 3 and 4 with 3 no
            // longer generic; then 1 and 3 are removed, 2 is refreshed, and 4 is added if it is
            // editable.
            RemoveMaterials(removedMaterials, revitDocument);
            UpdateMaterials(modifiedMaterials);
            List<RevitMaterial> newRevitMaterials = AddMaterials(addedMaterials, revitDocument);

            await InvokeMaterialEventsAsync(removedMaterials, modifiedMaterials, newRevitMaterials);
        }

        private Dictionary<ElementId, RevitMaterial> GetMaterialDictionary(RevitDocument document)
        {
            if (_allMaterials.TryGetValue(document, out Dictionary<ElementId, RevitMaterial> result))
            {
                return result;
            }

            // Builds the cache from editable materials only, creating one wrapper per element id
            // through the factory.
            Dictionary<ElementId, RevitMaterial> materialDictionary = GetMaterials(document.Document)
                .Where(IsEditable)
                .ToDictionary(m => m.Id, m => _revitMaterialFactory.CreateMaterial(m, document));

            _allMaterials.Add(document, materialDictionary);

            return materialDictionary;
        }

        private static List<Material> GetMaterials(Document document)
        {
            // Returns every Material element in the document, whether editable or not.
            return new FilteredElementCollector(document)
                .OfClass(typeof(Material))
                .Cast<Material>()
                .ToList();
        }

        private void OnDocumentClosed(object sender, Eltador.Cad.Documents.DocumentClosedEventArgs e)
        {
            // Removing a document with no cache entry does nothing.
            _allMaterials.Remove(e.Document);
        }

        private List<RevitMaterial> EvaluateRemovedMaterials(DocumentChangedEventArgs e)
        {
            Document document = e.GetDocument();
            RevitDocument revitDocument = _documents.Get(document);

            // Deleted materials are found through IsValidObject rather than from deleted ids; the
            // indexer throws KeyNotFoundException if the document has no cache entry.
            return _allMaterials[revitDocument].Values
                .Where(m => !m.Material.IsValidObject || !IsEditable(m.Material))
                .ToList();
        }

        private List<RevitMaterial> EvaluateModifiedMaterials(DocumentChangedEventArgs e)
        {
            RevitDocument revitDocument = _documents.Get(e.GetDocument());

            // Materials are picked up when their shared appearance asset changed, matched by
            // AppearanceAssetId; the IsValidObject filter keeps deleted materials from being read.
            ICollection<ElementId> modifiedAppearanceAssetIds = e.GetModifiedElementIds(new ElementClassFilter(typeof(AppearanceAssetElement)));
            IEnumerable<RevitMaterial> byAppearance = _allMaterials[revitDocument].Values
                .Where(m => m.Material.IsValidObject)
                .Join(modifiedAppearanceAssetIds, mat => mat.Material.AppearanceAssetId, ap => ap, (mat, _) => mat);

            // Directly modified materials are kept only if already cached; uncached ones are
            // handled by EvaluateAddedMaterials instead.
            IEnumerable<RevitMaterial> updatedMaterials = e.GetModifiedElementIds(new ElementClassFilter(typeof(Material)))
                .Select(e.GetDocument().GetElement)
                .OfType<Material>()
                .Select(m => _allMaterials[revitDocument].TryGetValue(m.Id, out RevitMaterial revitMaterial) ? revitMaterial : null)
                .Where(x => x != null);

            // Union lets a material changed both directly and through its asset appear once, and
            // the final filter drops materials that are no longer editable, since
            // EvaluateRemovedMaterials reports those.
            return byAppearance.Union(updatedMaterials).Where(m => IsEditable(m.Material)).ToList();
        }

        private List<Material> EvaluateAddedMaterials(DocumentChangedEventArgs e)
        {
            Document document = e.GetDocument();
            RevitDocument revitDocument = _documents.Get(document);

            ElementClassFilter materialFilter = new ElementClassFilter(typeof(Material));
            IEnumerable<Material> addedMaterials = e.GetAddedElementIds(materialFilter)
                .Select(document.GetElement)
                .OfType<Material>()
                .Where(IsEditable);
            // A modified material that is not cached but now passes IsEditable, for example after
            // its asset switched to the generic schema, is reported as added.
            IEnumerable<Material> updatedMaterials = e.GetModifiedElementIds(materialFilter)
                .Select(document.GetElement)
                .OfType<Material>()
                .Where(m => !_allMaterials[revitDocument].ContainsKey(m.Id))
                .Where(IsEditable);

            return addedMaterials.Concat(updatedMaterials).ToList();
        }

        private void RemoveMaterials(List<RevitMaterial> removedMaterials, RevitDocument revitDocument)
        {
            foreach (RevitMaterial removedMaterial in removedMaterials)
            {
                _allMaterials[revitDocument].Remove(removedMaterial.ElementId);
            }
        }

        private static void UpdateMaterials(List<RevitMaterial> modifiedMaterials)
        {
            foreach (RevitMaterial revitMaterial in modifiedMaterials)
            {
                // Existing wrappers are refreshed in place, so references held by listeners stay
                // the same objects.
                revitMaterial.UpdateProperties();
            }
        }

        private async Task InvokeMaterialEventsAsync(List<RevitMaterial> removedMaterials, List<RevitMaterial> changedMaterials, List<RevitMaterial> addedMaterials)
        {
            // Handlers are awaited one at a time, with all removals first, then changes, then
            // additions.
            foreach (RevitMaterial revitMaterial in removedMaterials)
            {
                await MaterialRemoved.InvokeAsync(this, new MaterialRemovedEventArgs { Material = revitMaterial });
            }

            foreach (RevitMaterial revitMaterial in changedMaterials)
            {
                await MaterialChanged.InvokeAsync(this, new MaterialChangedEventArgs { Material = revitMaterial });
            }

            foreach (RevitMaterial revitMaterial in addedMaterials)
            {
                await MaterialAdded.InvokeAsync(this, new MaterialAddedEventArgs { Material = revitMaterial });
            }
        }

        private List<RevitMaterial> AddMaterials(List<Material> addedMaterials, RevitDocument revitDocument)
        {
            List<RevitMaterial> newRevitMaterials = new List<RevitMaterial>();

            foreach (Material material in addedMaterials)
            {
                RevitMaterial revitMaterial = _revitMaterialFactory.CreateMaterial(material, revitDocument);

                // Dictionary.Add throws ArgumentException if the id is already cached, so callers
                // pass only materials missing from the cache.
                _allMaterials[revitDocument].Add(material.Id, revitMaterial);
                newRevitMaterials.Add(revitMaterial);
            }

            return newRevitMaterials;
        }

        public static bool IsEditable(Material material)
        {
            // A material is editable only when its appearance asset element exists, has a
            // rendering asset, and that asset's base schema property is the string
            // "GenericSchema"; any missing link returns false.
            AppearanceAssetElement assetElement = material.Document.GetElement(material.AppearanceAssetId) as AppearanceAssetElement;
            var asset = assetElement?.GetRenderingAsset()?.FindByName(Autodesk.Revit.DB.Visual.SchemaCommon.BaseSchema);

            return asset is Autodesk.Revit.DB.Visual.AssetPropertyString propertyString && propertyString.Value == "GenericSchema";
        }
    }
}
