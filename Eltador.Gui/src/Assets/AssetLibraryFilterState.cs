/*
 * Holds the asset library's filter selection (source, search text, chosen category and a list of
 * checkable tags) and reports changes through SetProperty and RaisePropertyChanged. It is built
 * either from a snapshot, which supplies the search term, the first active category and one
 * TagState per tag, or empty for a given source. Each TagState it subscribes to routes its changes
 * to OnTagStateChanged, which raises a single ActiveTags notification.
 */
using Eltador.Cad.Assets;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Eltador.Gui.Assets
{
    public class AssetLibraryFilterState : ObservableObject
    {
        #region Fields

        /// <summary>
        /// While true, OnTagStateChanged raises nothing, so a batch of tag edits produces one
        /// ActiveTags notification instead of one per tag.
        /// </summary>
        private bool _isBatchChangeOngoing;
        private string _searchText;
        private Guid? _selectedCategory;
        private IReadOnlyList<TagState> _tags;

        #endregion Fields

        #region Properties

        public AssetSourceType Source { get; }
        public string SearchText
        {
            get => _searchText;
            set
            {
                SetProperty(ref _searchText, value);
            }
        }
        public Guid? SelectedCategory
        {
            get => _selectedCategory;
            set
            {
                SetProperty(ref _selectedCategory, value);
            }
        }
        public IReadOnlyList<TagState> Tags
        {
            get => _tags;
            private set => SetProperty(ref _tags, value);
        }

        /// <summary>
        /// Recomputed on every read from the current check states, in Tags order.
        /// </summary>
        public IEnumerable<Guid> ActiveTags => Tags.Where(t => t.IsChecked).Select(t => t.Snapshot.Id);

        #endregion Properties

        #region Constructors

        public AssetLibraryFilterState(AssetLibrarySnapshot snapshot)
        {
            Source = snapshot.Source;
            SearchText = snapshot.SearchTerm;
            // Null when no category is active.
            SelectedCategory = snapshot.Categories.FirstOrDefault(c => c.IsActive)?.Id;
            Tags = snapshot.Tags.Select(group => new TagState(group)).ToArray();

            foreach (var tag in Tags)
            {
                tag.PropertyChanged += OnTagStateChanged;
            }
        }

        public AssetLibraryFilterState(AssetSourceType source)
        {
            Source = source;
            // Starts with no subscriptions; only tags added through AddOrUpdateTag will notify.
            Tags = new TagState[] {};
        }

        #endregion Constructors

        #region Methods

        public void ClearTags()
        {
            try
            {
                _isBatchChangeOngoing = true;

                foreach (var t in Tags)
                {
                    t.IsChecked = false;
                }
            }
            finally
            {
                _isBatchChangeOngoing = false;
                // Runs in finally so the flag is reset and the single notification is raised even
                // if a setter throws; sender is null because no one tag caused it.
                OnTagStateChanged(null, new PropertyChangedEventArgs(nameof(TagState.IsChecked)));
            }
        }

        public void AddOrUpdateTag(TagState tag)
        {
            // Matching by snapshot id means a tag with a known id only updates the existing
            // entry's check state.
            var existingTag = Tags.FirstOrDefault(t => t.Snapshot.Id == tag.Snapshot.Id);

            if (existingTag == null)
            {
                existingTag = new TagState(tag.Snapshot);
                existingTag.PropertyChanged += OnTagStateChanged;
                // Tags gets a new array instead of being mutated, so the setter raises a change
                // for the list itself.
                Tags = Tags.Concat(new TagState[] { existingTag }).ToArray();
            }
            existingTag.IsChecked = tag.IsChecked;
        }

        private void OnTagStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!_isBatchChangeOngoing)
            {
                RaisePropertyChanged(nameof(ActiveTags));
            }
        }

        #endregion Methods
    }
}
