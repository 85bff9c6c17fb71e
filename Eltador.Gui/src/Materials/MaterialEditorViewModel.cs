using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Eltador.EltadorSettings;
using Eltador.Localization;
using Eltador.Materials;
using Eltador.Materials.ExchangeableExport;
using Eltador.Materials.ExchangeableImport;
using Eltador.Materials.Listing;

namespace Eltador.Gui.Materials
{
    /// <summary>
    /// The material editor: the material's type decides which of the panels are enabled; a user
    /// edit of any panel marks the material changed and is sent to the renderer by the derived
    /// editor, which also loads and saves the host's materials. Export writes the edited material
    /// as a material package, import brings a package in as a new material.
    /// </summary>
    public abstract class MaterialEditorViewModel : MaterialViewModelBase, IDisposable
    {
        private readonly IInteractionProvider _interactionProvider;
        private readonly IEltadorUiDispatcher _eltadorDispatcher;
        private readonly IExchangeableMaterialExporter _exchangeableMaterialExporter;
        private readonly IMaterialImporter _materialImporter;
        private readonly LegacyTextureMaskExtraction _textureMaskExtraction;
        private readonly MaterialViewModelBase[] _panels;
        private string _materialName;
        private bool _hasChanges;
        private bool _materialEditingEnabled;
        private string _materialEditingDisabledText;
        private bool _updatingMaterial;

        private static string MaterialPackageFileFilter => string.Format(MaterialEditor.ContextMenu_FileType, "matpkg", "matpkg");

        protected MaterialEditorViewModel(IInteractionProvider interactionProvider,
            IEltadorUiDispatcher eltadorDispatcher,
            IProjectSettings projectSettings,
            IExchangeableMaterialExporter exchangeableMaterialExporter,
            IMaterialImporter materialImporter,
            AlbedoMaterialViewModel albedoProperties,
            IlluminationMaterialViewModel illuminationProperties,
            TransparencyMaterialViewModel transparencyProperties,
            BumpMaterialViewModel bumpProperties,
            ReflectiveMaterialViewModel reflectiveProperties,
            WaterMaterialViewModel waterProperties,
            GrassMaterialViewModel grassProperties,
            GrassMaterialViewModel carpetProperties,
            LegacyTextureMaskExtraction textureMaskExtraction)
        {
            _interactionProvider = interactionProvider;
            _eltadorDispatcher = eltadorDispatcher;
            _exchangeableMaterialExporter = exchangeableMaterialExporter;
            _materialImporter = materialImporter;
            _textureMaskExtraction = textureMaskExtraction;
            AlbedoProperties = albedoProperties;
            IlluminationProperties = illuminationProperties;
            TransparencyProperties = transparencyProperties;
            BumpProperties = bumpProperties;
            ReflectiveProperties = reflectiveProperties;
            WaterProperties = waterProperties;
            GrassProperties = grassProperties;
            CarpetProperties = carpetProperties;
            _panels = new MaterialViewModelBase[]
            {
                albedoProperties, illuminationProperties, transparencyProperties, bumpProperties,
                reflectiveProperties, waterProperties, grassProperties, carpetProperties
            };

            Type = CreateSetting(nameof(Type), EltadorMaterialType.DEFAULT);
            Type.PropertyChanged += (sender, e) => UpdateEnabledPanels();
            UpdateEnabledPanels();
            foreach (var panel in _panels.Distinct())
            {
                Track(panel);
            }

            Changed += (sender, e) => OnUserEdit();
            ExportCommand = new RelayCommand(_ => ExportMaterial(), _ => MaterialEditingEnabled);
            ImportCommand = new RelayCommand(_ => _ = ImportMaterialAsync());
        }

        public AlbedoMaterialViewModel AlbedoProperties { get; }

        public IlluminationMaterialViewModel IlluminationProperties { get; }

        public TransparencyMaterialViewModel TransparencyProperties { get; }

        public BumpMaterialViewModel BumpProperties { get; }

        public ReflectiveMaterialViewModel ReflectiveProperties { get; }

        public WaterMaterialViewModel WaterProperties { get; }

        public GrassMaterialViewModel GrassProperties { get; }

        public GrassMaterialViewModel CarpetProperties { get; }

        public ICurrentSingleSetting<EltadorMaterialType> Type { get; }

        public ICommand ExportCommand { get; }

        public ICommand ImportCommand { get; }

        public string MaterialName
        {
            get => _materialName;
            set => SetProperty(ref _materialName, value);
        }

        /// <summary>
        /// Set by a user edit; the derived editor clears it once the edit is saved to the host.
        /// </summary>
        public bool HasChanges
        {
            get => _hasChanges;
            protected set => SetProperty(ref _hasChanges, value);
        }

        public bool MaterialEditingEnabled
        {
            get => _materialEditingEnabled;
            protected set
            {
                // Export follows this state, which a load from the host changes without user input.
                if (SetProperty(ref _materialEditingEnabled, value))
                {
                    RelayCommand.InvalidateRequerySuggested(_eltadorDispatcher.Post, this);
                }
            }
        }

        /// <summary>
        /// Why editing is off, shown in place of the panels.
        /// </summary>
        public string MaterialEditingDisabledText
        {
            get => _materialEditingDisabledText;
            protected set => SetProperty(ref _materialEditingDisabledText, value);
        }

        /// <summary>
        /// True while the derived editor reads or writes the host's material; entry changes
        /// caused by that are not taken as changes made elsewhere.
        /// </summary>
        public bool UpdatingMaterial
        {
            get => _updatingMaterial;
            protected set => SetProperty(ref _updatingMaterial, value);
        }

        public bool Disposed { get; private set; }

        /// <summary>
        /// Sends the edited material to the renderer.
        /// </summary>
        protected abstract void SendToEltador();

        /// <summary>
        /// Loads the entry again (or clears the editor for a null id).
        /// </summary>
        protected abstract void RefreshMaterial(MaterialEntryId materialEntryId);

        /// <summary>
        /// The edited material as the renderer takes it, or null when nothing is loaded.
        /// </summary>
        protected abstract ExportedMaterial CreateExportedMaterial();

        /// <summary>
        /// Whether the entry is the material being edited.
        /// </summary>
        protected abstract bool IsReferencingSelectedMaterial(MaterialEntryId entryId);

        /// <summary>
        /// A change made elsewhere to the edited material reloads it; its removal clears the
        /// editor.
        /// </summary>
        protected void OnMaterialEntriesChanged(object sender, MaterialEntryChangeEventArgs e)
        {
            if (Disposed || UpdatingMaterial || e.Id == null || !IsReferencingSelectedMaterial(e.Id))
            {
                return;
            }

            switch (e.Action)
            {
                case MaterialEntryChangeAction.Replaced:
                    RefreshMaterial(e.Id);
                    break;
                case MaterialEntryChangeAction.Removed:
                    RefreshMaterial(null);
                    break;
            }
        }

        private void OnUserEdit()
        {
            HasChanges = true;
            SendToEltador();
        }

        /// <summary>
        /// Water, grass and carpet have their own panels; all but water take albedo, reflection
        /// and height; transparency is for the default, foliage and self-illuminated types.
        /// </summary>
        private void UpdateEnabledPanels()
        {
            var type = Type.ActiveValue;
            var isWater = type == EltadorMaterialType.WATER;
            AlbedoProperties.IsEnabled.ActiveValue = !isWater;
            ReflectiveProperties.IsEnabled.ActiveValue = !isWater;
            BumpProperties.IsEnabled.ActiveValue = !isWater;
            TransparencyProperties.IsEnabled.ActiveValue = type == EltadorMaterialType.DEFAULT
                                                           || type == EltadorMaterialType.FOLIAGE
                                                           || type == EltadorMaterialType.SELF_ILLUMINATED;
            IlluminationProperties.IsEnabled.ActiveValue = type == EltadorMaterialType.SELF_ILLUMINATED;
            WaterProperties.IsEnabled.ActiveValue = isWater;
            GrassProperties.IsEnabled.ActiveValue = type == EltadorMaterialType.GRASS;
            if (!ReferenceEquals(CarpetProperties, GrassProperties))
            {
                CarpetProperties.IsEnabled.ActiveValue = type == EltadorMaterialType.CARPET;
            }
        }

        private void ExportMaterial()
        {
            var exportedMaterial = CreateExportedMaterial();
            if (exportedMaterial == null)
            {
                return;
            }

            var packageFile = _interactionProvider.RequestFileWritePath(MaterialPackageFileFilter,
                MaterialEditor.ContextMenu_ExportButton_Text, MaterialName);
            if (string.IsNullOrEmpty(packageFile))
            {
                return;
            }

            try
            {
                _textureMaskExtraction.ExtractMask(exportedMaterial);
                _exchangeableMaterialExporter.ExportMaterial(
                    ExchangeableMaterialExporter.FromPackageMaterial(exportedMaterial.ConvertToExchangeableMaterial(MaterialName)),
                    packageFile);
            }
            // The exchangeable material types refuse without a licence (a LicenseException, from
            // their type initializer wrapped in a TypeInitializationException).
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException
                                       || ex.GetBaseException() is System.ComponentModel.LicenseException)
            {
                _interactionProvider.RequestAcknowledgment(MaterialEditor.Material_ExportFailed_Title,
                    MaterialEditor.Material_ExportFailed_Body, DialogSeverity.Error);
            }
        }

        private async Task ImportMaterialAsync()
        {
            var packageFile = _interactionProvider.RequestFileReadPath(MaterialPackageFileFilter);
            if (string.IsNullOrEmpty(packageFile))
            {
                return;
            }

            if (!_exchangeableMaterialExporter.TryImportMaterial(packageFile, ConfirmTextureOverwrite, out var material))
            {
                _interactionProvider.RequestAcknowledgment(MaterialEditor.Material_ImportFailed_Title,
                    MaterialEditor.Material_ImportFailed_Body, DialogSeverity.Error);
                return;
            }

            var entryId = await _materialImporter.ImportMaterialAsync(material.Name,
                ExchangeableMaterialExporter.ToPackageMaterial(material));
            RefreshMaterial(entryId);
        }

        private bool ConfirmTextureOverwrite(string textureFile)
        {
            return _interactionProvider.RequestYesNo(Localization.MaterialLibrary.Import_OverwriteTexturePrompt_Title,
                string.Format(Localization.MaterialLibrary.Import_OverwriteTexturePrompt_Body, Path.GetFileName(textureFile)));
        }

        public virtual void Dispose()
        {
            Disposed = true;
        }
    }
}
