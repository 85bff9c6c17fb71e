/*
 * LoadMaterialsAsync fills Materials and Categories from one server query. A load number lets only
 * the newest load write its results. The favourite and new pseudo-categories query without a
 * category and filter the results locally. Importing and replacing both download a package, which
 * may ask before it overwrites textures, and then import it. In replace mode (TargetMaterialName
 * set), a change of SelectedMaterial starts a preview that moves ReplacingMaterialState through
 * its values. Errors of calls that nobody awaits are reported through QueryError or PreviewError.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Content;
using Eltador.EltadorSettings.Localization;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Gui.Materials;
using Eltador.License;
using Eltador.MaterialDeployment.Adapter.Clients;
using Eltador.Materials;
using Eltador.Materials.ExchangeableExport;
using Eltador.Materials.ExchangeableImport;
using Eltador.Materials.Library;
using Eltador.Materials.Listing;
using Eltador.PromoCodes;
using Eltador.RendererApi;

namespace Eltador.Gui.MaterialLibrary
{
    /// <summary>
    /// The material library: materials of the library server (filtered by category, the user's
    /// favourites or the new ones, and unlocked by the user's material promo codes), imported into
    /// the document as new materials, or used to replace one target material. While replacing,
    /// each picked material is previewed in the renderer by the derived view model and reverted
    /// when the preview is cancelled.
    /// </summary>
    public abstract class MaterialLibraryViewModel : ObservableObject
    {
        /// <summary>
        /// These two ids are never sent to the server as a category. LoadMaterialsAsync compares
        /// the selection with them to choose a local filter.
        /// </summary>
        public static readonly Guid FavoriteCategoryId = new Guid("8E1D4F0B-6C3B-4E0E-9E51-7B4B3F0C1A01");
        public static readonly Guid NewCategoryId = new Guid("8E1D4F0B-6C3B-4E0E-9E51-7B4B3F0C1A02");

        private readonly IMaterialDeploymentClient _materialDeploymentClient;
        private readonly ILanguagesProvider _languagesProvider;
        private readonly INewContentItemManager _newContentItemManager;
        private readonly IExchangeableMaterialExporter _exchangeableMaterialExporter;
        private readonly IMaterialImporter _materialImporter;
        private readonly MaterialFavoritesManager _materialFavoritesManager;
        private readonly IEltadorInstance _eltadorInstance;
        private readonly ExchangeableMaterialTextureTempFilesHelper _exchangeableMaterialTextureFilesHelper;
        private readonly IEltadorLicense _eltadorLicense;
        private readonly IPromoCodeStorage _promoCodeStorage;
        private readonly IProductVersionReader _productVersionReader;
        private readonly ILogger _logger;
        /// <summary>
        /// Preview textures go to one folder per material, named by the material id, under this
        /// directory.
        /// </summary>
        private readonly string _previewTexturesDirectory = Path.Combine(Path.GetTempPath(), "Eltador", "MaterialLibraryPreview");

        private Guid? _selectedCategory;
        private bool _isLoading;
        private MaterialDefinitionViewModel _selectedMaterial;
        /// <summary>
        /// The state starts at NoSelection and is changed only by the preview, replace and cancel
        /// methods below.
        /// </summary>
        private ReplacingMaterialStates _replacingMaterialState = ReplacingMaterialStates.NoSelection;
        /// <summary>
        /// This is true only after SendToEltadorAsync succeeds and until the material is applied or
        /// the preview cancelled, so CancelPreview reverts at most once.
        /// </summary>
        private bool _previewInEltador;
        /// <summary>
        /// Each load takes the next number, and only the load whose number is still current may
        /// change the lists or IsLoading.
        /// </summary>
        private int _loadGeneration;

        protected MaterialLibraryViewModel(
            IMaterialDeploymentClient materialDeploymentClient,
            ILanguagesProvider languagesProvider,
            INewContentItemManager newContentItemManager,
            IExchangeableMaterialExporter exchangeableMaterialExporter,
            IMaterialImporter materialImporter,
            MaterialFavoritesManager materialFavoritesManager,
            IEltadorInstance eltadorInstance,
            ExchangeableMaterialTextureTempFilesHelper exchangeableMaterialTextureFilesHelper,
            IEltadorLicense eltadorLicense,
            IPromoCodeStorage promoCodeStorage,
            IProductVersionReader productVersionReader,
            ILogger logger)
        {
            _materialDeploymentClient = materialDeploymentClient;
            _languagesProvider = languagesProvider;
            _newContentItemManager = newContentItemManager;
            _exchangeableMaterialExporter = exchangeableMaterialExporter;
            _materialImporter = materialImporter;
            _materialFavoritesManager = materialFavoritesManager;
            _eltadorInstance = eltadorInstance;
            _exchangeableMaterialTextureFilesHelper = exchangeableMaterialTextureFilesHelper;
            _eltadorLicense = eltadorLicense;
            _promoCodeStorage = promoCodeStorage;
            _productVersionReader = productVersionReader;
            _logger = logger;
        }

        /// <summary>
        /// The arguments wrap the exception of a load started through BeginLoadMaterials.
        /// </summary>
        public event EventHandler<UnobservedTaskExceptionEventArgs> QueryError;

        public event EventHandler<UnobservedTaskExceptionEventArgs> PreviewError;

        public ObservableCollection<CategoryViewModel> Categories { get; } = new ObservableCollection<CategoryViewModel>();

        public ObservableCollection<MaterialDefinitionViewModel> Materials { get; } = new ObservableCollection<MaterialDefinitionViewModel>();

        /// <summary>
        /// Null shows all materials; <see cref="FavoriteCategoryId" /> and <see cref="NewCategoryId" />
        /// show the favourites and the new materials. Changing it reloads the list.
        /// </summary>
        public Guid? SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                // SetProperty reports only real changes, so selecting the same category again does
                // not reload. The load runs without a cancellation token.
                if (SetProperty(ref _selectedCategory, value))
                {
                    BeginLoadMaterials(default);
                }
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => SetProperty(ref _isLoading, value);
        }

        /// <summary>
        /// The material to replace; null when the library imports new materials.
        /// </summary>
        public MaterialEntryId TargetMaterialId { get; set; }

        public string TargetMaterialName { get; set; }

        public ReplacingMaterialStates ReplacingMaterialState
        {
            get => _replacingMaterialState;
            private set => SetProperty(ref _replacingMaterialState, value);
        }

        /// <summary>
        /// While replacing, picking a material previews it in the renderer.
        /// </summary>
        public MaterialDefinitionViewModel SelectedMaterial
        {
            get => _selectedMaterial;
            set
            {
                // A preview starts only in replace mode. It is not awaited, and it reports its own
                // errors through PreviewError.
                if (SetProperty(ref _selectedMaterial, value) && TargetMaterialName != null)
                {
                    _ = PreviewSelectedMaterialAsync();
                }
            }
        }

        /// <summary>
        /// Starts loading the list; a failure is reported through <see cref="QueryError" />.
        /// </summary>
        public void BeginLoadMaterials(CancellationToken cancellationToken)
        {
            // Only a faulted load raises QueryError, so a cancelled load reports nothing.
            LoadMaterialsAsync(cancellationToken).ContinueWith(
                t => QueryError?.Invoke(this, new UnobservedTaskExceptionEventArgs(t.Exception)),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        public async Task LoadMaterialsAsync(CancellationToken cancellationToken)
        {
            // For example, if load 1 is still waiting when load 2 starts, _loadGeneration becomes
            // 2, and load 1 drops its result when it returns.
            var generation = ++_loadGeneration;
            IsLoading = true;
            try
            {
                // The category is read once, so the filter below matches the query that was sent.
                var category = SelectedCategory;
                var isFilter = category == FavoriteCategoryId || category == NewCategoryId;
                // For a pseudo-category the query asks for all materials, and the results are
                // filtered below. Null MaterialCodes give null access codes.
                var result = await _materialDeploymentClient.QueryAsync(
                    _languagesProvider.ActiveLanguage,
                    category: isFilter ? null : category,
                    clientVersion: _productVersionReader.ReadVersion(),
                    accessCodes: _promoCodeStorage.LoadPromoCodes().MaterialCodes?.ToList(),
                    cancellationToken: cancellationToken);

                // A later load has started meanwhile: its result wins.
                if (generation != _loadGeneration)
                {
                    return;
                }

                // A null item list is treated as an empty one.
                var items = (result.MaterialItems ?? new List<MaterialDeployment.Adapter.DTOs.MaterialRevisionResponse>()).AsEnumerable();
                if (category == FavoriteCategoryId)
                {
                    // The filters are applied while the loop below runs.
                    items = items.Where(m => _materialFavoritesManager.IsFavorite(m.Identifier));
                }
                else if (category == NewCategoryId)
                {
                    items = items.Where(m => _newContentItemManager.IsNew(ContentType.Material, m.Identifier));
                }

                // The list is replaced as a whole, and only by the newest load.
                Materials.Clear();
                foreach (var item in items)
                {
                    Materials.Add(new MaterialDefinitionViewModel(item.Identifier, item.Revision));
                }

                // Categories come from the unfiltered list, so picking one keeps the others.
                if (category == null)
                {
                    // Loads for the favourite and new pseudo-categories leave Categories unchanged
                    // as well, because their category is not null.
                    Categories.Clear();
                    foreach (var hit in result.CategoryHits ?? new List<MaterialDeployment.Adapter.DTOs.CategoryHits>())
                    {
                        Categories.Add(new CategoryViewModel(hit.CategoryGuid, hit.Name, hit.NumberOfHits));
                    }
                }
            }
            finally
            {
                // An outdated load leaves the flag to the newer one. For example, if load 1 ends
                // while load 2 runs, IsLoading stays true until load 2 ends.
                if (generation == _loadGeneration)
                {
                    IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Imports a library material into the document under the given name. Needs an active
        /// licence (throws <see cref="InactiveLicenseException" />); a package whose textures the
        /// user declines to overwrite gives a failed result.
        /// </summary>
        public async Task<MaterialImportResult> TryImportMaterialAsync(Guid materialId, string materialName,
            Func<string, bool> confirmTextureOverwrite, CancellationToken cancellationToken)
        {
            // The licence is checked before anything is downloaded.
            _eltadorLicense.VerifyContentFeatureAvailability();
            // This is null when the exporter does not import the package.
            var material = await DownloadMaterialAsync(materialId, confirmTextureOverwrite, cancellationToken);
            if (material == null)
            {
                return MaterialImportResult.FailedResult;
            }

            var entryId = await _materialImporter.ImportMaterialAsync(materialName, material);
            // A null entry id from the importer also counts as a failed import.
            return entryId == null ? MaterialImportResult.FailedResult : new MaterialImportResult(entryId);
        }

        /// <summary>
        /// Imports the selected material under the target's name, which replaces the target.
        /// </summary>
        public async Task ReplaceTargetMaterialAsync(Func<string, bool> confirmTextureOverwrite, CancellationToken cancellationToken)
        {
            _eltadorLicense.VerifyContentFeatureAvailability();
            if (SelectedMaterial == null)
            {
                throw new InvalidOperationException("No material is selected.");
            }

            // The state is Applying during the download and the import. Any exception,
            // cancellation included, returns the state to ReadyToConfirm and is rethrown, so the
            // user can confirm again.
            ReplacingMaterialState = ReplacingMaterialStates.Applying;
            try
            {
                var material = await DownloadMaterialAsync(SelectedMaterial.Id, confirmTextureOverwrite, cancellationToken);
                // A cancellation that arrives during the download stops the work before the
                // import.
                cancellationToken.ThrowIfCancellationRequested();
                if (material == null)
                {
                    // A package that the exporter does not import is reported as a cancellation,
                    // which the catch below also handles.
                    throw new OperationCanceledException();
                }

                await _materialImporter.ImportMaterialAsync(TargetMaterialName, material);
                // Clearing the flag keeps a later CancelPreview from reverting the material that
                // was just applied.
                _previewInEltador = false;
                ReplacingMaterialState = ReplacingMaterialStates.Applied;
            }
            catch
            {
                ReplacingMaterialState = ReplacingMaterialStates.ReadyToConfirm;
                throw;
            }
        }

        /// <summary>
        /// Undoes a preview that was sent to the renderer.
        /// </summary>
        public void CancelPreview()
        {
            if (!_previewInEltador)
            {
                return;
            }

            // The flag and state are reset before the revert starts, so a second call during the
            // revert does nothing.
            _previewInEltador = false;
            ReplacingMaterialState = ReplacingMaterialStates.NoSelection;
            // The revert is not awaited, and a fault in it raises PreviewError.
            RevertInEltadorAsync().ContinueWith(
                t => PreviewError?.Invoke(this, new UnobservedTaskExceptionEventArgs(t.Exception)),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Shows the library material in place of the target material in the renderer.
        /// </summary>
        protected abstract Task SendToEltadorAsync(ExchangeableMaterialPackage material);

        /// <summary>
        /// Shows the target material as it is stored again.
        /// </summary>
        protected abstract Task RevertInEltadorAsync();

        private async Task PreviewSelectedMaterialAsync()
        {
            // The selection is kept so that a newer pick made during the download can be detected
            // below.
            var selected = SelectedMaterial;
            if (selected == null)
            {
                // Clearing the selection reverts a preview that was already sent.
                CancelPreview();
                return;
            }

            if (!_eltadorInstance.IsRunning)
            {
                // Without a running renderer nothing is downloaded.
                ReplacingMaterialState = ReplacingMaterialStates.NoSelection_CannotPreview;
                return;
            }

            ReplacingMaterialState = ReplacingMaterialStates.Previewing;
            try
            {
                // This download takes no cancellation token. The package is unpacked and its
                // textures are written to the material's own temp folder before it is sent.
                using var packageStream = await _materialDeploymentClient.GetMaterialPackageAsync(selected.Id);
                var package = ExchangeableMaterialPacker.UnpackMaterialPackage(packageStream);
                _exchangeableMaterialTextureFilesHelper.WriteMaterialTexturesToTempFiles(
                    Path.Combine(_previewTexturesDirectory, selected.Id.ToString()), package.Material, package.Textures);
                // For example, if A is picked and then B while A downloads, A's call returns here
                // without sending, and B's call sets the state.
                if (!ReferenceEquals(selected, SelectedMaterial))
                {
                    return;
                }

                await SendToEltadorAsync(package);
                // The flag is set only after the renderer has accepted the material.
                _previewInEltador = true;
                ReplacingMaterialState = ReplacingMaterialStates.ReadyToConfirm;
            }
            catch (Exception ex)
            {
                // Any failure, including one in SendToEltadorAsync, is logged, sets PreviewFailed
                // and is wrapped in an AggregateException to fit the event arguments.
                _logger.LogException(ex);
                ReplacingMaterialState = ReplacingMaterialStates.PreviewFailed;
                PreviewError?.Invoke(this, new UnobservedTaskExceptionEventArgs(new AggregateException(ex)));
            }
        }

        private async Task<FileFormats.ExchangeableMaterials.ExchangeableMaterial> DownloadMaterialAsync(Guid materialId, Func<string, bool> confirmTextureOverwrite,
            CancellationToken cancellationToken)
        {
            using var packageStream = await _materialDeploymentClient.GetMaterialPackageAsync(materialId, cancellationToken);
            // The exporter may call confirmTextureOverwrite, and a false result from it returns
            // null here.
            if (!_exchangeableMaterialExporter.TryImportMaterial(packageStream, confirmTextureOverwrite, out var material))
            {
                return null;
            }

            return ExchangeableMaterialExporter.ToPackageMaterial(material);
        }
    }
}
