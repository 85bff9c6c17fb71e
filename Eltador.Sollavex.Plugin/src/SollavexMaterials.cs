/*
 * Keeps a list of wrapped materials for every open document, built from the material API's
 * entries. It answers the CAD side's queries, imports and name checks from that list. Document
 * open and close events fill and drop a document's list. Material list and content changes are
 * forwarded for synchronization only when the active document is new and not being activated. Work
 * touching the list or the API runs through the CAD dispatcher for the document, and imports
 * either replace a same-named material in place or create a new one and raise MaterialAdded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.FileSystem;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Dispatching;
using Eltador.Sollavex.Plugin.Material.Conversion;
using Eltador.Sollavex.Plugin.Models;
using MaterialEntry = Eltador.Sollavex.Plugin.Models.MaterialEntry;

namespace Eltador.Sollavex.Plugin
{
    public partial class SollavexMaterials : ISollavexMaterials, ICadMaterials
    {
        private readonly IWrappedMaterialApi _materialApi;
        private readonly ISollavexDocuments _documents;
        private readonly ICadMaterialFactory _materialFactory;
        private readonly ICadDispatcher _cadDispatcher;
        private readonly IWrappedNameValidationApi _nameValidationApi;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;

        /// <summary>
        /// An entry exists only between DocumentOpening and DocumentClosing for that document;
        /// indexing it for any other document throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ICadDocument, List<SollavexMaterial>> _materials =
            new Dictionary<ICadDocument, List<SollavexMaterial>>();

        public SollavexMaterials(
            IWrappedMaterialApi materialApi,
            ISollavexDocuments documents,
            ICadMaterialFactory materialFactory,
            ICadDispatcher cadDispatcher,
            IWrappedNameValidationApi nameValidationApi,
            IFileSystemProvider fileSystemProvider,
            ILogger logger)
        {
            _materialApi = materialApi;
            _documents = documents;
            _materialFactory = materialFactory;
            _cadDispatcher = cadDispatcher;
            _nameValidationApi = nameValidationApi;
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;

            _documents.DocumentOpening += (sender, args) => OnDocumentOpening(args.Document);
            _documents.DocumentClosing += (sender, args) => OnDocumentClosing(args.Document);

            // Both material events feed the same handler with the new entry array.
            _materialApi.MaterialListChanged += (sender, args) => OnMaterialsChanged(args.Materials);
            _materialApi.MaterialContentChanged += (sender, args) => OnMaterialsChanged(args.Materials);
        }

        public event EventHandler<MaterialAddedEventArgs> MaterialAdded;

        public event EventHandler<MaterialRemovedEventArgs> MaterialRemoved;

        public event EventHandler<MaterialChangedEventArgs> MaterialChanged;

        public event EventHandler<SelectedMaterialChangedEventArgs> SelectedMaterialChanged;

        public event EventHandler<MaterialEditorOpenEventArgs> OpenMaterialEditorRequested;

        public event EventHandler<AsyncEventArgs> OpenMaterialLibraryRequested;

        public bool AreMaterialEventsSupported => true;

        public TextureTransformationUnit TextureTransformationUnit => TextureTransformationUnit.Meter;

        public Task<ICadMaterial[]> GetAllMaterialsAsync(ICadDocument document) =>
            _cadDispatcher.InvokeAsync(document, () => _materials[document].Cast<ICadMaterial>().ToArray());

        /// <summary>
        /// Each material forms an appearance group of its own.
        /// </summary>
        public Task<ICadMaterial[]> GetAppearanceGroupAsync(ICadMaterial material) =>
            Task.FromResult(new[] { material });

        public Task SelectMaterialAsync(ICadMaterial material) => Task.FromResult(0);

        public Task RaiseOpenMaterialEditorRequestedAsync() =>
            OpenMaterialEditorRequested.InvokeAsync(this, new MaterialEditorOpenEventArgs());

        public Task RaiseOpenMaterialLibraryRequestedAsync() =>
            OpenMaterialLibraryRequested.InvokeAsync(this, new AsyncEventArgs());

        private void OnDocumentOpening(ICadDocument document)
        {
            // Replaces any list already stored for the document with a fresh one built from every
            // entry; the factory must return SollavexMaterial instances or the Cast throws.
            _materials[document] = GetAllMaterials(document);
        }

        private void OnDocumentClosing(ICadDocument document)
        {
            _materials.Remove(document);
        }

        private void OnMaterialsChanged(MaterialEntry[] newMaterials)
        {
            // Changes are applied to the active document only; a missing active document, or one
            // that is not an ISollavexDocument, ignores them.
            var document = _documents.ActiveDocument as ISollavexDocument;
            if (document is null)
            {
                return;
            }

            var (isActivatingDocument, isNewDocument) = document.GetRefreshedState();

            // Proceeds only for a new document that is not being activated: (false, true)
            // synchronizes, while (true, true) or (false, false) returns.
            if (isActivatingDocument || !isNewDocument)
            {
                return;
            }

            SynchronizeMaterials(document, newMaterials);
        }

        private async Task RaiseEventsAsync(IEnumerable<EventArgs> events)
        {
            // Handlers run one after another, each awaited before the next, so listeners see
            // events in list order; args of any other type are skipped.
            foreach (var event_ in events)
            {
                switch (event_)
                {
                    case MaterialAddedEventArgs added:
                        await MaterialAdded.InvokeAndCatchAsync(this, added, _logger);
                        break;
                    case MaterialChangedEventArgs changed:
                        await MaterialChanged.InvokeAndCatchAsync(this, changed, _logger);
                        break;
                    case MaterialRemovedEventArgs removed:
                        await MaterialRemoved.InvokeAndCatchAsync(this, removed, _logger);
                        break;
                }
            }
        }

        /// <summary>
        /// Except uses set semantics, so every result is distinct. Example: newIds [1,2,3] and
        /// oldIds [2,3,4] give Added [1], Removed [4] and Duplicates [2,3], the ids present in both
        /// lists.
        /// </summary>
        private static (int[] Added, int[] Removed, int[] Duplicates) DiffMaterialIds(int[] newIds, int[] oldIds)
        {
            var added = newIds.Except(oldIds).ToArray();
            var removed = oldIds.Except(newIds).ToArray();
            var duplicates = newIds.Except(added).ToArray();

            return (added, removed, duplicates);
        }

        private List<SollavexMaterial> GetAllMaterials(ICadDocument document)
        {
            return _materialApi
                .GetAllMaterialEntries(false)
                .Select(entry => _materialFactory.CreateMaterial(document, entry))
                .Cast<SollavexMaterial>()
                .ToList();
        }

        public async Task<(ICadMaterial, MaterialImportResult)> ImportMaterialAsync(
            ICadDocument document,
            string name,
            Cad.Materials.Material material)
        {
            var (cadMaterial, result) = await _cadDispatcher.InvokeAsync<(SollavexMaterial, MaterialImportResult)>(document, () =>
            {
                // Renaming happens before the lookup, so the same-name match and the conversion
                // both use the requested name.
                material.Name = name;

                // Names match ignoring case, so importing "Steel" over an existing "steel"
                // replaces it instead of adding a second material.
                var existingCadMaterial =
                    _materials[document].FirstOrDefault(m => m.Name.Equals(material.Name, StringComparison.OrdinalIgnoreCase));
                if (existingCadMaterial != null)
                {
                    // Import reads and writes directly, since this already runs inside the
                    // dispatcher call; the replaced wrapper stays in the cache and no event is
                    // raised for it here.
                    existingCadMaterial.Import(material);

                    return (existingCadMaterial, MaterialImportResult.Replaced);
                }

                var nativeMaterial = MaterialConverter.ConvertImportedCadMaterialToNativeMaterial(
                    material,
                    _fileSystemProvider,
                    _logger);
                var success = _materialApi.TryCreateMaterial(nativeMaterial, out var materialEntry);

                if (!success)
                {
                    // Thrown before anything is added to the cache, so a failed creation leaves
                    // the document's list unchanged.
                    throw new InvalidOperationException("Material creation failed");
                }

                var createdMaterial = (SollavexMaterial)_materialFactory.CreateMaterial(document, materialEntry);
                // Cached at once, so a later import of the same name into this document finds this
                // wrapper and replaces it rather than creating another.
                _materials[document].Add(createdMaterial);

                return (createdMaterial, MaterialImportResult.Added);
            });

            // Raised after the dispatcher call has completed, outside the document work;
            // replacements raise nothing here.
            if (result == MaterialImportResult.Added)
            {
                // The add event must be raised by us
                await MaterialAdded.InvokeAsync(
                    this,
                    new MaterialAddedEventArgs { Material = cadMaterial });
            }

            return (cadMaterial, result);
        }

        public Task<string> SanitizeMaterialNameAsync(string materialName)
        {
            // Only truncates: a 60-character name becomes its first 54 characters, and a
            // 10-character name is returned unchanged; no characters are removed or replaced.
            const int maxChars = 54;

            var charCount = Math.Min(materialName.Length, maxChars);
            return Task.FromResult(materialName.Substring(0, charCount));
        }

        public Task<MaterialNameValidationResult> ValidateMaterialNameAsync(
            ICadDocument document,
            string materialName)
        {
            return _cadDispatcher.InvokeAsync(document, () =>
            {
                // Names are expected to be sanitized first; NameTooLong is treated as a caller
                // error, and any result not listed throws.
                switch (_nameValidationApi.ValidateName(materialName))
                {
                    case NameValidationResult.Valid:
                        return new MaterialNameValidationResult
                        {
                            IsNameValid = true,
                            NumberOfNameDuplicates = 0,
                        };
                    // A duplicate always reports exactly one duplicate, whatever the real count.
                    case NameValidationResult.Duplicate:
                        return new MaterialNameValidationResult
                        {
                            IsNameValid = false,
                            NumberOfNameDuplicates = 1,
                        };
                    case NameValidationResult.NameTooLong:
                        throw new ArgumentException("Materialname is not sanitized.", nameof(materialName));
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            });
        }
    }
}
