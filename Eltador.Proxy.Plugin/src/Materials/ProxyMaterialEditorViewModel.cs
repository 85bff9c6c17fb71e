/*
 * Connects the shared material editor to host CAD materials. A host selection loads that material
 * into the editor, edits are written back to it, and the edited material is pushed to the material
 * list and to the current rendering session. Selection events, entry changes and document changes
 * arrive through weak event subscriptions set up in the constructor. Loading goes through a
 * one-slot semaphore, so pending edits of the previous material are saved before the next one is
 * read, and each load finishes before another starts. Saving and exporting both build a fresh
 * material of the chosen type from fallback settings and let each enabled panel fill in its part.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Eltador.Cad;
using Eltador.Cad.Materials;
using Eltador.ExtensionMethods;
using Eltador.Gui.Materials;
using Eltador.Localization;
using Eltador.Materials;
using Eltador.Materials.ExchangeableExport;
using Eltador.Materials.ExchangeableImport;
using Eltador.Materials.Listing;

namespace Eltador.Proxy.Plugin.Materials
{
    public partial class ProxyMaterialEditorViewModel : MaterialEditorViewModel
    {
        /// <summary>
        /// The eight property panels in constructor order. Loading hands each panel the material
        /// that was read; saving lets only the enabled panels write into the new material. Grass
        /// and carpet are two instances of the same panel type.
        /// </summary>
        private readonly IProxyMaterialViewModel[] _constituentModels;
        private readonly IEltadorUiDispatcher _eltadorDispatcher;
        private readonly CurrentRenderingSessionProvider _renderingSessionProvider;
        private readonly ILogger _logger;
        /// <summary>
        /// The CAD material the panels currently show and that saves write into. It is null when
        /// nothing is loaded or a load failed, and then SendToEltador, SaveMaterialAsync and
        /// CreateExportedMaterial return without doing anything.
        /// </summary>
        private ICadMaterial _cadMaterialInUse;
        /// <summary>
        /// Set at the very start of every load, before the lock is taken, so
        /// IsReferencingSelectedMaterial already follows the newest selection while an older load
        /// is still running or waiting.
        /// </summary>
        private ICadMaterial _selectedCadMaterial;
        
        private readonly ProxyMaterialEntryProvider _materialEntryProvider;
        private readonly CadMaterialConverter _cadMaterialConverter;

        /// <summary>
        /// Initial and maximum count of one. It serializes LoadMaterialAsync, so the save of
        /// pending edits and the following read never interleave with another load.
        /// </summary>
        private readonly SemaphoreSlim _loadMaterialLock = new SemaphoreSlim(1, 1);

        public ProxyMaterialEditorViewModel(IInteractionProvider interactionProvider,
            IEltadorUiDispatcher eltadorDispatcher,
            IProjectSettings projectSettings,
            IExchangeableMaterialExporter exchangeableMaterialExporter,
            IMaterialImporter materialImporter,
            ProxyAlbedoMaterialViewModel albedoProperties,
            ProxyIlluminationMaterialViewModel illuminationProperties,
            ProxyTransparencyMaterialViewModel transparencyProperties,
            ProxyBumpMaterialViewModel bumpProperties,
            ProxyReflectiveMaterialViewModel reflectiveProperties,
            ProxyWaterMaterialViewModel waterProperties,
            ProxyGrassMaterialViewModel grassProperties,
            ProxyGrassMaterialViewModel carpetProperties,
            LegacyTextureMaskExtraction textureMaskExtraction,
            IMaterialEntrySelectionHandler materialEntrySelectionHandler,
            CurrentRenderingSessionProvider renderingSessionProvider,
            ProxyMaterialEntryProvider materialEntryProvider,
            CadMaterialConverter cadMaterialConverter,
            ILogger logger)
            : base(interactionProvider, eltadorDispatcher, projectSettings, exchangeableMaterialExporter,
                materialImporter,
                albedoProperties, illuminationProperties, transparencyProperties, bumpProperties, reflectiveProperties, waterProperties, grassProperties, carpetProperties,
                textureMaskExtraction)
        {
            _eltadorDispatcher = eltadorDispatcher;
            _renderingSessionProvider = renderingSessionProvider;
            _logger = logger;
            _materialEntryProvider = materialEntryProvider;
            _cadMaterialConverter = cadMaterialConverter;
            _constituentModels = new IProxyMaterialViewModel[]
            {
                albedoProperties, illuminationProperties, transparencyProperties, bumpProperties,
                reflectiveProperties, waterProperties, grassProperties, carpetProperties
            };
            
            // WPF weak event managers hold only weak references to this view model, so the
            // selection handler and the entry provider do not keep it alive.
            WeakEventManager<IMaterialEntrySelectionHandler, EntrySelectedEventArgs>.AddHandler(
                materialEntrySelectionHandler, nameof(IMaterialEntrySelectionHandler.EntrySelected),
                OnEntrySelected);

            WeakEventManager<ProxyMaterialEntryProvider, MaterialEntryChangeEventArgs>.AddHandler(materialEntryProvider,
                nameof(ProxyMaterialEntryProvider.MaterialEntriesChanged), OnMaterialEntriesChanged);
            WeakEventManager<ProxyMaterialEntryProvider, EventArgs>.AddHandler(materialEntryProvider,
                nameof(ProxyMaterialEntryProvider.MaterialEntryCollectionChanged), OnMaterialEntryCollectionChanged);

            // Editing starts disabled and shows the no-selection help text until a material is
            // loaded.
            ResetMaterialEditingState();
        }
        
        /// <summary>
        /// A changed editor document switches editing off. The fields and panels keep whatever they
        /// last loaded.
        /// </summary>
        private void OnMaterialEntryCollectionChanged(object sender, EventArgs e)
        {
            ResetMaterialEditingState();
        }

        private void OnEntrySelected(object sender, EntrySelectedEventArgs e)
        {
            // Selections that arrive after disposal are ignored.
            if (Disposed)
            {
                return;
            }

            // Fire-and-forget, because the event handler cannot await. LoadMaterialAsync catches
            // and logs its own failures.
            _ = LoadSelectedEntryAsync();

            async Task LoadSelectedEntryAsync()
            {
                // UpdatingMaterial stays true for the whole load, including the wait for the lock
                // and any save of the previous material. The finally block clears it again.
                UpdatingMaterial = true;
                try
                {
                    await LoadMaterialAsync(e.Id);
                }
                finally
                {
                    UpdatingMaterial = false;
                }
            }
        }

        private async Task LoadMaterialAsync(MaterialEntryId id)
        {
            _selectedCadMaterial = ProxyMaterialEntryProvider.ExtractMaterialInstance(id);
            
            await _loadMaterialLock.WaitAsync();
            try
            {
                // Edits to the previous material are written to it before the panels are
                // overwritten. For example, selecting B after editing A saves A first.
                if (HasChanges)
                {
                    await SaveMaterialAsync();
                }

                if (id != null)
                {
                    ICadMaterial cadMaterial = ProxyMaterialEntryProvider.ExtractMaterialInstance(id);
                    _cadMaterialInUse = cadMaterial;
                    // The read happens before BeginLoading, so a read failure leaves the panels
                    // untouched and goes to the general catch below.
                    Material material = await cadMaterial.ReadAsync();

                    // BeginLoading and EndLoading bracket every field and panel update. The
                    // finally block makes sure EndLoading runs even when a panel throws.
                    BeginLoading();
                    try
                    {
                        MaterialName = cadMaterial.Name;
                        MaterialEditingEnabled = true;
                        MaterialEditingDisabledText = string.Empty;
                        // An unlisted material class throws ArgumentOutOfRangeException here. That
                        // exception lands in the general catch, which switches editing off.
                        Type.ActiveValue = ToMaterialType(material);
                        
                        foreach (IProxyMaterialViewModel model in _constituentModels)
                        {
                            model.LoadMaterial(material);
                        }
                    }
                    finally
                    {
                        EndLoading();
                    }
                }
                else
                {
                    // A null id means the selection was cleared, so every panel is loaded with
                    // null and editing is disabled.
                    BeginLoading();

                    _cadMaterialInUse = null;
                    MaterialName = null;
                    ResetMaterialEditingState();

                    foreach (IProxyMaterialViewModel model in _constituentModels)
                    {
                        model.LoadMaterial(null);
                    }

                    EndLoading();
                }
            }
            catch (ObjectInvalidException ex)
            {
                // Unlike the general catch, this one leaves _cadMaterialInUse and the editing
                // state as the load had set them.
                _logger.LogWarning("Tried to load invalidated material (" + ex.ObjectName + ")");
            }
            catch (Exception ex)
            {
                // The panels do not show the material in use, so editing is switched off and no
                // edit of them is written into it.
                _cadMaterialInUse = null;
                ResetMaterialEditingState();
                _logger.LogException(ex);
            }
            finally
            {
                // Released on every path, including both catch branches, so a failed load does not
                // block the next one.
                _loadMaterialLock.Release();
            }
        }

        protected override bool IsReferencingSelectedMaterial(MaterialEntryId entryId)
        {
            // The operands are interface-typed, so == compares references with the material of the
            // latest selection.
            return ProxyMaterialEntryProvider.ExtractMaterialInstance(entryId) == _selectedCadMaterial;
        }
        
        /// <summary>
        /// True only for an entry whose material exists but has no document. A null id gives false.
        /// </summary>
        private bool IsLibraryMaterial(MaterialEntryId id)
        {
            ICadMaterial material = ProxyMaterialEntryProvider.ExtractMaterialInstance(id);
            return material != null && material.Document == null;
        }

        /// <summary>
        /// Maps the runtime class of the material that was read to the editor type, using is-checks
        /// in this order. Any other class throws.
        /// </summary>
        private static EltadorMaterialType ToMaterialType(Material material)
        {
            if (material is DefaultMaterial)
            {
                return EltadorMaterialType.DEFAULT;
            }
            if (material is CarpetMaterial)
            {
                return EltadorMaterialType.CARPET;
            }
            if (material is ClearcoatMaterial)
            {
                return EltadorMaterialType.CLEARCOAT;
            }
            if (material is FoliageMaterial)
            {
                return EltadorMaterialType.FOLIAGE;
            }
            if (material is WaterMaterial)
            {
                return EltadorMaterialType.WATER;
            }
            if (material is Cad.Materials.GrassMaterial)
            {
                return EltadorMaterialType.GRASS;
            }
            if (material is SelfIlluminatedMaterial)
            {
                return EltadorMaterialType.SELF_ILLUMINATED;
            }

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Without a loaded material there is no target for the list update or the session
        /// overwrite.
        /// </summary>
        protected override void SendToEltador()
        {
            if (_cadMaterialInUse == null)
            {
                return;
            }
            
            // Fire-and-forget; SaveMaterialAndNotifyEltadorAsync catches and logs its own
            // failures.
            _ = SaveMaterialAndNotifyEltadorAsync();
        }

        /// <summary>
        /// Called from LoadMaterialAsync while the lock is held. It writes the current editor state
        /// into the loaded CAD material.
        /// </summary>
        private async Task SaveMaterialAsync()
        {
            if (_cadMaterialInUse == null)
            {
                return;
            }

            Material material = CreateAndUpdateCorrectTypeMaterial();
            // HasChanges is cleared before the write starts. A write failure below is only logged.
            HasChanges = false;

            try
            {
                await _cadMaterialInUse.WriteAsync(material);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Unable to save material " + material.Name);
            }
        }

        /// <summary>
        /// The result holds only what the enabled panels write. Any setting a disabled panel would
        /// write keeps the fallback value from CreateCorrectTypeMaterial.
        /// </summary>
        private Material CreateAndUpdateCorrectTypeMaterial()
        {
            Material correctTypeMaterial = CreateCorrectTypeMaterial();

            foreach (var materialModel in _constituentModels.Where(m => m.IsEnabled.ActiveValue))
            {
                materialModel.UpdateMaterial(correctTypeMaterial);
            }

            return correctTypeMaterial;
        }

        private Material CreateCorrectTypeMaterial()
        {
            // The type chosen in the editor decides the class, not the type of the loaded
            // material. Switching the type therefore changes the material's class on the next save
            // or export.
            var eltadorMaterialType = Type.ActiveValue;
            Material material;
            switch (eltadorMaterialType)
            {
                case EltadorMaterialType.DEFAULT:
                    material = new DefaultMaterial { Albedo = FallbackAlbedo, Reflection = MaterialConstants.FallbackReflectionSettings };
                    break;
                case EltadorMaterialType.GRASS:
                    material = new Cad.Materials.GrassMaterial { Albedo = FallbackAlbedo, Reflection = FallbackBasicReflection, Straw = MaterialKeywordConstants.GrassStrawSettings };
                    break;
                case EltadorMaterialType.WATER:
                    // WATER takes the predefined water material object instead of building a new
                    // one.
                    material = MaterialKeywordConstants.WaterMaterial;
                    break;
                case EltadorMaterialType.FOLIAGE:
                    material = new FoliageMaterial { Albedo = FallbackAlbedo, Reflection = FallbackBasicReflection };
                    break;
                case EltadorMaterialType.CLEARCOAT:
                    material = new ClearcoatMaterial { Albedo = FallbackAlbedo, Reflection = MaterialConstants.FallbackReflectionSettings };
                    break;
                case EltadorMaterialType.CARPET:
                    material = new CarpetMaterial { Albedo = FallbackAlbedo, Reflection = FallbackBasicReflection, Straw = MaterialKeywordConstants.CarpetStrawSettings };
                    break;
                case EltadorMaterialType.SELF_ILLUMINATED:
                    material = new SelfIlluminatedMaterial
                    {
                        Albedo = FallbackAlbedo,
                        Reflection = FallbackBasicReflection,
                        Illumination = new IlluminationSettings { Color = MaterialConstants.EmissiveColorFallback, Strength = MaterialConstants.EmissiveStrengthFallback }
                    };
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            // Requires _cadMaterialInUse to be non-null; every caller checks this first, except
            // SaveMaterialAndNotifyEltadorAsync, which is reached through SendToEltador.
            material.Name = _cadMaterialInUse.Name;

            return material;
        }

        // The settings each material type requires start at the fallbacks; the material view
        // models then overwrite them from the editor's fields.
        private static AlbedoSettings FallbackAlbedo => new ColorAlbedoSettings { Color = MaterialConstants.AlbedoColorFallback };

        /// <summary>
        /// Expression-bodied, so each access builds a new instance and no two materials share these
        /// settings objects.
        /// </summary>
        private static BasicReflectionSettings FallbackBasicReflection => new BasicReflectionSettings
        {
            Roughness = MaterialConstants.FallbackRoughnessSettings,
            Specular = MaterialConstants.SpecularFallback
        };

        protected override void RefreshMaterial(MaterialEntryId materialEntryId)
        {
            // Reloads through the same locked path, so pending edits are saved before the material
            // is read again.
            _ = LoadMaterialAsync(materialEntryId);
        }

        protected override ExportedMaterial CreateExportedMaterial()
        {
            // There is nothing to export without a loaded material, so callers get null.
            if (_cadMaterialInUse == null)
            {
                return null;
            }
            
            Material material = CreateAndUpdateCorrectTypeMaterial();
            // Exports the current editor state, including unsaved edits, without writing it to the
            // CAD material.
            return _cadMaterialConverter.Convert(material);
        }

        /// <summary>
        /// Used at construction, on document changes, on a cleared selection and after a failed
        /// load.
        /// </summary>
        private void ResetMaterialEditingState()
        {
            MaterialEditingEnabled = false;
            MaterialEditingDisabledText = Localization.MaterialEditor.NoSelection_HelpText;
        }

        /// <summary>
        /// Pushes the editor state to the material list and to the active rendering session. It
        /// does not write the CAD material itself.
        /// </summary>
        private async Task SaveMaterialAndNotifyEltadorAsync()
        {
            UpdatingMaterial = true;
            try
            {
                // Captured once, so both updates below target the same material even if a load
                // replaces _cadMaterialInUse during the awaits.
                ICadMaterial cadMaterial = _cadMaterialInUse;
                Material material = CreateAndUpdateCorrectTypeMaterial();
                // Refreshes the list entries of every material in this material's appearance
                // group.
                await _materialEntryProvider.UpdateMaterialEntryWithOverridesAsync(cadMaterial, material);
                
                var session = _renderingSessionProvider.CurrentSession;
                // Without a current session, a completed task is awaited, so only the list is
                // updated.
                await (session?.OverwriteMaterialAsync(cadMaterial, material) ?? Task.FromResult(0));
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
            finally
            {
                UpdatingMaterial = false;
            }
        }
    }
}
