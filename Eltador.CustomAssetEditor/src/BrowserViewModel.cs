/*
 * Loads the asset project files (*.assetpkg) found at the top level of the configured project
 * directory into an observable list, sorted newest first, and keeps category moves and deletions
 * in memory until SaveChangesAsync applies them. Saving takes a directory lock, saves category
 * changes, writes the category export, rewrites and re-exports affected projects in parallel,
 * deletes projects marked for deletion, and removes asset directories whose ids match no listed
 * project. A file watcher only sets a flag, which RefreshIfProjectDirectoryContainsChangesAsync
 * checks before reloading. Projects and its backing list stay null until the first RefreshAsync
 * finishes, and most members read them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Eltador.Async;
using Eltador.CustomAssetEditor.Categories;
using Eltador.CustomAssetEditor.ConflictResolution;
using Eltador.CustomAssetEditor.Settings;
using Eltador.ExtensionMethods;
using Eltador.FileFormats;
using Eltador.FileSystem;
using Eltador.ContentTooling.Common;
using Eltador.ContentTooling.Common.IO;

namespace Eltador.CustomAssetEditor
{
    public class BrowserViewModel : ObservableObject,
        IDisposable
    {
        /// <summary>
        /// Sorts entries by DateModified in descending order, because it compares y to x.
        /// LoadProjects uses it for the initial sort, and DiscardChanges uses it in BinarySearch to
        /// put restored entries back in date order.
        /// </summary>
        private class ProjectDateComparer : IComparer<AssetProjectListEntry>
        {
            public static ProjectDateComparer Instance { get; } = new ProjectDateComparer();

            public int Compare(AssetProjectListEntry x, AssetProjectListEntry y)
            {
                return y.DateModified.CompareTo(x.DateModified);
            }
        }

        private readonly ISettingsManager _settingsManager;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ProjectDirectoryLockFactory _projectDirectoryLockFactory;
        private readonly AssetUtilities _assetUtilities;
        private readonly CategoryUtilities _categoryUtilities;
        private readonly ILogger _logger;
        /// <summary>
        /// Source directory taken from settings. OnSettingsSaved replaces it, and every file
        /// enumeration reads it at call time.
        /// </summary>
        private string _projectDirectory;
        /// <summary>
        /// Set by watcher events for relevant files and cleared at the end of every RefreshAsync,
        /// even one that failed.
        /// </summary>
        private bool _projectDirectoryContainsChanges;
        private IFileSystemWatcher _projectDirectoryWatcher;
        /// <summary>
        /// Paths that failed to deserialize during the last refresh. GetAssetWriteActionsAsync
        /// skips these files silently instead of reporting them again.
        /// </summary>
        private string[] _failedProjectPaths;
        /// <summary>
        /// Mutable backing list that Projects wraps. RefreshAsync replaces both together, so the
        /// Projects change notification rebinds the UI to the new list.
        /// </summary>
        private ObservableCollection<AssetProjectListEntry> _projectsWriteable;
        private ReadOnlyObservableCollection<AssetProjectListEntry> _projects;
        private bool _isLoading;

        #region Properties

        public ReadOnlyObservableCollection<AssetProjectListEntry> Projects
        {
            get => _projects;
            private set => SetProperty(ref _projects, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public CategoryProvider CategoryProvider { get; }

        /// <summary>
        /// Not notified on its own. Any code that changes one of these three sources raises
        /// PropertyChanged for it explicitly.
        /// </summary>
        public bool HasUnsavedChanges => CategoryProvider.UnsavedChanges.Any()
                                         || _recategorisedProjects.Any()
                                         || _deletedProjects.Any();

        /// <summary>
        /// Loads the settings again on every access, so a changed output directory takes effect
        /// immediately.
        /// </summary>
        public string OutputDirectory => _settingsManager.Load()
                                                         .OutputDirectory;

        /// <summary>
        /// Recomputed on every access from valid projects only, grouped by category, with
        /// uncategorised projects under Guid.Empty. For example, valid projects 1 and 2 in category
        /// A plus an invalid project 3 in A give {A: [1, 2]}.
        /// </summary>
        private IDictionary<Guid, IEnumerable<Guid>> _assetsByCategory =>
            Projects.Where(p => p.IsValid)
                    .GroupBy(p => p.Category)
                    .ToDictionary(g => g.Key, g => g.Select(v => v.Id));

        /// <summary>
        /// Ids of categories removed by pending, unsaved category changes, read from the OldItems
        /// of each Remove change.
        /// </summary>
        private IEnumerable<Guid> RemovedCategories => CategoryProvider.UnsavedChanges.Where(e => e.Action == NotifyCollectionChangedAction.Remove)
                                                                       .SelectMany(e => e.OldItems.Cast<Category>())
                                                                       .Select(c => c.Id);

        #endregion

        /// <summary>
        /// The category each project had before its first in-memory change, keyed by file path
        /// ignoring case. DiscardChanges uses it to restore the originals.
        /// </summary>
        private readonly Dictionary<string, Guid> _previousProjectCategories =
            new Dictionary<string, Guid>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// For each recategorised path: the category when it was first moved (initial) and its
        /// latest target (final). Saving and conflict detection both read it.
        /// </summary>
        private readonly Dictionary<string, (Guid initial, Guid final)> _recategorisedProjects =
            new Dictionary<string, (Guid initial, Guid final)>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Projects taken out of the list that are waiting for deletion. Each keeps its project
        /// lock until saving deletes the file or DiscardChanges restores the entry.
        /// </summary>
        private readonly Dictionary<string, (AssetProjectListEntry project, IDisposable projectLock)> _deletedProjects =
            new Dictionary<string, (AssetProjectListEntry, IDisposable)>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Uses weak event subscriptions, so the settings manager and category provider do not keep
        /// this view model alive. Only the directory is read here; projects are not loaded until
        /// RefreshAsync runs.
        /// </summary>
        public BrowserViewModel(ISettingsManager settingsManager,
                                IFileSystemProvider fileSystemProvider,
                                ProjectDirectoryLockFactory projectDirectoryLockFactory,
                                CategoryProvider categoryProvider,
                                AssetUtilities assetUtilities,
                                CategoryUtilities categoryUtilities,
                                ILogger logger)
        {
            _settingsManager = settingsManager;
            _fileSystemProvider = fileSystemProvider;
            _projectDirectoryLockFactory = projectDirectoryLockFactory;
            CategoryProvider = categoryProvider;
            _assetUtilities = assetUtilities;
            _categoryUtilities = categoryUtilities;
            _logger = logger;

            WeakEventManager<ISettingsManager, SettingsSavedEventArgs>.AddHandler(_settingsManager, nameof(_settingsManager.SettingsSaved), OnSettingsSaved);
            PropertyChangedEventManager.AddHandler(CategoryProvider, CategoryProvider_UnsavedChangesChanged, nameof(CategoryProvider.UnsavedChanges));

            _projectDirectory = _settingsManager.Load().ProjectDirectory;
            CreateProjectDirectoryWatcher();
        }

        /// <summary>
        /// Besides notifying HasUnsavedChanges, clears the category of every listed project whose
        /// category is being removed. These clears are not recorded in the recategorisation map;
        /// SaveChangesAsync handles them through the removed-category set instead.
        /// </summary>
        private void CategoryProvider_UnsavedChangesChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(HasUnsavedChanges));

            if (Projects is null)
            {
                return;
            }

            var removedCategories = new HashSet<Guid>(RemovedCategories);
            foreach (var project in Projects)
            {
                if (removedCategories.Contains(project.Category))
                {
                    // Only the first entry is kept, so a project recategorised first and then hit
                    // by a category removal keeps its original category.
                    if (!_previousProjectCategories.ContainsKey(project.FilePath))
                    {
                        _previousProjectCategories[project.FilePath] = project.Category;
                    }
                    // default is Guid.Empty, which the rest of the class treats as uncategorised.
                    project.Category = default;
                }
            }
        }

        private void OnSettingsSaved(object sender, SettingsSavedEventArgs e)
        {
            // Compared with the case-sensitive == operator, so a path that differs only in case
            // counts as a new directory.
            if (e.Settings.ProjectDirectory == _projectDirectory)
            {
                return;
            }

            _projectDirectory = e.Settings.ProjectDirectory;
            CreateProjectDirectoryWatcher();

            // Reset categories to avoid conflicts
            CategoryProvider.Reset();

            // Reload projects
            RefreshAsync()
                    .FireAndForget(HandleRefreshException);
        }

        /// <summary>
        /// The exception is neither shown nor logged here; the user gets only a generic localized
        /// error box.
        /// </summary>
        private void HandleRefreshException(Exception ex)
        {
            MessageBox.Show(ContentTooling.Localization.CustomAssetEditor.BrowseAssets_Failed_Body,
                            ContentTooling.Localization.CustomAssetEditor.Title_Text,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
        }

        #region Projects

        public Task RefreshIfProjectDirectoryContainsChangesAsync()
        {
            // Returns an already completed task when no relevant file event has arrived since the
            // last refresh.
            return _projectDirectoryContainsChanges
                       ? RefreshAsync()
                       : Task.CompletedTask;
        }

        /// <summary>
        /// The category refresh and the project load (on the thread pool) run at the same time. If
        /// either throws, the exception propagates and the previous collections stay in place,
        /// while the finally block still clears the change flag and IsLoading.
        /// </summary>
        public async Task<IReadOnlyDictionary<string, Exception>> RefreshAsync()
        {
            IsLoading = true;

            var categoryTask = CategoryProvider.RefreshWithRemoteStateAsync();
            var projectsLoadTask = Task.Run(LoadProjects);
            try
            {
                await Task.WhenAll(categoryTask, projectsLoadTask);

                // A new collection replaces the old one instead of being filled in place, so the
                // old list is never changed while the UI is bound to it.
                _projectsWriteable = new ObservableCollection<AssetProjectListEntry>(projectsLoadTask.Result.Projects);
                Projects = new ReadOnlyObservableCollection<AssetProjectListEntry>(_projectsWriteable);
                _failedProjectPaths = projectsLoadTask.Result.FailedProjects.Keys.ToArray();

                // Maps each unreadable project path to its exception, so the caller can report
                // them.
                return projectsLoadTask.Result.FailedProjects;
            }
            finally
            {
                _projectDirectoryContainsChanges = false;
                IsLoading = false;
            }
        }

        /// <summary>
        /// Reads only the metadata of each project file. A file that fails is logged and recorded
        /// by path, and the remaining files are still loaded. The returned array is sorted newest
        /// first.
        /// </summary>
        private (AssetProjectListEntry[] Projects, Dictionary<string, Exception> FailedProjects) LoadProjects()
        {
            var projects = new List<AssetProjectListEntry>();
            var failures = new Dictionary<string, Exception>();

            foreach (var projectPath in GetProjectPaths())
            {
                try
                {
                    using (var projectStream = _fileSystemProvider.OpenRead(projectPath))
                    {
                        var project = AssetProjectSerializer.DeserializeMetadataOnly(projectStream);
                        projects.Add(CreateProjectListEntry(project, projectPath));
                    }
                }
                catch (Exception e)
                {
                    _logger.LogException(e);
                    failures[projectPath] = e;
                }
            }

            return (projects.OrderBy(e => e, ProjectDateComparer.Instance).ToArray(), failures);
        }

        /// <summary>
        /// Reads one project's metadata again and replaces its entry at the same index, without
        /// re-sorting. targetProject must be in the backing list; otherwise IndexOf returns -1 and
        /// the indexer throws.
        /// </summary>
        public async Task RefreshProjectAsync(AssetProjectListEntry targetProject)
        {
            IsLoading = true;
            try
            {
                AssetProject refreshedProject = null;
                await Task.Run(() =>
                {
                    using (var projectStream = _fileSystemProvider.OpenRead(targetProject.FilePath))
                    {
                        refreshedProject = AssetProjectSerializer.DeserializeMetadataOnly(projectStream);
                    }
                });

                var entry = CreateProjectListEntry(refreshedProject, targetProject.FilePath);

                var index = _projectsWriteable.IndexOf(targetProject);
                _projectsWriteable[index] = entry;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// The result of TryGetAssetMetaInfo is ignored, and metaInfo is used either way.
        /// DateModified is the file's last write time, which the date comparer sorts on. IsValid
        /// decides whether the entry is exported and whether it counts in _assetsByCategory.
        /// </summary>
        private AssetProjectListEntry CreateProjectListEntry(
            AssetProject project,
            string projectPath)
        {
            AssetMetaInfoProvider.TryGetAssetMetaInfo(project, out var metaInfo);
            return new AssetProjectListEntry(_projectDirectoryLockFactory)
            {
                Id = project.ProjectInfo.Id,
                WorkingTitle = project.ProjectInfo.WorkingTitle,
                Title = metaInfo.Title,
                Description = metaInfo.Description,
                Category = metaInfo.Category,
                Thumbnail = project.MetaData.HasThumbnail
                                ? BitmapFrame.Create(project.MetaData.GetThumbnail())
                                : null,
                FilePath = projectPath,
                DateModified = _fileSystemProvider.GetLastWriteTime(projectPath),
                IsValid = AssetDefinitionCreator.IsValid(project)
            };
        }

        private IEnumerable<string> GetProjectPaths()
        {
            // Only the top level is searched, so project files in subfolders are not listed, saved
            // or counted as current.
            return _fileSystemProvider.EnumerateFiles(_projectDirectory, "*.assetpkg", SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Projects already in the target category are skipped. For the rest, the original category
        /// is recorded only once, and the pending entry keeps its first initial value while final
        /// follows the latest move. Example: moving A to B and then to C gives (A, C) with a
        /// recorded original of A. Moving it back to A leaves (A, A), which still counts as an
        /// unsaved change.
        /// </summary>
        public void RecategoriseProjects(IEnumerable<AssetProjectListEntry> projects, Guid category)
        {
            foreach (var project in projects)
            {
                if (project.Category == category)
                {
                    // Ignore if the project already has the target category
                    continue;
                }

                if (!_previousProjectCategories.ContainsKey(project.FilePath))
                {
                    // Store the current category in the list of changes
                    _previousProjectCategories[project.FilePath] = project.Category;
                }

                // The first lambda creates the entry from the current category; the second keeps
                // the stored initial category and updates only final.
                _recategorisedProjects.AddOrUpdate(project.FilePath,
                                                   (_) => (project.Category, category),
                                                   (_, x) => (x.Item1, category));

                project.Category = category;
            }

            RaisePropertyChanged(nameof(HasUnsavedChanges));
        }

        /// <summary>
        /// Nothing is deleted on disk here. Each project is locked, hidden from the list and parked
        /// with its lock until saving deletes it or DiscardChanges restores it. Projects that
        /// cannot be locked are logged and returned by title. Their pending recategorisation is
        /// dropped, because the file is going away.
        /// </summary>
        public async Task<List<string>> DeleteProjectsAsync(IEnumerable<AssetProjectListEntry> projects)
        {
            var failedProjects = new List<string>();

            foreach (var project in projects)
            {
                IDisposable projectLock;
                try
                {
                    // The lock is held across the whole pending period, so the lock factory
                    // reports the file as locked until it is released.
                    projectLock = await _projectDirectoryLockFactory.LockProjectAsync(project.FilePath);
                }
                catch (Exception e)
                {
                    _logger.LogException(e, $"Failed to lock \"{project.FilePath}\" for deletion.");
                    failedProjects.Add(project.Title);
                    continue;
                }

                _projectsWriteable.Remove(project);
                project.IsSelected = false;

                _deletedProjects[project.FilePath] = (project, projectLock);
                _recategorisedProjects.Remove(project.FilePath);
            }

            RaisePropertyChanged(nameof(HasUnsavedChanges));
            return failedProjects;
        }

        public async Task<IEnumerable<CategoryConflict>> DetectConflictsAsync()
        {
            // Takes a snapshot of the current categories before the provider's conflict detection,
            // so categories that detection removes can still be named in CategoryDeleted
            // conflicts.
            var previousCategories = CategoryProvider.Categories.ToDictionary(c => c.Id);

            var conflicts = await CategoryProvider.DetectConflictsAsync();
            conflicts = conflicts.Concat(DetectAssetConflicts(previousCategories))
                                 .ToList();

            if (conflicts.Any())
            {
                // Applies the resolved categories to the in-memory project entries so that they
                // match the conflicts being returned.
                ResolveAssetRelatedCategoryConflicts(conflicts);
            }

            return conflicts;
        }

        #endregion

        public async Task<IReadOnlyDictionary<string, Exception>> SaveChangesAsync(IProgress<double> progress)
        {
            // The directory-wide lock is held for the whole save. While it is held, the watcher
            // handler ignores events, so files this save writes do not mark the directory as
            // changed.
            using (var projectLock = await _projectDirectoryLockFactory.LockProjectDirectoryAsync())
            {
                // Read before the category save, so this set and categoriesChanged reflect the
                // pending changes as they stood when the save began.
                var removedCategoryIds = new HashSet<Guid>(RemovedCategories);

                var categoriesChanged = CategoryProvider.UnsavedChanges.Any();
                var projectsRecategorised = removedCategoryIds.Any()
                                            || _recategorisedProjects.Any()
                                            || _deletedProjects.Any();

                if (categoriesChanged)
                {
                    await CategoryProvider.SaveCategoryChangesAsync();
                }

                if (categoriesChanged || projectsRecategorised)
                {
                    // The category export is rewritten whenever categories or project membership
                    // change, because it lists asset ids per category.
                    await Task.Run(() => _categoryUtilities.ExportCategories(OutputDirectory, _assetsByCategory));
                }

                IDictionary<string, Exception> failures = new Dictionary<string, Exception>();
                if (projectsRecategorised)
                {
                    // Create file writing jobs for all affected projects
                    var (writeActions, concurrentFailures) = await GetAssetWriteActionsAsync(removedCategoryIds, progress);

                    // Execute file writing jobs for all affected projects.
                    await Task.WhenAll(writeActions.Select(Task.Run));

                    // Remove successfully saved projects from recategorisedProjects
                    foreach (var path in _recategorisedProjects.Keys.ToList().Where(p => !concurrentFailures.ContainsKey(Path.GetFileNameWithoutExtension(p))))
                    {
                        _recategorisedProjects.Remove(path);
                    }

                    RaisePropertyChanged(nameof(HasUnsavedChanges));

                    // The concurrent map becomes the result, so the obsolete-directory step below
                    // adds its failures to the same map.
                    failures = concurrentFailures;
                }

                // Remove obsolete assets
                await Task.Run(() =>
                {
                    // Every listed project counts, valid or not. Projects parked for deletion are
                    // no longer in Projects, so their asset directories are removed here if they
                    // still exist.
                    var assetIds = new HashSet<Guid>(Projects.Select(p => p.Id));
                    var obsoleteAssetDirs = _assetUtilities.ListAssetDirectories(OutputDirectory)
                                                .Where(t => !assetIds.Contains(t.Item1));

                    foreach (var (_, assetDir) in obsoleteAssetDirs)
                    {
                        try
                        {
                            _fileSystemProvider.DeleteDirectory(assetDir, true);
                        }
                        catch (Exception e)
                        {
                            _logger.LogException(e, $"Could not delete {assetDir}.");

                            // Keyed by the directory name plus the localized delete label, so the
                            // caller can tell delete failures from export failures.
                            failures[$"{Path.GetFileNameWithoutExtension(assetDir)} ({ContentTooling.Localization.Common.Delete_Button})"] = e;
                        }
                    }
                });

                return new ReadOnlyDictionary<string, Exception>(failures);
            }
        }

        /// <summary>
        /// Checks the disk against pending recategorisations and listed categories. A pending
        /// project whose file has gone yields AssetDeleted. One whose on-disk category is neither
        /// its initial nor its final category yields AssetRecategorized and takes the on-disk
        /// value. A listed project whose category no longer exists yields CategoryDeleted and
        /// becomes uncategorised.
        /// </summary>
        private List<CategoryConflict> DetectAssetConflicts(Dictionary<Guid, Category> previousCategories)
        {
            var conflicts = new List<CategoryConflict>();

            var currentProjectPaths = GetProjectPaths();

            // Iterates over a copy, because entries are removed from the dictionary inside the
            // loop.
            foreach (var recategorizedProject in _recategorisedProjects.ToList())
            {
                // Single throws unless exactly one listed project has this path.
                var asset = Projects.Single(p => p.FilePath == recategorizedProject.Key);

                if (!currentProjectPaths.Contains(recategorizedProject.Key))
                {
                    _recategorisedProjects.Remove(recategorizedProject.Key);

                    conflicts.Add(new CategoryConflict
                    {
                        AssetName = asset.Title,
                        ConflictType = ConflictType.AssetDeleted
                    });
                    continue;
                }

                try
                {
                    using (var projectStream = _fileSystemProvider.OpenRead(recategorizedProject.Key))
                    {
                        var project = AssetProjectSerializer.Deserialize(projectStream);

                        // A project without meta info is skipped and keeps its pending
                        // recategorisation.
                        if (!AssetMetaInfoProvider.TryGetAssetMetaInfo(project, out var metaInfo))
                        {
                            continue;
                        }

                        // Example: pending (A, B). A file on disk still in A or already in B is
                        // not a conflict; a file in C was changed outside this session, so that
                        // change wins and the local move is dropped.
                        if (recategorizedProject.Value.initial != metaInfo.Category
                            && recategorizedProject.Value.final != metaInfo.Category)
                        {
                            conflicts.Add(new CategoryConflict
                            {
                                AssetName = asset.Title,
                                Category = CategoryProvider.Categories.SingleOrDefault(c => c.Id == metaInfo.Category),
                                ConflictType = ConflictType.AssetRecategorized
                            });

                            _recategorisedProjects.Remove(recategorizedProject.Key);
                            asset.Category = metaInfo.Category;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Read failures are only logged; the pending move stays in place and is
                    // applied on save.
                    _logger.LogException(e);
                }
            }

            // One conflict is added per project, so three projects in the same missing category
            // produce three CategoryDeleted conflicts.
            foreach (var assetProjects in Projects)
            {
                if (assetProjects.Category == Guid.Empty)
                {
                    continue;
                }

                if (CategoryProvider.Categories.Any(c => c.Id == assetProjects.Category))
                {
                    continue;
                }

                conflicts.Add(new CategoryConflict
                {
                    Category = previousCategories.GetValueOrDefault(assetProjects.Category),
                    ConflictType = ConflictType.CategoryDeleted
                });

                assetProjects.Category = Guid.Empty;
            }

            return conflicts;
        }

        /// <summary>
        /// Changes only the in-memory entries; the pending-change dictionaries are not touched.
        /// Conflict types other than the two handled here need no change to projects.
        /// </summary>
        private void ResolveAssetRelatedCategoryConflicts(List<CategoryConflict> conflicts)
        {
            foreach (var conflict in conflicts)
            {
                switch (conflict.ConflictType)
                {
                    case ConflictType.CategoryDeleted:
                        Projects.Where(a => a.Category == conflict.Category.Id)
                                .ForEach(a => a.Category = Guid.Empty);
                        break;

                    case ConflictType.CategoryDuplicate:
                        // Projects that used the local duplicate are moved to the category id
                        // carried by the conflict.
                        Projects.Where(a => a.Category == conflict.ConflictingLocalCategory.Id)
                                .ForEach(a => a.Category = conflict.Category.Id);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// One thread-pool task per project file currently on disk either handles a pending
        /// deletion at once or prepares the updated project and adds a deferred write action. The
        /// actions are returned without running, and the caller runs them in parallel. All tasks
        /// share the failure map and the progress counter, so both are updated through thread-safe
        /// types.
        /// </summary>
        private async Task<(List<Action> writeActions, ConcurrentDictionary<string, Exception> failures)> GetAssetWriteActionsAsync(
            HashSet<Guid> removedCategoryIds,
            IProgress<double> progress)
        {
            var writeActions = new List<Action>();
            var failures = new ConcurrentDictionary<string, Exception>();

            var processedFiles = 1;
            // Example: 4 listed projects give 13 steps, and the counter starts at 1 for the
            // category write, so the first report is 1/13. A prepared project adds one step in its
            // preparation finally and two more later, either in the skip branch or around its
            // write and export, reaching 13/13 when all finish.
            double totalSteps = Projects.Count * 3
                                + 1; // Number of assets * (update metadata + generate asset + modify date) + (write categories)
            progress.Report(processedFiles / totalSteps);

            await Task.WhenAll(GetProjectPaths().Select(assetProjectPath => Task.Run(() =>
            {
                try
                {
                    // Load the project the recategorised asset to get its metadata.
                    AssetProject assetProject;
                    try
                    {
                        using (var projectStream = _fileSystemProvider.OpenRead(assetProjectPath))
                        {
                            assetProject = AssetProjectSerializer.Deserialize(projectStream);
                        }
                    }
                    catch
                    {
                        // If deserialization fails, it is disregarded here, because this is already handled during refresh
                        if (_failedProjectPaths.Contains(assetProjectPath))
                        {
                            // Files already known to be unreadable are skipped. Any other read
                            // failure is rethrown to the outer catch, which records it.
                            return;
                        }

                        throw;
                    }

                    // Computed before the deletion check, because the deletion branch needs the
                    // parent directory of this path.
                    var generatedAssetPath = _assetUtilities.GetAssetDefinitionPath(assetProject, OutputDirectory);

                    bool isDeleted;
                    // Read under the same lock that the removal below uses.
                    lock (_deletedProjects)
                    {
                        isDeleted = _deletedProjects.ContainsKey(assetProjectPath);
                    }

                    if (isDeleted)
                    {
                        try
                        {
                            // The generated asset lives in the directory that contains its
                            // definition file, and that whole directory is removed.
                            var generatedAssetDirectory = Path.GetDirectoryName(generatedAssetPath);
                            if (_fileSystemProvider.DirectoryExists(generatedAssetDirectory))
                            {
                                _fileSystemProvider.DeleteDirectory(generatedAssetDirectory, true);
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.LogException(e, $"Could not delete {generatedAssetPath}.");

                            // The key is the asset directory name plus the localized delete label,
                            // in the same form as the obsolete-directory failures.
                            failures[
                                    $"{Path.GetFileName(Path.GetDirectoryName(generatedAssetPath))} ({ContentTooling.Localization.Common.Delete_Button})"] =
                                e;
                        }

                        try
                        {
                            _fileSystemProvider.Delete(assetProjectPath);
                        }
                        catch (Exception e)
                        {
                            _logger.LogException(e, $"Could not delete {assetProjectPath}.");

                            failures[$"{Path.GetFileNameWithoutExtension(assetProjectPath)} ({ContentTooling.Localization.Common.Delete_Button})"] = e;
                        }

                        // The lock is released and the entry dropped even when deletion failed, so
                        // the project is not retried. The dictionary is not thread-safe and these
                        // lambdas run in parallel, so access to it is locked.
                        lock (_deletedProjects)
                        {
                            _deletedProjects[assetProjectPath].projectLock.Dispose();
                            _deletedProjects.Remove(assetProjectPath);
                        }
                        return;
                    }

                    // Metadata comes from the file on disk, not from the list entry, so the
                    // rewrite starts from the current file contents.
                    AssetMetaInfoProvider.TryGetAssetMetaInfo(assetProject, out var originalMetaInfo);

                    // Without a pending entry, categories is (Empty, Empty) and the asset counts
                    // as unchanged.
                    var hasAssetChanged = _recategorisedProjects.TryGetValue(assetProjectPath, out var categories);
                    // If the on-disk category or the pending target was removed, the target
                    // becomes Guid.Empty. Example: on disk A, A removed, so the file is rewritten
                    // uncategorised. On disk Empty with a pending move to a removed B, nothing
                    // changes, because hasAssetChanged becomes false.
                    if (removedCategoryIds.Contains(originalMetaInfo.Category) || removedCategoryIds.Contains(categories.final))
                    {
                        hasAssetChanged = originalMetaInfo.Category != default;
                        categories = default;
                    }

                    if (hasAssetChanged)
                    {
                        // Apply AssetMetaInfo 
                        originalMetaInfo.Category = categories.final;
                        // Only the in-memory project is updated; the file is written later by the
                        // deferred action.
                        AssetMetaInfoProvider.SetAssetMetaInfo(assetProject, originalMetaInfo);
                    }

                    // Only add to list if asset was recategorised
                    // OR was not exported correctly before
                    if (hasAssetChanged || AssetProjectIsOutdated(assetProjectPath, generatedAssetPath))
                    {
                        // The lock covers only the Add call, since several tasks add to the same
                        // list at once.
                        lock (writeActions)
                        writeActions.Add(() =>
                        {
                            try
                            {
                                try
                                {
                                    // A failed write is recorded under the bare file name and
                                    // stops before export. The inner finally counts the write step
                                    // either way, and the outer finally counts the export step, so
                                    // each project still adds two steps.
                                    using (var assetProjectFile = _fileSystemProvider.Create(assetProjectPath))
                                    {
                                        // Apply recategorisation to asset project
                                        AssetProjectSerializer.Serialize(assetProject, assetProjectFile);
                                    }
                                }
                                catch (Exception e)
                                {
                                    _logger.LogException(e, $"Could not save changes to {assetProjectPath}");
                                    failures[Path.GetFileNameWithoutExtension(assetProjectPath)] = e;
                                    return;
                                }
                                finally
                                {
                                    var processed = Interlocked.Increment(ref processedFiles);
                                    progress.Report(processed / totalSteps);
                                }

                                // Generate asset and save to output directory
                                _assetUtilities.GenerateAsset(assetProject, OutputDirectory);
                            }
                            catch (Exception e)
                            {
                                _logger.LogException(e, $"Could not export {assetProjectPath} to {OutputDirectory}.");

                                failures[$"{Path.GetFileNameWithoutExtension(assetProjectPath)} ({ContentTooling.Localization.Common.Export_Button})"] =
                                    e;
                            }
                            finally
                            {
                                // Regardless of success, count this project as completed to display progress correctly
                                var processed = Interlocked.Increment(ref processedFiles);
                                progress.Report(processed / totalSteps);
                            }
                        });
                    }
                    else
                    {
                        // Project was not recategorized, skip this project but still update the progress
                        _ = Interlocked.Increment(ref processedFiles);
                        // Two increments stand in for the write and export steps this project
                        // skips.
                        var processed = Interlocked.Increment(ref processedFiles);
                        progress.Report(processed / totalSteps);
                    }
                }
                catch (Exception e)
                {
                    _logger.LogException(e, $"Could not save changes to {assetProjectPath}");
                    // Recorded under the bare file name, so SaveChangesAsync keeps this path's
                    // recategorisation pending.
                    failures[Path.GetFileNameWithoutExtension(assetProjectPath)] = e;
                    return;
                }
                finally
                {
                    var processed = Interlocked.Increment(ref processedFiles);
                    progress.Report(processed / totalSteps);
                }
            })));

            // The actions have not run yet; running them is up to the caller.
            return (writeActions, failures);
        }

        /// <summary>
        /// Reverts in this order: category changes, pending moves, original categories (paths no
        /// longer listed are skipped), then parked deletions. Each deletion's lock is released and
        /// the entry is inserted again at its date-sorted position.
        /// </summary>
        public void DiscardChanges()
        {
            CategoryProvider.DiscardChanges();
            _recategorisedProjects.Clear();

            foreach (var kvp in _previousProjectCategories)
            {
                var project = Projects.SingleOrDefault(p => string.Equals(p.FilePath, kvp.Key, StringComparison.InvariantCultureIgnoreCase));
                if (project is null)
                {
                    continue;
                }

                project.Category = kvp.Value;
            }
            _previousProjectCategories.Clear();

            foreach (var deletedProject in _deletedProjects.Values)
            {
                var project = deletedProject.project;
                deletedProject.projectLock.Dispose();

                // A fresh copy is made on each pass, so entries restored earlier in this loop are
                // included in the search.
                var sortedProjects = _projectsWriteable.ToList();

                // Depends on the list still being sorted newest first by the same comparer.
                // Example: dates [10, 8, 5] and restoring 7 gives ~2, so the entry goes in at
                // index 2, giving [10, 8, 7, 5].
                var index = sortedProjects.BinarySearch(project, ProjectDateComparer.Instance);

                if (index < 0)
                {
                    // A negative result is the complement of the insertion point, and ~ turns it
                    // back into that index.
                    index = ~index;
                }

                _projectsWriteable.Insert(index, project);
            }
            _deletedProjects.Clear();

            RaisePropertyChanged(nameof(HasUnsavedChanges));
        }

        #region Asset Import

        public bool AssetProjectExistsInSourceDirectory(string projectFilePath)
        {
            // A case-sensitive substring test on the text, not a path comparison.
            return projectFilePath.Contains(_projectDirectory);
        }

        public bool AssetProjectIsLocked(string projectFilePath)
        {
            return _projectDirectoryLockFactory.IsLocked(projectFilePath);
        }

        private bool AssetProjectIsOutdated(string assetProjectPath, string exportPath)
        {
            try
            {
                // True when the project file is newer than its exported definition. Any exception
                // while reading either timestamp also gives true, so the project is exported
                // again.
                return _fileSystemProvider.GetLastWriteTime(assetProjectPath) > _fileSystemProvider.GetLastWriteTime(exportPath);
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Returns an AssetImport that holds the project, its target path in the project directory
        /// and a lock on the target name. The caller owns the lock. A duplicate does not stop the
        /// import; it is only reported through onDuplicate with the existing path. Every failure is
        /// logged and rethrown.
        /// </summary>
        public async Task<AssetImport> ImportAssetProjectAsync(string projectFilePath, Action<string> onDuplicate)
        {
            try
            {
                var assetProject = await Task.Run(() =>
                {
                    using (var projectStream = _fileSystemProvider.OpenRead(projectFilePath))
                    {
                        return AssetProjectSerializer.Deserialize(projectStream);
                    }
                });

                // Unset category to not impact recategorisation
                AssetMetaInfoProvider.TryGetAssetMetaInfo(assetProject, out var metaInfo);
                // Guid.Empty means uncategorised, so the imported project starts outside every
                // category.
                metaInfo.Category = Guid.Empty;
                AssetMetaInfoProvider.SetAssetMetaInfo(assetProject, metaInfo);

                // Get suggested filename
                var targetFileName = _assetUtilities.GetSuggestedAssetProjectFilename(assetProject);

                // Check for duplicates and lock project
                var projectLock = await _projectDirectoryLockFactory.LockProjectAsync(targetFileName);
                try
                {
                    var duplicateProjectFilePath = default(string);
                    // The variable is declared first so the lambda can capture it; the out
                    // assignment inside the lambda writes to that captured local.
                    if (await Task.Run(() => TryGetDuplicateProjectFilePath(targetFileName, out duplicateProjectFilePath)))
                    {
                        onDuplicate(duplicateProjectFilePath);
                    }

                    return new AssetImport(assetProject,
                                           Path.Combine(_projectDirectory, targetFileName),
                                           projectLock);
                }
                catch
                {
                    // The lock is released only on failure; on success it passes to the returned
                    // AssetImport.
                    projectLock.Dispose();
                    throw;
                }
            }
            catch (Exception e)
            {
                _logger.LogException(e, $"Failed to import \"{projectFilePath}\".");
                throw;
            }
        }

        #endregion

        #region Export

        /// <summary>
        /// Runs synchronously. It clears the target directory, writes the categories, then reads
        /// each valid project in full from disk and generates its asset. The first failure stops
        /// the export and is logged and rethrown. Progress reaches 0.1 after the clear and 0.15
        /// before the projects, and the remaining 0.85 is split evenly.
        /// </summary>
        public int ExportAll(string exportDirectory, IProgress<double> progress)
        {
            try
            {
                _assetUtilities.DeleteAllAssets(exportDirectory);
                progress.Report(0.1);

                _categoryUtilities.ExportCategories(exportDirectory, _assetsByCategory);

                var projectsToExport = Projects.Where(p => p.IsValid).ToArray();
                var currentProgress = 0.15;
                // Example: 5 valid projects give 0.17 each, so progress goes 0.32, 0.49 and on to
                // 1.0. With none, the double division gives infinity without throwing, the loop
                // never runs and 0 is returned.
                var progressPerProject = (1.0 - currentProgress) / projectsToExport.Length;
                progress.Report(currentProgress);

                foreach (var projectEntry in projectsToExport)
                {
                    AssetProject assetProject;
                    using (var projectStream = _fileSystemProvider.OpenRead(projectEntry.FilePath))
                    {
                        assetProject = AssetProjectSerializer.Deserialize(projectStream);
                    }

                    _assetUtilities.GenerateAsset(assetProject, exportDirectory);
                    currentProgress += progressPerProject;
                    progress.Report(currentProgress);
                }

                return projectsToExport.Length;

            }
            catch (Exception e)
            {
                _logger.LogException(e, $"Failed to export all to {exportDirectory}");
                throw;
            }
        }

        #endregion

        #region Utility

        private bool TryGetDuplicateProjectFilePath(string projectFilename, out string duplicateProjectFilePath)
        {
            // The file name is passed as the search pattern on the top level of the project
            // directory, and the first match is returned.
            duplicateProjectFilePath = _fileSystemProvider.EnumerateFiles(_projectDirectory, projectFilename,
                                                                          SearchOption.TopDirectoryOnly)
                                                          .FirstOrDefault();

            return !string.IsNullOrEmpty(duplicateProjectFilePath);
        }

        #endregion

        #region Project directory watching

        private void CreateProjectDirectoryWatcher()
        {
            // Disposes any previous watcher first, so only one watcher at a time feeds the
            // handler.
            DisposeProjectDirectoryWatcher();

            // Watches every file and leaves filtering to the handler. The handlers are attached
            // before Activate is called.
            _projectDirectoryWatcher = _fileSystemProvider.CreateFileSystemWatcher(_projectDirectory, "*.*", WatcherSpecs.Default) ;
            _projectDirectoryWatcher.Changed += ProjectDirectoryWatcher_HandleEvent;
            _projectDirectoryWatcher.Created += ProjectDirectoryWatcher_HandleEvent;
            _projectDirectoryWatcher.Deleted += ProjectDirectoryWatcher_HandleEvent;
            _projectDirectoryWatcher.Activate();
        }

        /// <summary>
        /// Clears the field at the end, so later calls, including from Dispose, do nothing.
        /// </summary>
        private void DisposeProjectDirectoryWatcher()
        {
            if (_projectDirectoryWatcher is null)
            {
                return;
            }

            _projectDirectoryWatcher.Deactivate();
            _projectDirectoryWatcher.Changed -= ProjectDirectoryWatcher_HandleEvent;
            _projectDirectoryWatcher.Created -= ProjectDirectoryWatcher_HandleEvent;
            _projectDirectoryWatcher.Deleted -= ProjectDirectoryWatcher_HandleEvent;
            _projectDirectoryWatcher.Dispose();
            _projectDirectoryWatcher = null;
        }

        private void ProjectDirectoryWatcher_HandleEvent(object sender, FileSystemEventArgs e)
        {
            // The extension comparison is case-sensitive, so an upper-case extension is ignored.
            var extension = Path.GetExtension(e.FullPath);

            // We don't want to reload on visual data being loaded from the managed filesystem
            if (extension != ".assetpkg" && extension != ".json")
            {
                return;
            }

            // Changes made while this session holds the directory lock, such as its own saves, do
            // not mark the directory as changed. The handler only sets the flag; reloading happens
            // when RefreshIfProjectDirectoryContainsChangesAsync is called.
            if (!_projectDirectoryLockFactory.LocalSessionHasLockedProjectDirectory)
            {
                _projectDirectoryContainsChanges = true;
            }
        }

        #endregion

        #region IDisposable members

        /// <summary>
        /// Only the watcher needs releasing, because the event subscriptions made in the
        /// constructor are weak.
        /// </summary>
        public void Dispose()
        {
            DisposeProjectDirectoryWatcher();
        }

        #endregion
    }
}
