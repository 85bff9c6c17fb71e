using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Eltador.ContentTooling.Common;
using Eltador.ContentTooling.Common.Gui;
using Eltador.ContentTooling.Common.IO;
using Eltador.ContentTooling.Common.IO.ModelImport;
using Eltador.CustomAssetEditor.Categories;
using Eltador.CustomAssetEditor.ConflictResolution;
using Eltador.CustomAssetEditor.Settings;
using Eltador.FileFormats;
using Eltador.FileSystem;
using Eltador.Screenshot;

namespace Eltador.CustomAssetEditor.Editor
{
    /// <summary>
    /// View model of the editor panel: one asset project, opened from the project directory, imported or new, held
    /// by <see cref="CustomAssetEditorActiveAssetProjectProvider"/>. Every edit of the model regenerates the project's
    /// output, and every new output is shown in the preview viewport.
    /// </summary>
    public class EditorViewModel : ObservableObject, IDisposable
    {
        private readonly CustomAssetEditorActiveAssetProjectProvider _projectProvider;
        private readonly CategoryProvider _categoryProvider;
        private readonly CategoryUtilities _categoryUtilities;
        private readonly AssetUtilities _assetUtilities;
        private readonly ISettingsManager _settingsManager;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly DebugViewportController _debugViewportController;
        private readonly ISafeFrameManager _safeFrameManager;

        private IDisposable _projectLock;
        private bool _hasUnsavedChanges;
        private bool _isModelLoading;
        private bool _showCollisionModel;
        private BitmapSource _thumbnailImage;

        public EditorViewModel(CustomAssetEditorActiveAssetProjectProvider projectProvider,
                               CategoryProvider categoryProvider,
                               CategoryUtilities categoryUtilities,
                               AssetUtilities assetUtilities,
                               ISettingsManager settingsManager,
                               IFileSystemProvider fileSystemProvider,
                               DebugViewportController debugViewportController,
                               ISafeFrameManager safeFrameManager)
        {
            _projectProvider = projectProvider;
            _categoryProvider = categoryProvider;
            _categoryUtilities = categoryUtilities;
            _assetUtilities = assetUtilities;
            _settingsManager = settingsManager;
            _fileSystemProvider = fileSystemProvider;
            _debugViewportController = debugViewportController;
            _safeFrameManager = safeFrameManager;

            _projectProvider.ActiveProjectModified += ProjectProvider_ActiveProjectModified;
            _categoryProvider.PropertyChanged += CategoryProvider_PropertyChanged;
        }

        #region Opening

        /// <summary>
        /// Opens a saved project; the lock (held until <see cref="Dispose"/>) keeps other sessions from editing it.
        /// </summary>
        public void OpenProject(string projectFile, IDisposable projectLock)
        {
            _projectLock = projectLock;
            _projectProvider.SetActiveProjectFromFile(projectFile);
            OnProjectOpened();
        }

        public void OpenNewProject()
        {
            _projectProvider.InitializeNewProject();
            OnProjectOpened();
        }

        /// <summary>
        /// Opens a project imported from outside the project directory; it is saved to the import's destination.
        /// </summary>
        public void OpenImportedProject(AssetImport assetImport)
        {
            _projectLock = assetImport;
            _projectProvider.ImportProject(assetImport.AssetProject, assetImport.DestinationPath);
            OnProjectOpened();
        }

        private void OnProjectOpened()
        {
            HasUnsavedChanges = false;
            RaisePropertyChanged(string.Empty);
            // A project with a source model was shown already by the output regenerated on opening.
            if (ActiveProject.ModelData.SourceGtlf?.Data == null)
            {
                _ = LoadViewportAsync();
            }
        }

        #endregion

        #region Project state

        public AssetProject ActiveProject => _projectProvider.ActiveProject;

        public bool IsNewProject => _projectProvider.IsNewProject;

        public bool IsImportedProject => _projectProvider.IsImportedProject;

        public bool HasUnsavedChanges
        {
            get => _hasUnsavedChanges || HasUnsavedCategoryChanges;
            private set => SetProperty(ref _hasUnsavedChanges, value);
        }

        public bool HasUnsavedCategoryChanges => _categoryProvider.UnsavedChanges.Any();

        /// <summary>
        /// A project is saved under its title, so it needs one, and it needs a model.
        /// </summary>
        public bool CanBeSaved => !string.IsNullOrWhiteSpace(Title) && _projectProvider.GetSourceModel()?.Data != null;

        /// <summary>
        /// An asset is generated from the project's output, which exists once a model was imported.
        /// </summary>
        public bool CanGenerateAsset => CanBeSaved && ActiveProject.OutputData.HasData;

        public bool IsModelLoading
        {
            get => _isModelLoading;
            private set => SetProperty(ref _isModelLoading, value);
        }

        private string ProjectDirectory => _settingsManager.Load().ProjectDirectory;

        private string OutputDirectory => _settingsManager.Load().OutputDirectory;

        /// <summary>
        /// The saved file of the project; a new project is saved under its suggested name in the project directory.
        /// </summary>
        public string ProjectFilePath => _projectProvider.ActiveProjectSourceFile
                                         ?? Path.Combine(ProjectDirectory, _assetUtilities.GetSuggestedAssetProjectFilename(ActiveProject));

        #endregion

        #region Meta information

        public string Title
        {
            get => _projectProvider.Title;
            set
            {
                _projectProvider.SetTitle(value);
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string Description
        {
            get => _projectProvider.Description;
            set
            {
                _projectProvider.SetDescription(value);
                RaisePropertyChanged(nameof(Description));
            }
        }

        public ObservableCollection<Category> AllCategories => _categoryProvider.Categories;

        /// <summary>
        /// A save's conflict check replaces the provider's collection; the category picker follows it.
        /// </summary>
        private void CategoryProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CategoryProvider.Categories))
            {
                RaisePropertyChanged(nameof(AllCategories));
            }
        }

        public Guid AssetCategory
        {
            get => _projectProvider.CategoryId;
            set
            {
                _projectProvider.SetCategory(value);
                RaisePropertyChanged(nameof(AssetCategory));
            }
        }

        public float ScalingFactor
        {
            get => _projectProvider.GetScalingFactor();
            set => _projectProvider.SetScalingFactor(value);
        }

        #endregion

        #region Model

        /// <summary>
        /// Imports the source model. When the new model's materials meet existing ones, <paramref name="prompt"/> is
        /// asked with the clashing names: true replaces the existing materials, false keeps them, null cancels.
        /// </summary>
        public void ImportModel(string filename, Func<ICollection<string>, bool?> prompt)
        {
            _projectProvider.ImportSourceModel(filename, conflict => prompt(conflict.DuplicateMaterialNames.ToList()) switch
            {
                true => ModelImportConflictResolution.Replace,
                false => ModelImportConflictResolution.Keep,
                null => ModelImportConflictResolution.Cancel
            });
        }

        public void ImportCollisionModel(string filename)
        {
            _projectProvider.ImportCollisionModel(filename);
        }

        public void ClearCollisionModel()
        {
            _projectProvider.ClearCollisionModel();
        }

        /// <summary>
        /// Shows the collision model in the viewport instead of the asset.
        /// </summary>
        public bool ShowCollisionModel
        {
            get => _showCollisionModel;
            set
            {
                if (SetProperty(ref _showCollisionModel, value))
                {
                    _ = LoadViewportAsync();
                }
            }
        }

        public IEnumerable<string> Materials => _projectProvider.ActiveProject == null
            ? Enumerable.Empty<string>()
            : _projectProvider.GetMaterialPackages().Select(p => Path.GetFileNameWithoutExtension(p.Filename)).ToList();

        /// <summary>
        /// Model edits change the output, so they regenerate it; a new output is shown in the viewport. Every
        /// modification counts as an unsaved change.
        /// </summary>
        private void ProjectProvider_ActiveProjectModified(object sender, AssetProjectModifiedEventArgs e)
        {
            HasUnsavedChanges = true;
            switch (e.ModifiedArea)
            {
                case ModificationArea.SourceModel:
                case ModificationArea.CollisionModel:
                case ModificationArea.ScalingFactor:
                case ModificationArea.UpAxis:
                case ModificationArea.Encryption:
                    if (_projectProvider.GetSourceModel()?.Data != null)
                    {
                        _projectProvider.RegenerateOutput(e.ModifiedArea);
                    }
                    break;
                case ModificationArea.Output:
                    RaisePropertyChanged(nameof(Materials));
                    _ = LoadViewportAsync();
                    break;
            }

            RaisePropertyChanged(nameof(CanBeSaved));
            RaisePropertyChanged(nameof(CanGenerateAsset));
        }

        private async Task LoadViewportAsync()
        {
            if (!_debugViewportController.IsStarted || ActiveProject == null)
            {
                return;
            }

            IsModelLoading = true;
            try
            {
                await _debugViewportController.LoadAssetProjectAsync(ActiveProject, ShowCollisionModel);
            }
            finally
            {
                IsModelLoading = false;
            }
        }

        #endregion

        #region Materials

        /// <summary>
        /// Writes the named material's package to <paramref name="filename"/>.
        /// </summary>
        public void ExportMaterialPackage(string materialName, string filename)
        {
            if (!_projectProvider.TryGetMaterialPackageByName(materialName, out var materialPackage))
            {
                throw new ArgumentException($"No material \"{materialName}\".", nameof(materialName));
            }

            using (var source = materialPackage.GetStream())
            using (var target = _fileSystemProvider.Create(filename))
            {
                source.CopyTo(target);
            }
        }

        /// <summary>
        /// Replaces the named material with the package in <paramref name="filename"/>. A file that is no material
        /// package (no zip archive) throws <see cref="InvalidDataException"/> and changes nothing.
        /// </summary>
        public void ImportMaterialPackage(string materialName, string filename)
        {
            var data = _fileSystemProvider.ReadAllBytes(filename);
            using (var stream = new MemoryStream(data))
            using (new ZipArchive(stream, ZipArchiveMode.Read))
            {
            }

            var materialPackage = new AssetMaterialPackage(materialName + AssetMaterialPackage.FileExtension);
            using (var stream = new MemoryStream(data))
            {
                materialPackage.SetData(stream);
            }

            if (!_projectProvider.TryUpdateMaterialPackage(materialPackage))
            {
                throw new ArgumentException($"No material \"{materialName}\".", nameof(materialName));
            }

            HasUnsavedChanges = true;
        }

        #endregion

        #region Thumbnail

        public bool HasThumbnail => _projectProvider.HasThumbnail;

        /// <summary>
        /// The thumbnail while it is shown; null otherwise.
        /// </summary>
        public BitmapSource ThumbnailImage
        {
            get => _thumbnailImage;
            set => SetProperty(ref _thumbnailImage, value);
        }

        /// <summary>
        /// Captures the viewport as the project's thumbnail, with the camera pose to return to it.
        /// </summary>
        public async Task CreateThumbnailAsync()
        {
            var camera = _debugViewportController.GetCamera();
            var bytes = await _debugViewportController.CreateThumbnailAsync();
            var configuration = new ThumbnailConfiguration
            {
                CameraPosition = camera.Position,
                CameraOrientation = camera.Orientation,
                HdriRotation = 0
            };
            _projectProvider.SetThumbnail(configuration, new MemoryStream(bytes));
            RaisePropertyChanged(nameof(HasThumbnail));
        }

        public void ApplyThumbnailCameraConfiguration()
        {
            var configuration = _projectProvider.GetThumbnailConfiguration();
            _debugViewportController.SetCamera(configuration.CameraPosition, configuration.CameraOrientation);
        }

        public void ShowThumbnailImage()
        {
            using (var stream = _projectProvider.GetThumbnail())
            {
                ThumbnailImage = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        public void ShowSafeFrame() => _safeFrameManager.ShowSafeFrame();

        public void HideSafeFrame() => _safeFrameManager.HideSafeFrame();

        #endregion

        #region Saving and export

        public Task<IEnumerable<CategoryConflict>> DetectConflictsInActiveProjectSourceAsync()
        {
            return _projectProvider.DetectConflictsInProjectAsync(ProjectFilePath);
        }

        public async Task SaveProjectAndCategoriesAsync()
        {
            await _projectProvider.SaveProjectAndCategoriesAsync(ProjectFilePath);
            HasUnsavedChanges = false;
            RaisePropertyChanged(nameof(IsNewProject));
            RaisePropertyChanged(nameof(IsImportedProject));
        }

        public void DiscardChanges()
        {
            _categoryProvider.DiscardChanges();
            HasUnsavedChanges = false;
        }

        public void GenerateAsset()
        {
            _assetUtilities.GenerateAsset(ActiveProject, OutputDirectory);
        }

        /// <summary>
        /// Regenerates the asset from the saved project file, dropping what an export of unsaved changes wrote.
        /// </summary>
        public void GenerateAssetFromLastSavedState()
        {
            AssetProject savedProject;
            using (var stream = _fileSystemProvider.OpenRead(ProjectFilePath))
            {
                savedProject = AssetProjectSerializer.Deserialize(stream);
            }

            _assetUtilities.GenerateAsset(savedProject, OutputDirectory);
        }

        /// <summary>
        /// Exports the categories with the assets of the project directory, this project counted in its current
        /// category.
        /// </summary>
        public void ExportCategories()
        {
            var categoryByAsset = new Dictionary<Guid, Guid>();
            foreach (var projectFile in _fileSystemProvider.EnumerateFiles(ProjectDirectory, "*" + AssetProject.FileExtension, SearchOption.TopDirectoryOnly))
            {
                using (var stream = _fileSystemProvider.OpenRead(projectFile))
                {
                    var project = AssetProjectSerializer.DeserializeMetadataOnly(stream);
                    if (AssetDefinitionCreator.IsValid(project) && AssetMetaInfoProvider.TryGetAssetMetaInfo(project, out var metaInfo))
                    {
                        categoryByAsset[project.ProjectInfo.Id] = metaInfo.Category;
                    }
                }
            }

            categoryByAsset[ActiveProject.ProjectInfo.Id] = AssetCategory;
            var assetsByCategory = categoryByAsset.GroupBy(kv => kv.Value)
                                                  .ToDictionary(g => g.Key, g => g.Select(kv => kv.Key));
            _categoryUtilities.ExportCategories(OutputDirectory, assetsByCategory);
        }

        #endregion

        public void Dispose()
        {
            _projectProvider.ActiveProjectModified -= ProjectProvider_ActiveProjectModified;
            _categoryProvider.PropertyChanged -= CategoryProvider_PropertyChanged;
            _projectLock?.Dispose();
            _projectLock = null;
        }
    }
}
