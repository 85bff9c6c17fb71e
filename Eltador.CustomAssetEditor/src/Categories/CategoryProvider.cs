/*
 * Keeps an editable category list in step with a JSON index file in the project directory, and
 * records unsaved edits as collection change events. Adds and removes on the collection, and
 * property edits on its items, reach the handlers that are attached whenever Categories is
 * assigned. A refresh replays that log onto freshly read file content, and conflict detection
 * compares the log against the file instead. Reading the file also refreshes _unchangedCategories,
 * which is the baseline for replace entries, while _lastLoadedCategories holds the copies that
 * DiscardChanges restores. Saving writes the live list and clears the log.
 */
using Eltador.CustomAssetEditor.ConflictResolution;
using Eltador.CustomAssetEditor.Settings;
using Eltador.ExtensionMethods;
using Eltador.FileSystem;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Eltador.CustomAssetEditor.Categories
{
    public class CategoryProvider : ObservableObject
    {
        private const string CategoryIndexFileName = "categories.json";

        private readonly ISettingsManager _settingsManager;
        private readonly IFileSystemProvider _fileSystemProvider;

        /// <summary>
        /// Detached copies of the list as last loaded or saved, so later edits to the live items do
        /// not change what a discard restores.
        /// </summary>
        private Category[] _lastLoadedCategories;
        /// <summary>
        /// Ordered log of edits since the last load or save; the replay code reads exactly one item
        /// per Add and Remove entry with Single, which throws if an entry holds more.
        /// </summary>
        private readonly List<NotifyCollectionChangedEventArgs> _unsavedChanges = new List<NotifyCollectionChangedEventArgs>();

        public IEnumerable<NotifyCollectionChangedEventArgs> UnsavedChanges => _unsavedChanges;

        /// <summary>
        /// Resolved on every access, so it follows whatever project directory the settings manager
        /// returns at that moment.
        /// </summary>
        private string CategoryIndex => Path.Combine(_settingsManager.Load().ProjectDirectory, CategoryIndexFileName);

        /// <summary>
        /// Equal only when Id, Name and Icon all match; the hash uses only the Id, which stays
        /// consistent because equal values share an Id.
        /// </summary>
        private class CategoryValueComparer : IEqualityComparer<Category>
        {
            public static CategoryValueComparer Instance { get; } = new CategoryValueComparer();

            public bool Equals(Category x, Category y)
            {
                return x.Id == y.Id && x.Name == y.Name && x.Icon == y.Icon;
            }

            public int GetHashCode(Category obj)
            {
                return obj.Id.GetHashCode();
            }
        }

        private ObservableCollection<Category> _categories;
        /// <summary>
        /// Categories as last read from or written to the index file, keyed by Id; null before the
        /// first read and after Reset.
        /// </summary>
        private Dictionary<Guid, Category> _unchangedCategories;

        public ObservableCollection<Category> Categories
        {
            get => _categories;
            private set
            {
                // Handlers move from the old collection to the new one, so edits to a replaced
                // list are no longer logged.
                _categories?.UnsubscribeFromChangeNotifications(OnCategoryViewModelChanged, OnCategoriesChanged);

                SetProperty(ref _categories, value);
                // Every assignment snapshots the new list as the discard target; callers that need
                // a different snapshot overwrite it afterwards.
                _lastLoadedCategories = value == null ? null : CopyOf(value);

                _categories?.SubscribeToChangeNotifications(OnCategoryViewModelChanged, OnCategoriesChanged);
            }
        }

        public CategoryProvider(ISettingsManager settingsManager, IFileSystemProvider fileSystemProvider)
        {
            _settingsManager = settingsManager;
            _fileSystemProvider = fileSystemProvider;
        }

        /// <summary>
        /// Loads only once; after Reset, Categories is null again, so the next call reads the file.
        /// </summary>
        public Task EnsureCategoriesLoadedAsync()
        {
            if (Categories != null)
            {
                return Task.FromResult(0);
            }

            return RefreshWithRemoteStateAsync();
        }

        #region Change Tracking

        private void OnCategoriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    _unsavedChanges.Add(e);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // A remove cancels a matching unsaved add, so adding X and then removing X
                    // leaves no entry for X; removing an item that came from the file is logged.
                    int addedAndNowRemoved = _unsavedChanges.RemoveAll(change => change.Action == NotifyCollectionChangedAction.Add && change.NewItems.Contains(e.OldItems[0]));

                    //only keep the remove changedEvent if the added one was from the UnsavedChanges
                    if (addedAndNowRemoved == 0)
                    {
                        _unsavedChanges.Add(e);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // We take care of this change in the OnCategoryViewModelChanged event
                    break;
                // A Reset event, which a Clear on the collection raises, drops the whole log.
                case NotifyCollectionChangedAction.Reset:
                    _unsavedChanges.Clear();
                    break;
                default:
                    // Move is the only action left, so reordering the collection throws here.
                    throw new NotSupportedException();
            }
            RaisePropertyChanged(nameof(UnsavedChanges));
        }

        private void OnCategoryViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            // If any entry's first new item is this category (an unsaved add or an earlier
            // replace), no new entry is added, so repeated edits of one item leave a single
            // Replace whose new item is the live object and whose old item is the file's version.
            bool madeReplaceChange = _unsavedChanges.Any(c => (c.NewItems?.Cast<Category>().FirstOrDefault()) == sender);
            //dont record change as replace if it was already recorded in the OnCategoriesChanged event
            if (!madeReplaceChange && _unchangedCategories.TryGetValue(((Category)sender).Id, out var oldCategory))
            {
                _unsavedChanges.Add(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, oldCategory));
                RaisePropertyChanged(nameof(UnsavedChanges));
            }
        }

        /// <summary>
        /// The new collection holds the snapshot copy objects, and the setter snapshots them again.
        /// </summary>
        public void DiscardChanges()
        {
            Categories = new ObservableCollection<Category>(_lastLoadedCategories);
            ClearUnsavedChanges();
        }

        /// <summary>
        /// Returns to the unloaded state, so EnsureCategoriesLoadedAsync reads the file again.
        /// </summary>
        public void Reset()
        {
            Categories = null;
            _unchangedCategories = null;
            ClearUnsavedChanges();
        }

        private void ClearUnsavedChanges()
        {
            _unsavedChanges.Clear();
            RaisePropertyChanged(nameof(UnsavedChanges));
        }

        #endregion

        #region State Management
        /// <summary>
        /// Reads the file and replays the log onto it: adds are appended, while removes and
        /// replaces apply by Id and are skipped when the Id is gone. With file [A,B] and log [Add
        /// C, Remove B], the result is [A,C]. The log is kept, so these edits stay unsaved.
        /// </summary>
        public async Task RefreshWithRemoteStateAsync()
        {
            try
            {
                var remoteCategories = await SyncRemoteCategoriesAsync();

                if (_unsavedChanges.Any())
                {
                    foreach (var change in _unsavedChanges)
                    {
                        switch (change.Action)
                        {
                            case NotifyCollectionChangedAction.Add:
                                var addedCategory = change.NewItems.Cast<Category>().Single();
                                remoteCategories.Add(addedCategory);
                                break;
                            case NotifyCollectionChangedAction.Remove:
                                var removedId = change.OldItems.Cast<Category>().Single().Id;
                                var remoteCategoryToRemove = remoteCategories.SingleOrDefault(c => c.Id == removedId);
                                if (remoteCategoryToRemove != null)
                                {
                                    remoteCategories.Remove(remoteCategoryToRemove);
                                }
                                break;
                            case NotifyCollectionChangedAction.Replace:
                                var source = (Category)change.NewItems[0];
                                var remoteCategoryToChange = remoteCategories.SingleOrDefault(c => c.Id == source.Id);
                                if (remoteCategoryToChange != null)
                                {
                                    remoteCategoryToChange.Icon = source.Icon;
                                    remoteCategoryToChange.Name = source.Name;
                                }
                                break;
                        }
                    }
                }

                //if Init first load
                if (Categories == null)
                {
                    // On first load, the setter attaches the handlers and snapshots this list.
                    Categories = new ObservableCollection<Category>(remoteCategories);
                }
                else
                {
                    // Later loads keep the existing item objects and update them in place.
                    UpdateCategoryViewModels(remoteCategories);
                }
            }
            catch
            {
                // With unsaved changes, or when the index file exists but could not be used, the
                // failure is rethrown so neither the user's edits nor the stored categories are
                // replaced by an empty list.
                if (_unsavedChanges.Any() || _fileSystemProvider.Exists(CategoryIndex))
                {
                    throw;
                }
                // With no index file and nothing unsaved, the list starts empty.
                Categories = new ObservableCollection<Category>(Enumerable.Empty<Category>());
            }
        }

        /// <summary>
        /// Merges the log into the file's list and returns the edits that clash with changes in the
        /// file; those entries leave the log, and the merged list becomes the live collection.
        /// </summary>
        public async Task<List<CategoryConflict>> DetectConflictsAsync()
        {
            var remoteCategories = await SyncRemoteCategoriesAsync();
            var (localConflicts, newLocalCategories) = ResolveCategoryConflicts(remoteCategories);

            // Assigning Categories also resets _lastLoadedCategories, so it is set back to the
            // values read from the index file afterwards.
            Categories = new ObservableCollection<Category>(newLocalCategories);
            // The null fallback gives an empty snapshot when the file has never been read.
            _lastLoadedCategories = CopyOf(_unchangedCategories?.Values ?? Enumerable.Empty<Category>());

            return localConflicts;
        }

        public async Task SaveCategoryChangesAsync()
        {
            // Serializes the live items, so edits made in place on them are saved.
            var serializedString = JsonConvert.SerializeObject(Categories);
            await _fileSystemProvider.WriteAllTextAsync(CategoryIndex, serializedString);
            // Parsing the written text again gives a baseline separate from the live items, so
            // later edits are compared against what was saved.
            _unchangedCategories = JsonConvert.DeserializeObject<List<Category>>(serializedString).ToDictionary(c => c.Id);
            // What was saved is what a later discard restores.
            _lastLoadedCategories = CopyOf(_unchangedCategories.Values);
            ClearUnsavedChanges();
        }

        /// <summary>
        /// Field-by-field copies that share no objects with the live items.
        /// </summary>
        private static Category[] CopyOf(IEnumerable<Category> categories) => categories.Select(c => new Category
        {
            Id = c.Id,
            Icon = c.Icon,
            Name = c.Name
        }).ToArray();

        private async Task<List<Category>> SyncRemoteCategoriesAsync()
        {
            if (_fileSystemProvider.Exists(CategoryIndex))
            {
                var result = await _fileSystemProvider.ReadAllTextAsync(CategoryIndex);
                //this needs to be recorded before modifications, so editing a replace is possible
                _unchangedCategories = JsonConvert.DeserializeObject<List<Category>>(result).ToDictionary(c => c.Id);

                // A second deserialization gives callers objects they can change without touching
                // the baseline.
                return JsonConvert.DeserializeObject<List<Category>>(result);
            }
            else
            {
                // A missing file gives an empty list and leaves _unchangedCategories as it was.
                return new List<Category>();
            }
        }

        private (List<CategoryConflict>, List<Category>) ResolveCategoryConflicts(List<Category> remoteCategories)
        {
            var localConflicts = new List<CategoryConflict>();
            var newLocalCategories = new List<Category>(remoteCategories);
            // Loops over a copy because clashing entries are removed from the log during the loop.
            foreach (var notifyChange in _unsavedChanges.ToList())
            {
                var action = notifyChange.Action;
                switch (action)
                {
                    case NotifyCollectionChangedAction.Add:
                        var addedCategory = notifyChange.NewItems.Cast<Category>().Single();
                        // A clash is a file category with the same name but another Id. For
                        // example, a local add "Props" with Id 1 against a file "Props" with Id 2
                        // becomes a CategoryDuplicate and the add is dropped. SingleOrDefault
                        // throws if the file holds two categories with that name.
                        var remoteCounterpartWithSameName = remoteCategories.SingleOrDefault(c => c.Name == addedCategory.Name);
                        if (remoteCounterpartWithSameName != null && remoteCounterpartWithSameName.Id != addedCategory.Id)
                        {
                            // ToDictionary throws if the merged list holds duplicate Ids.
                            var newLocalCounterpartWithSameId = newLocalCategories.ToDictionary(c => c.Id);
                            if (newLocalCounterpartWithSameId.TryGetValue(addedCategory.Id, out var newLocalCounterpartWithSameName))
                            {
                                newLocalCategories.Remove(newLocalCounterpartWithSameName);
                            }
                            _unsavedChanges.Remove(notifyChange);
                            localConflicts.Add(new CategoryConflict
                            {
                                Category = remoteCounterpartWithSameName,
                                ConflictingLocalCategory = addedCategory,
                                ConflictType = ConflictType.CategoryDuplicate
                            });
                        }
                        else
                        {
                            newLocalCategories.Add(addedCategory);
                        }

                        break;
                    case NotifyCollectionChangedAction.Remove:
                        var removedId = notifyChange.OldItems.Cast<Category>().Single().Id;
                        // When the file has no category with that Id, Remove receives null and the
                        // list stays unchanged.
                        newLocalCategories.Remove(remoteCategories.SingleOrDefault(c => c.Id == removedId));
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        // NewItems[0] is the live edited item; OldItems[0] is the file version
                        // recorded at the first edit.
                        var oldConfigurationStanding = (Category)notifyChange.NewItems[0];
                        var remoteCounterpart = newLocalCategories.SingleOrDefault(c => c.Id == oldConfigurationStanding.Id);
                        // When the Id is gone from the merged list, the file has deleted the
                        // category the user edited, which is reported as CategoryDeleted.
                        if (remoteCounterpart == null)
                        {
                            newLocalCategories.Remove(oldConfigurationStanding);
                            _unsavedChanges.Remove(notifyChange);
                            localConflicts.Add(new CategoryConflict
                            {
                                Category = oldConfigurationStanding,
                                ConflictType = ConflictType.CategoryDeleted
                            });
                            break;
                        }
                        var changedAsset = (Category)notifyChange.OldItems[0];
                        //if there is a change in our state and have not been overwritten by our last save aka save is state is not similar to remote state and we know what we changed
                        var conflictWithSaveState = !CategoryValueComparer.Instance.Equals(oldConfigurationStanding, remoteCounterpart) && !CategoryValueComparer.Instance.Equals(remoteCounterpart, changedAsset) && !CategoryValueComparer.Instance.Equals(oldConfigurationStanding, changedAsset);

                        if (conflictWithSaveState)
                        {
                            oldConfigurationStanding.Name = remoteCounterpart.Name;
                            oldConfigurationStanding.Icon = remoteCounterpart.Icon;
                            _unsavedChanges.Remove(notifyChange);
                            localConflicts.Add(new CategoryConflict
                            {
                                Category = remoteCounterpart,
                                ConflictType = ConflictType.CategoryModified
                            });
                        }
                        else
                        {
                            remoteCounterpart.Icon = oldConfigurationStanding.Icon;
                            remoteCounterpart.Name = oldConfigurationStanding.Name;
                        }
                        break;
                }
            }

            return (localConflicts, newLocalCategories);
        }

        private void UpdateCategoryViewModels(IEnumerable<Category> remoteCategories)
        {
            // Handlers are detached so that updates coming from the file are not logged as user
            // edits; they are attached again at the end.
            var localCategoryDictionary = Categories.ToDictionary(c => c.Id);
            Categories.UnsubscribeFromChangeNotifications(OnCategoryViewModelChanged, OnCategoriesChanged);
            foreach (var remoteCategory in remoteCategories)
            {
                if (localCategoryDictionary.TryGetValue(remoteCategory.Id, out var localCategory))
                {
                    localCategory.Icon = remoteCategory.Icon;
                    localCategory.Name = remoteCategory.Name;
                }
                else
                {
                    Categories.Add(remoteCategory);
                }
            }

            var remoteIds = remoteCategories.Select(c => c.Id);
            // Local items whose Id is absent from the merged list are removed.
            foreach (var obsoleteId in localCategoryDictionary.Keys.Except(remoteIds))
            {
                Categories.Remove(localCategoryDictionary[obsoleteId]);
            }
            Categories.SubscribeToChangeNotifications(OnCategoryViewModelChanged, OnCategoriesChanged);
        }
        
        #endregion
    }
}
