/*
 * Keeps a cache that maps the current model's native materials to their wrapper objects, and uses
 * it to list, import, validate and select materials for the CAD layer. The constructor subscribes
 * to document opening and seeds the cache from an already open document. OnDocumentOpening
 * registers this object as a materials observer and rebuilds the cache. Public async methods run
 * model work through the CAD dispatcher, after checking that the document is the current one.
 * Selection is set through a helper that raises a flag only while the host's current material is
 * assigned. Added and selection events are raised after the dispatcher work returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Localization;
using Eltador.Sketchup.Plugin.Export;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin
{
    /// <summary>
    /// Concrete implementation of <seealso cref="ICadMaterials"/> for the SketchUp Host
    /// </summary>
    public partial class SketchupMaterials : ICadMaterials, IMaterialsObserver, IEntityObserver
    {
        public bool AreMaterialEventsSupported => true;
        public TextureTransformationUnit TextureTransformationUnit => TextureTransformationUnit.Meter;
        #region Events

        public event EventHandler<MaterialAddedEventArgs> MaterialAdded;
        public event EventHandler<MaterialRemovedEventArgs> MaterialRemoved;
        public event EventHandler<MaterialChangedEventArgs> MaterialChanged;

        public event EventHandler<SelectedMaterialChangedEventArgs> SelectedMaterialChanged;
        public event EventHandler<MaterialEditorOpenEventArgs> OpenMaterialEditorRequested;
        public event EventHandler<AsyncEventArgs> OpenMaterialLibraryRequested;

        #endregion

        #region Fields

        private readonly ISketchupDocuments _documents;
        private readonly SketchupMaterialFactory _materialFactory;
        private readonly ICadDispatcher _cadDispatcher;
        private readonly ILogger _logger;
        private readonly ISketchupMaterialUpdater _materialUpdater;
        /// <summary>
        /// Keyed by the native material. It is cleared on each document open and filled only
        /// through AddMaterial, whose Dictionary.Add throws if the same native material is added
        /// twice.
        /// </summary>
        private readonly Dictionary<IMaterial, SketchupMaterial> _allMaterials = new Dictionary<IMaterial, SketchupMaterial>();
        private SketchupDocument _currentDocument;
        /// <summary>
        /// True only while SelectMaterialWithSuppressedSelectionEvent assigns Materials.Current. It
        /// is reset in a finally block, so an assignment that throws cannot leave it set.
        /// </summary>
        private bool _suppressSelectionEvent;

        #endregion

        #region Init

        public SketchupMaterials(ISketchupDocuments documents, SketchupMaterialFactory materialFactory, ICadDispatcher cadDispatcher, ILogger logger, ISketchupMaterialUpdater materialUpdater)
        {
            _documents = documents;
            _materialFactory = materialFactory;
            _cadDispatcher = cadDispatcher;
            _logger = logger;
            _materialUpdater = materialUpdater;

            // The subscription is made before seeding, so any later document also rebuilds the
            // cache through the same handler.
            _documents.DocumentOpening += OnDocumentOpening;

            // SingleOrDefault throws if more than one document exists. With none, the cache stays
            // empty until DocumentOpening fires.
            var document = _documents.GetAllDocuments().SingleOrDefault();
            if (document != null)
            {
                OnDocumentOpening(this, new DocumentOpenedEventArgs { Document = document });
            }
        }

        private void OnDocumentOpening(object sender, DocumentOpenedEventArgs e)
        {
            // The cast throws InvalidCastException if the opened document is not a
            // SketchupDocument.
            _currentDocument = (SketchupDocument)e.Document;
            var model = _currentDocument.Model;
            model.Materials.AddObserver(this);
            // The clear must come before repopulating, because AddMaterial would throw on a
            // material already cached, and entries from the previous document would stay behind.
            _allMaterials.Clear();
            foreach (var material in model.Materials.GetAllMaterials())
            {
                AddMaterial(material);
            }
        }
       
        #endregion

        public async Task<ICadMaterial[]> GetAllMaterialsAsync(ICadDocument document)
        {
            // Ensure that the materials are only accessed from the Main Thread
            return await _cadDispatcher.InvokeAsync(() =>
            {
                VerifyAccess(document);
                // ToArray returns a snapshot, so materials added later do not change the array
                // already handed out.
                return _allMaterials.Values.ToArray();
            });
        }

        public async Task<(ICadMaterial, MaterialImportResult)> ImportMaterialAsync(ICadDocument document, string name, Material material)
        {
            var (importedMaterial, result) = await _cadDispatcher.InvokeAsync(() =>
            {
                var model = GetVerifiedModel(document);

                // Lookup, creation, update and selection all run inside one operation labelled
                // with the localized undo step name.
                return model.RunOperation(Localization.SketchUp.MaterialEdit_Import_UndoStep_Name, () =>
                {
                    SketchupMaterial newMaterial;

                    // Matching is by display name, ignoring case. For example, importing "Oak"
                    // when "OAK" exists updates "OAK" and reports Replaced.
                    var nativeMaterial = GetNativeMaterial(model, name);

                    MaterialImportResult result;
                    if (nativeMaterial == null) {
                        
                        nativeMaterial = model.Materials.Add(name);
                        result = MaterialImportResult.Added;
                        
                        // Properties are applied before AddMaterial, so the wrapper is created
                        // from the already updated native material.
                        _materialUpdater.UpdateMaterial(nativeMaterial, material);

                        newMaterial = AddMaterial(nativeMaterial);
                    }
                    else 
                    {
                        result = MaterialImportResult.Replaced;
                        _materialUpdater.UpdateMaterial(nativeMaterial, material);
                        // Assumes the existing native material is already cached. The indexer
                        // throws KeyNotFoundException otherwise.
                        newMaterial = _allMaterials[nativeMaterial];
                    }

                    SelectMaterialWithSuppressedSelectionEvent(model, nativeMaterial);

                    return (newMaterial, result);
                });
            });

            // Events fire after the dispatcher call completes. MaterialAdded fires only for a new
            // material, while the selection event fires in both cases because the helper selected
            // the material without one.
            if (result == MaterialImportResult.Added)
            {
                await RaiseMaterialAddedAsync(importedMaterial);
            }

            await RaiseSelectedMaterialChangedAsync(importedMaterial);

            return (importedMaterial, result);
        }

        private IMaterial GetNativeMaterial(IModel model, string name)
        {
            // If several materials share the name in different casing, the first one enumerated
            // wins.
            return model.Materials.GetAllMaterials().FirstOrDefault(m =>
                m.DisplayName.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public Task<string> SanitizeMaterialNameAsync(string materialName)
        {
            // Caps the name at 29990 characters. A name of 30000 characters keeps its first 29990,
            // and shorter names are returned unchanged.
            var length = Math.Min(materialName.Length, 29990);
            return Task.FromResult(materialName.Substring(0, length));
        }

        public async Task<MaterialNameValidationResult> ValidateMaterialNameAsync(ICadDocument document, string materialName)
        {
            return await _cadDispatcher.InvokeAsync(() =>
            {
                var model = GetVerifiedModel(document);
                // Names are never rejected. The duplicate count ignores case, so existing "Brick"
                // and "brick" give 2 for "BRICK".
                return new MaterialNameValidationResult
                {
                    IsNameValid = true,
                    NumberOfNameDuplicates = model.Materials.GetAllMaterials().Count(m => m.DisplayName.Equals(materialName, StringComparison.OrdinalIgnoreCase))
                };
            });
        }

        public Task<ICadMaterial[]> GetAppearanceGroupAsync(ICadMaterial material)
        {
            // Each material forms its own appearance group of one.
            return Task.FromResult(new[] { material });
        }

        public async Task SelectMaterialAsync(ICadMaterial material)
        {
            // A null material is a no-op rather than an error.
            if (material == null) return;

            var sketchupMaterial = material as SketchupMaterial;
            if (sketchupMaterial == null) {
                throw new ArgumentException("Only SketchupMaterials can be selected", nameof(material));
            }
            
            // Unlike import, no SelectedMaterialChanged event is raised here.
            await _cadDispatcher.InvokeAsync(() =>
            {
                sketchupMaterial.VerifyAccess();
                SelectMaterialWithSuppressedSelectionEvent(sketchupMaterial.Material.Model, sketchupMaterial.Material);
            });
          
        }

        /// <summary>
        /// Selecting a material in the SketchUp will trigger the <see cref="IMaterialsObserver.OnMaterialSetCurrent"/> event.
        /// This, in turn will trigger a <see cref="SelectedMaterialChanged"/> event.
        /// To prevent an infinite loop of <see cref="SelectMaterialAsync"/> being triggered, this method won't call the <see cref="SelectedMaterialChanged"/> event.
        /// </summary>
        private void SelectMaterialWithSuppressedSelectionEvent(IModel model, IMaterial material)
        {
            try {
                _suppressSelectionEvent = true;
                model.Materials.Current = material;
            }
            finally {
                _suppressSelectionEvent = false;
            }
        }

        public async Task RequestOpenMaterialEditorAsync()
        {
            ICadMaterial selectedMaterial;
            // Without an active SketchUp document, handlers receive a null selected material.
            var activeDocument = _documents.ActiveDocument as SketchupDocument;
            if (activeDocument != null)
            {
                var material = activeDocument.Model.Materials.Current;
                selectedMaterial = GetCadMaterial(material);
            }
            else
            {
                selectedMaterial = null;
            }
            await OpenMaterialEditorRequested.InvokeAsync(this, new MaterialEditorOpenEventArgs { SelectedMaterial = selectedMaterial });
        }

        public async Task RequestOpenMaterialLibraryAsync()
        {
            await OpenMaterialLibraryRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        /// <inheritdoc />
        ///
        /// This is needed, because the OnMaterialChange doesn't seem to be called
        /// for pasted materials
        public void OnMaterialUndoRedo(IMaterial material)
        {
            OnMaterialChange(material);
        }
        
        private ICadMaterial GetCadMaterial(IMaterial material)
        {
            if (material == null)
            {
                return null;
            }
            // Models from the Library don't register as Materials, this is a special case when dealing with drag&drop stuff
            if (material.Model == null)
            {
                return _materialFactory.CreateLibraryMaterial(material); 
            }
            // Materials belonging to a model must already be cached, or the indexer throws.
            return _allMaterials[material];
        }

        public void OnChangeEntity(IEntity entity)
        {
            // Only live attribute dictionaries are handled. The material is found two parents up
            // from the dictionary; anything else there is ignored.
            if (entity is IAttributeDictionary && !entity.IsDeleted)
            {
                // The entity is the "Eltador Sync data" container
                var material = entity?.Parent?.Parent as IMaterial;
                if (material != null)
                {
                    OnMaterialChange(material);
                }
            }
        }

        public void OnEraseEntity(IEntity entity)
        {
            // magically works and gives us a MaterialRemoved Event after we delete the "Eltador-Sync-Data" from the Material 
        }

        private SketchupMaterial AddMaterial(IMaterial material)
        {
            // Defensive Programming for the overwrite case. In rare case of dead lock from clicking yes-to-all when overwriting existing materials. 
            var syncDataContainer = material.AttributeDictionary("Eltador.Material", false);
            // The dictionary may be null when the material has none, in which case nothing is
            // observed. When present, its changes reach OnChangeEntity.
            syncDataContainer?.AddObserver(this);

            // The wrapper is bound to whichever document is current at the time of the call.
            var sketchupMaterial = _materialFactory.CreateMaterial(_currentDocument, material);

            _allMaterials.Add(material, sketchupMaterial);

            return sketchupMaterial;
        }

        private Task RaiseMaterialAddedAsync(ICadMaterial cadMaterial)
        {
            // Installs a dispatcher synchronization context on the calling thread before the
            // handlers run.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            return MaterialAdded.InvokeAndCatchAsync(this, new MaterialAddedEventArgs { Material = cadMaterial }, _logger);
        }

        private Task RaiseSelectedMaterialChangedAsync(ICadMaterial cadMaterial)
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            return SelectedMaterialChanged.InvokeAndCatchAsync(this, new SelectedMaterialChangedEventArgs { SelectedMaterial = cadMaterial }, _logger);
        }

        private void VerifyAccess(ICadDocument document)
        {
            GetVerifiedModel(document);
        }

        private IModel GetVerifiedModel(ICadDocument document)
        {
            // The cast throws for non-SketchUp documents. VerifyAccess runs before the identity
            // check.
            var sketchupDocument = (SketchupDocument) document;
            sketchupDocument.VerifyAccess();

            // There is currently only ever the one model no matter what document is passed
            if (document != _currentDocument)
            {
                // Any document other than the one last opened is rejected, even a valid
                // SketchupDocument.
                throw new DocumentInaccessibleException(document);
            }

            return sketchupDocument.Model;
        }
    }
}
