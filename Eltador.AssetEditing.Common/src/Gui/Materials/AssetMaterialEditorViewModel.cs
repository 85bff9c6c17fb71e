/*
 * Edits one material package of the active asset project through a set of constituent view models.
 * Selecting an entry, or a call to Refresh or RefreshMaterial, finds the package by filename and
 * unpacks it. Its textures are written to a per-project temp folder, and the material is pushed
 * into the name, type, double-sided and constituent settings. When the base class calls
 * SendToEltador, a timer defers the write: on its tick the settings are packed into a new package
 * and offered to the project, and an accepted package becomes the selection. A project switch, or
 * a change to its source model, drops the selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Eltador.ContentTooling.Common.IO;
using Eltador.ContentTooling.Localization;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Gui.Materials;
using Eltador.Materials.Listing;
using Eltador.FileFormats;
using IExchangeableMaterialExporter = Eltador.Materials.ExchangeableExport.IExchangeableMaterialExporter;
using Eltador.Materials.ExchangeableImport;
using Eltador.Gui.Materials.Textures;
using Eltador.EltadorSettings;
using Eltador.Materials;
using GlmSharp;

namespace Eltador.ContentTooling.Common.Gui.Materials
{
    public class AssetMaterialEditorViewModel : MaterialEditorViewModel
    {
        private readonly IActiveAssetProjectProvider _activeAssetProjectProvider;

        private readonly IMaterialEntrySelectionHandler _materialEntrySelectionHandler;

        private readonly ExchangeableMaterialTextureFilesHelper _exchangeableMaterialTextureFilesHelper;

        /// <summary>
        /// Every constituent loads from each unpacked material, but on save only those whose
        /// IsEnabled is on write into the new material; grass and carpet are two separate instances
        /// of the same grass view model type.
        /// </summary>
        private readonly List<IAssetMaterialViewModel> _constituentModels;

        /// <summary>
        /// Root for unpacked textures: the system temp path plus Eltador and AssetMaterials, with
        /// one subfolder per project id added when a package is loaded.
        /// </summary>
        private readonly string _texturesTempDirectory =
            Path.Combine(Path.GetTempPath(), Path.Combine("Eltador", "AssetMaterials"));

        /// <summary>
        /// Null means nothing is selected; the write path, IsReferencingSelectedMaterial and
        /// UpdateMaterialEditingEnabled all key off this.
        /// </summary>
        private AssetMaterialPackage _selectedMaterialPackage;

        private DispatcherTimer _materialUpdateTimer;

        public AssetMaterialEditorViewModel(IActiveAssetProjectProvider activeAssetProjectProvider,
            IMaterialEntrySelectionHandler materialEntrySelectionHandler,
            ExchangeableMaterialTextureFilesHelper exchangeableMaterialTextureFilesHelper,
            IInteractionProvider interactionProvider, IEltadorUiDispatcher eltadorDispatcher,
            IProjectSettings projectSettings, IExchangeableMaterialExporter exchangeableMaterialExporter,
            IMaterialImporter materialImporter,
            AssetAlbedoMaterialViewModel albedoProperties,
            AssetIlluminationMaterialViewModel illuminationProperties,
            AssetTransparencyMaterialViewModel transparencyProperties,
            AssetBumpMaterialViewModel bumpProperties,
            AssetReflectiveMaterialViewModel reflectiveProperties,
            AssetWaterMaterialViewModel waterProperties,
            AssetGrassMaterialViewModel grassProperties,
            AssetGrassMaterialViewModel carpetProperties,
            LegacyTextureMaskExtraction textureMaskExtraction) : base(interactionProvider, eltadorDispatcher,
            projectSettings, exchangeableMaterialExporter, materialImporter, albedoProperties,
            illuminationProperties,
            transparencyProperties, bumpProperties,
            reflectiveProperties, waterProperties,
            grassProperties, carpetProperties,
            textureMaskExtraction)
        {
            _activeAssetProjectProvider = activeAssetProjectProvider;
            _materialEntrySelectionHandler = materialEntrySelectionHandler;
            _exchangeableMaterialTextureFilesHelper = exchangeableMaterialTextureFilesHelper;
            // These two subscriptions are plain events and are removed in Dispose; the selection
            // subscription below goes through WeakEventManager, so the selection handler holds
            // only a weak reference to this view model.
            _activeAssetProjectProvider.ActiveProjectChanged += ActiveAssetProjectProvider_OnProjectChanged;
            _activeAssetProjectProvider.ActiveProjectModified += ActiveAssetProjectProvider_OnProjectModified;
            WeakEventManager<IMaterialEntrySelectionHandler, EntrySelectedEventArgs>.AddHandler(
                _materialEntrySelectionHandler,
                nameof(IMaterialEntrySelectionHandler.EntrySelected),
                MaterialEntrySelectionHandler_OnEntrySelected);
            _constituentModels = new List<IAssetMaterialViewModel>
            {
                albedoProperties,
                illuminationProperties,
                transparencyProperties,
                bumpProperties,
                reflectiveProperties,
                waterProperties,
                grassProperties,
                carpetProperties
            };

            // Edits are not written at once: SendToEltador starts this timer and the write
            // happens on its first tick, half a second later.
            _materialUpdateTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(0.5)
            };
            _materialUpdateTimer.Tick += MaterialUpdateTimer_OnTick;
            // Double-sided starts off and is overwritten by each loaded material.
            DoubleSided = CreateSetting(nameof(DoubleSided), false);
            DisplayDeveloperOptions = true;
        }

        public ICurrentSingleSetting<bool> DoubleSided { get; }

        public bool DisplayDeveloperOptions { get; }

        private void ActiveAssetProjectProvider_OnProjectModified(object sender, AssetProjectModifiedEventArgs e)
        {
            // Only source model changes count; other modified areas leave the current selection
            // and pending edits in place.
            if (e.ModifiedArea == ModificationArea.SourceModel)
            {
                OnProjectMaterialsChanged();
            }
        }

        private void ActiveAssetProjectProvider_OnProjectChanged(object sender, EventArgs args)
        {
            OnProjectMaterialsChanged();
        }

        private void OnProjectMaterialsChanged()
        {
            // Dropping the selection means the editor shows no material until the next
            // EntrySelected loads one, even if the same package is still in the project.
            ResetUiState();
            MaterialEditingEnabled = _activeAssetProjectProvider.HasMaterials;
            if (!MaterialEditingEnabled)
            {
                MaterialEditingDisabledText = Localization.Common.Materials_Disabled_NoMaterials;
            }
        }

        private void MaterialEntrySelectionHandler_OnEntrySelected(object sender, EntrySelectedEventArgs e)
        {
            var materialPackage = GetMaterialPackageById(e.Id);
            LoadMaterialPackage(materialPackage);
        }

        public AssetMaterialPackage GetMaterialPackageById(MaterialEntryId entryId)
        {
            // Entries and packages are matched by filename: the id is mapped back to a filename,
            // and First returns the first package with it or throws InvalidOperationException when
            // none matches.
            return _activeAssetProjectProvider.GetMaterialPackages().First(p =>
                p.Filename == MaterialEntryIdMapper.ConvertEntryIdToFilename(entryId));
        }

        public void Refresh()
        {
            if (_selectedMaterialPackage is null)
            {
                return;
            }

            // The package is fetched again by filename so the reload picks up what the project now
            // stores; First throws when that filename is gone.
            var updatedSelectedPackage =
                _activeAssetProjectProvider.GetMaterialPackages()
                    .First(p => p.Filename == _selectedMaterialPackage.Filename);
            LoadMaterialPackage(updatedSelectedPackage);
        }

        private void LoadMaterialPackage(AssetMaterialPackage package)
        {
            // Reset runs before the null check, so a null package leaves the editor with no
            // selection and the no-material-selected text.
            ResetUiState();
            _selectedMaterialPackage = package;

            if (_selectedMaterialPackage is null)
            {
                return;
            }

            using (var packageStream = _selectedMaterialPackage.GetStream())
            {
                var (material, textureFiles) =
                    ExchangeableMaterialPacker.UnpackMaterialPackage(packageStream);
                // Textures are written only when the package carries some, and the predicate
                // passed returns true for every file.
                if (textureFiles.Any())
                {
                    // For project id P the textures go under the temp root joined with P, so all
                    // packages of one project share one folder.
                    var materialFoldername =
                        Path.Combine(_texturesTempDirectory, _activeAssetProjectProvider.ProjectId.ToString());
                    _exchangeableMaterialTextureFilesHelper.TryWriteMaterialTexturesToTargetDirectory(materialFoldername,
                        material, textureFiles, _ => true);
                }

                LoadMaterial(material);
            }
        }

        /// <summary>
        /// Drops the selection and any pending edits, so the editor shows nothing until a package is loaded.
        /// </summary>
        private void ResetUiState()
        {
            _selectedMaterialPackage = null;
            HasChanges = false;
            UpdateMaterialEditingEnabled();
        }

        private void LoadMaterial(ExchangeableMaterial exchangeableMaterial)
        {
            try
            {
                // While loading, SetMaterialPackageFromSelectedMaterial returns early, so the
                // setting changes made here are not written back as edits.
                BeginLoading();
                MaterialName = exchangeableMaterial.Name;
                Type.ActiveValue = MaterialConverter.MapExchangeableMaterialType(exchangeableMaterial.Type);
                DoubleSided.ActiveValue = exchangeableMaterial.DoubleSided;
                _constituentModels.ForEach(vm => vm.LoadFromExchangeableMaterial(exchangeableMaterial));
            }
            finally
            {
                // The finally block runs even if a constituent throws, so the enabled state is
                // refreshed and loading always ends.
                UpdateMaterialEditingEnabled();
                EndLoading();
            }
        }

        private void UpdateMaterialEditingEnabled()
        {
            // There are three outcomes. A project without materials disables editing with the
            // no-materials text. A selected package enables it with empty text. Otherwise editing
            // is disabled with the no-material-selected text.
            MaterialEditingEnabled = _activeAssetProjectProvider.HasMaterials;

            if (!MaterialEditingEnabled)
            {
                MaterialEditingDisabledText = Localization.Common.Materials_Disabled_NoMaterials;
            }
            else if (!(_selectedMaterialPackage is null))
            {
                MaterialEditingEnabled = true;
                MaterialEditingDisabledText = string.Empty;
            }
            else
            {
                MaterialEditingEnabled = false;
                MaterialEditingDisabledText = Localization.Common.Materials_Disabled_NoMaterialSelected;
            }
        }

        protected override void SendToEltador()
        {
            // We need to wait until the next tick of the dispatcher.
            // Otherwise, we might read out property values before they have been correctly updated.
            _materialUpdateTimer?.Start();
        }

        private void MaterialUpdateTimer_OnTick(object sender, EventArgs e)
        {
            // Writes once and then stops the timer, so each Start yields a single write half a
            // second later.
            SetMaterialPackageFromSelectedMaterial();
            _materialUpdateTimer?.Stop();
        }

        protected void SaveMaterial()
        {
            // Writes at once, without waiting for the timer.
            SetMaterialPackageFromSelectedMaterial();
        }

        private void SetMaterialPackageFromSelectedMaterial()
        {
            // Nothing is written while a material is loading, when no edit is pending, or when no
            // package is selected.
            if (Loading || !HasChanges)
            {
                return;
            }

            if (_selectedMaterialPackage is null)
            {
                return;
            }


            // The material is built from scratch each time: diffuse and tint are fixed to opaque
            // white, and any field that no enabled constituent sets keeps its ExchangeableMaterial
            // default.
            var exchangeableMaterial = new ExchangeableMaterial
            {
                Name = MaterialName,
                Type = MaterialConverter.MapEltadorMaterialType(Type.ActiveValue),
                DoubleSided = DoubleSided.ActiveValue,
                DiffuseColor = new[] {1f, 1f, 1f, 1f},
                TintColor = new[] {1f, 1f, 1f, 1f}
            };

            foreach (var materialVm in _constituentModels.Where(m => m.IsEnabled.ActiveValue))
            {
                materialVm.UpdateExchangeableMaterial(exchangeableMaterial);
            }

            // GrassParameters is non-null only if an enabled constituent filled it in.
            if (exchangeableMaterial.GrassParameters != null)
            {
                // The grass texture type follows the material type: GRASS gives GRASS, and any
                // other type, such as the carpet variant, gives CARPET.
                exchangeableMaterial.GrassParameters.GrassTextureType = Type.ActiveValue == EltadorMaterialType.GRASS
                    ? ExchangeableGrassTextureType.GRASS
                    : ExchangeableGrassTextureType.CARPET;
            }


            // The package filename comes from MaterialName, so after a rename the replacement
            // carries a different filename from the selected one.
            var replacementPackage = ConstructPackageFromMaterial(exchangeableMaterial);
            var updated = _activeAssetProjectProvider.TryUpdateMaterialPackage(replacementPackage);
            // The replacement becomes the selection only when the project accepted it, so later
            // saves compare against and replace this package.
            if (updated)
            {
                _selectedMaterialPackage = replacementPackage;
            }
        }

        private AssetMaterialPackage ConstructPackageFromMaterial(ExchangeableMaterial material)
        {
            var textureFiles = _exchangeableMaterialTextureFilesHelper.GetMaterialTextures(material);
            var packageBinary = ExchangeableMaterialPacker.PackMaterialPackage(material, textureFiles);
            // For a material named Stone the filename is Stone followed by
            // AssetMaterialPackage.FileExtension.
            var replacementPackage = new AssetMaterialPackage(material.Name + AssetMaterialPackage.FileExtension);
            // The packed bytes reach the package through a memory stream that is disposed right
            // after SetData.
            using (var packageStream = new MemoryStream(packageBinary))
            {
                replacementPackage.SetData(packageStream);
            }

            return replacementPackage;
        }

        protected override void RefreshMaterial(MaterialEntryId materialEntryId)
        {
            // A null id unloads the editor; otherwise the package is looked up by filename and
            // loaded, replacing any unsaved edits.
            LoadMaterialPackage(materialEntryId == null ? null : GetMaterialPackageById(materialEntryId));
        }

        protected override bool IsReferencingSelectedMaterial(MaterialEntryId entryId)
        {
            // With nothing selected the left side is null, so the result is false for any non-null
            // mapped filename.
            return _selectedMaterialPackage?.Filename == MaterialEntryIdMapper.ConvertEntryIdToFilename(entryId);
        }

        protected override ExportedMaterial CreateExportedMaterial()
        {
            // Always throws NotSupportedException when called.
            throw new NotSupportedException();
        }

        public override void Dispose()
        {
            base.Dispose();
            _activeAssetProjectProvider.ActiveProjectChanged -= ActiveAssetProjectProvider_OnProjectChanged;
            _activeAssetProjectProvider.ActiveProjectModified -= ActiveAssetProjectProvider_OnProjectModified;
            // Stopping and dropping the timer means no pending tick writes, and a later
            // SendToEltador does nothing through the null-conditional call.
            _materialUpdateTimer?.Stop();
            _materialUpdateTimer = null;
        }
    }
}
