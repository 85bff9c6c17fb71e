/*
 * Tracks the asset project being edited, whether new, loaded from a file or imported, and keeps a
 * working copy of its meta info (title, description, category) that every setter writes back into
 * the project before raising a modification event. Before a save, DetectConflictsInProjectAsync
 * compares the selected category with the shared category list and with the category stored in the
 * file on disk. It measures both against _baseCategoryId, the category as of the last load, save
 * or adopted remote change. SaveProjectAndCategoriesAsync then writes the project and the category
 * changes while holding a directory lock. Model imports are refused for files the analyzer flags
 * as official assets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Eltador.ContentTooling.Common;
using Eltador.ContentTooling.Common.FileSystem;
using Eltador.ContentTooling.Common.IO;
using Eltador.ContentTooling.Common.IO.ModelImport;
using Eltador.ContentTooling.Localization;
using Eltador.CustomAssetEditor.Categories;
using Eltador.CustomAssetEditor.ConflictResolution;
using Eltador.FileFormats;
using Eltador.FileSystem;
using Eltador.Gui;
using Eltador.IO;

namespace Eltador.CustomAssetEditor.Editor
{
    public class CustomAssetEditorActiveAssetProjectProvider : ActiveAssetProjectProvider
    {
        private readonly ProjectDirectoryLockFactory _projectDirectoryLockFactory;
        private readonly CategoryProvider _categoryProvider;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IFileRecycler _fileRecycler;
        private AssetMetaInfo _assetMetaInfo;
        /// <summary>
        /// Common ancestor for the three-way comparison of the local and remote category; it
        /// changes only on load, save or adoption of a remote category.
        /// </summary>
        private Guid _baseCategoryId;

        /// <summary>
        /// A project counts as new while it has no source file; SaveProjectToFile sets one, so the
        /// first save ends this state.
        /// </summary>
        public bool IsNewProject => string.IsNullOrEmpty(ActiveProjectSourceFile);
        /// <summary>
        /// True from ImportProject until the next save; while true, conflict detection does not
        /// read the file at the destination path.
        /// </summary>
        public bool IsImportedProject { get; private set; }
        public string ActiveProjectSourceFile { get; private set; }

        public CustomAssetEditorActiveAssetProjectProvider(SourceModelImporter sourceModelImporter,
                                                           ProjectDirectoryLockFactory projectDirectoryLockFactory,
                                                           AssetOutputGenerator assetOutputGenerator,
                                                           CategoryProvider categoryProvider,
                                                           IFileSystemProvider fileSystemProvider,
                                                           IFileRecycler fileRecycler)
            : base(sourceModelImporter, assetOutputGenerator)
        {
            _projectDirectoryLockFactory = projectDirectoryLockFactory;
            _categoryProvider = categoryProvider;
            _fileSystemProvider = fileSystemProvider;
            _fileRecycler = fileRecycler;
        }

        public void InitializeNewProject()
        {
            ActiveProjectSourceFile = null;
            var assetProject = new AssetProject
            {
                ProjectInfo = { Id = Guid.NewGuid() }
            };
            // Calls the base directly because this class's override throws; each entry point sets
            // the source file and reloads the meta info alongside.
            base.SetActiveProject(assetProject);
            LoadAssetMetaInfoFromActiveProject();
        }

        public void SetActiveProjectFromFile(string projectFile)
        {
            ActiveProjectSourceFile = projectFile;
            base.SetActiveProject(LoadProjectFile(projectFile));
            IsImportedProject = false;
            LoadAssetMetaInfoFromActiveProject();
        }

        public void ImportProject(AssetProject project, string destinationPath)
        {
            ActiveProjectSourceFile = destinationPath;
            base.SetActiveProject(project);
            IsImportedProject = true;
            LoadAssetMetaInfoFromActiveProject();
        }

        private AssetProject LoadProjectFile(string projectFile)
        {
            using (Stream src = _fileSystemProvider.OpenRead(projectFile))
                return AssetProjectSerializer.Deserialize(src);
        }

        /// <summary>
        /// Sealed and throwing, so a project can only become active through the three entry points
        /// that keep the source file and meta info in step.
        /// </summary>
        public sealed override void SetActiveProject(AssetProject assetProject)
        {
            throw new NotSupportedException();
        }

        private void LoadAssetMetaInfoFromActiveProject()
        {
            // A project without meta info falls back to the default value, and its Category
            // becomes the base category below.
            if (!AssetMetaInfoProvider.TryGetAssetMetaInfo(ActiveProject, out _assetMetaInfo))
                _assetMetaInfo = default;
            _baseCategoryId = _assetMetaInfo.Category;
        }

        public string Title => _assetMetaInfo.Title;

        public void SetTitle(string assetTitle)
        {
            // Sanitize all new project names before they're used anywhere.
            if (IsNewProject && !string.IsNullOrWhiteSpace(assetTitle))
            {
                // Only a new project's working title follows the title, and only when the title is
                // not blank; the invalid filename characters are removed there, while the meta
                // info keeps the raw text.
                ActiveProject.ProjectInfo.WorkingTitle = FilenameSanitizer.RemoveInvalidFilenameChars(assetTitle);
            }
            _assetMetaInfo.Title = assetTitle;
            SaveMetaInfo();
        }

        public string Description => _assetMetaInfo.Description;

        public void SetDescription(string assetDescription)
        {
            _assetMetaInfo.Description = assetDescription;
            SaveMetaInfo();
        }

        public Guid CategoryId => _assetMetaInfo.Category;

        public void SetCategory(Guid categoryId)
        {
            _assetMetaInfo.Category = categoryId;
            SaveMetaInfo();
        }

        private void SaveMetaInfo()
        {
            // The whole meta info is written back on every single-field change, then listeners are
            // told the attachment area changed.
            AssetMetaInfoProvider.SetAssetMetaInfo(ActiveProject, _assetMetaInfo);
            RaiseActiveProjectModified(new(ModificationArea.Attachment));
        }

        public async Task<IEnumerable<CategoryConflict>> DetectConflictsInProjectAsync(string assetProjectFile)
        {
            // Looked up before the provider's own detection runs; null when the selected id is not
            // in the list.
            var newCategory = _categoryProvider.Categories.SingleOrDefault(c => c.Id == CategoryId);
            List<CategoryConflict> categoryLoss = await _categoryProvider.DetectConflictsAsync().ConfigureAwait(false);

            // The category conflicts are passed on so that a selected category that vanished but
            // has a remote duplicate can be remapped instead of reported as deleted.
            var assetConflicts = await DetectAssetConflictAsync(assetProjectFile, newCategory, categoryLoss);
            categoryLoss = categoryLoss.Concat(assetConflicts).ToList();

            if (categoryLoss.Any())
            {
                // Duplicates only move the selection; they stay in the returned list.
                ResolveDuplicatedCategoryConflicts(categoryLoss);
            }

            return categoryLoss;
        }

        public async Task SaveProjectAndCategoriesAsync(string assetProjectFile)
        {
            using IDisposable directoryLock = await _projectDirectoryLockFactory.LockProjectDirectoryAsync().ConfigureAwait(false);
            // The lock covers both writes: the project is serialized on a thread pool thread
            // first, then the category changes are saved.
            await Task.Run(() => SaveProjectToFile(assetProjectFile)).ConfigureAwait(false);
            await _categoryProvider.SaveCategoryChangesAsync().ConfigureAwait(false);
        }

        private void ResolveDuplicatedCategoryConflicts(List<CategoryConflict> conflicts)
        {
            var duplicates = conflicts.Where(c => c.ConflictType == ConflictType.CategoryDuplicate).ToList();

            foreach (var conflict in duplicates)
            {
                // When the selected category is the local side of a duplicate, the selection moves
                // to the surviving id; each move saves the meta info and raises the modified
                // event.
                if (conflict.ConflictingLocalCategory.Id == CategoryId)
                    SetCategory(conflict.Category.Id);
            }
        }

        /// <summary>
        /// First checks whether the locally chosen category still exists, then compares against the
        /// category in the file on disk.
        /// </summary>
        private async Task<IEnumerable<CategoryConflict>> DetectAssetConflictAsync(string assetProjectFile, Category changedCategory, IEnumerable<CategoryConflict> categoryConflicts)
        {
            List<CategoryConflict> conflicts = new();

            // If a saved category is selected during conflict resolution, the id is saved to _baseCategoryId. 
            // The conflict then happens if the saved category is deleted remotely.
            if (CategoryId != _baseCategoryId && CategoryId != Guid.Empty
                && !_categoryProvider.Categories.Any(c => c.Id == CategoryId))
            {
                // When no matching duplicate exists, the default value has no Category and the
                // else branch runs.
                var categoryConflict = categoryConflicts.SingleOrDefault(c => c.ConflictingLocalCategory.Id == CategoryId && c.ConflictType == ConflictType.CategoryDuplicate);
                if (categoryConflict.Category is not null)
                    SetCategory(categoryConflict.Category.Id);
                else
                {
                    // The selection is cleared to Guid.Empty and a CategoryDeleted conflict
                    // carries the category looked up by the caller.
                    SetCategory(Guid.Empty);
                    conflicts.Add(new CategoryConflict
                    {
                        Category = changedCategory,
                        ConflictType = ConflictType.CategoryDeleted
                    });
                }
            }

            // These projects have no earlier file of their own, so only the conflicts from the
            // first check are returned.
            if (IsNewProject || IsImportedProject)
                return conflicts;

            // A missing file is swallowed, leaving only the conflicts found so far.
            try
            {
                var project = await Task.Run(() => LoadProjectFile(assetProjectFile)).ConfigureAwait(false);

                if (AssetMetaInfoProvider.TryGetAssetMetaInfo(project, out AssetMetaInfo remoteAssetMetaInfo))
                {
                    var remoteCategoryId = remoteAssetMetaInfo.Category;

                    // Conflict only when both sides moved away from the base to different ids.
                    // Example: base A, local B, remote C reports C as the new category; local A
                    // with remote C reports nothing and adopts C below.
                    if (remoteCategoryId != _baseCategoryId && CategoryId != _baseCategoryId
                        && remoteCategoryId != CategoryId)
                    {
                        // A remote id unknown to the provider still gets a category with a
                        // localized placeholder name, so the conflict can be shown.
                        Category remoteCategory = _categoryProvider.Categories.SingleOrDefault(c => c.Id == remoteCategoryId)
                            ?? new Category() { Id = remoteCategoryId, Name = Eltador.ContentTooling.Localization.CustomAssetEditor.Conflict_UnknownName_Text };

                        conflicts.Add(new CategoryConflict()
                        {
                            AssetName = Title,
                            Category = remoteCategory,
                            ConflictType = ConflictType.AssetRecategorized
                        });
                    }

                    // Any remote change is adopted, overriding the local choice even after a
                    // conflict is reported, and the base moves to it so the same change is not
                    // reported again.
                    if (remoteCategoryId != _baseCategoryId)
                    {
                        SetCategory(remoteCategoryId);
                        _baseCategoryId = remoteCategoryId;
                    }
                }
            }
            catch (FileNotFoundException) { }

            return conflicts;
        }

        private void SaveProjectToFile(string assetProjectFile)
        {
            // Recording the target as source file makes IsNewProject false from here on.
            ActiveProjectSourceFile = assetProjectFile;
            // An existing file is moved to the recycle bin instead of being overwritten in place.
            if (_fileSystemProvider.Exists(assetProjectFile))
                _fileRecycler.MoveFileToRecycleBin(assetProjectFile);

            using (Stream dest = _fileSystemProvider.Create(assetProjectFile))
            {
                AssetProjectSerializer.Serialize(ActiveProject, dest);
                // After writing, the saved category becomes the base and the import flag is
                // cleared, so the next detection compares against this file.
                _baseCategoryId = CategoryId;
                IsImportedProject = false;
            }
        }

        public void ImportCollisionModel(string collisionModelFilename)
        {
            // Rejects the file with a localized user-facing error before the base importer reads
            // it.
            ThrowIfOfficialEltadorAsset(collisionModelFilename);
            base.ImportCollisionModel(collisionModelFilename);
        }

        public void ImportSourceModel(string sourceModelFilename, ModelImportConflict.ModelImportConflictResolutionHandler modelImportConflictResolution = null)
        {
            ThrowIfOfficialEltadorAsset(sourceModelFilename);
            base.ImportSourceModel(sourceModelFilename, modelImportConflictResolution);
        }

        private void ThrowIfOfficialEltadorAsset(string filename)
        {
            if (SourceFileAnalyzer.IsOfficialEltadorAssetFile(filename))
                throw new UserFriendlyException(Eltador.ContentTooling.Localization.CustomAssetEditor.ImportModel_OfficialEltadorAssetError_Text, null);
        }
    }
}
