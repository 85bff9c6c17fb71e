using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Eltador.Collections;

/// <summary>
/// Creates a live filtered view of an observable collection.
/// The viewed collection will be automatically updated
/// when the source collection or a view item changes (if it implements <see cref="INotifyCollectionChanged"/>).
/// As an optimization, only collection change notifications will be amended to reflect the match status changes.
/// </summary>
public sealed class FilteredObservableCollectionView<T> : CollectionViewBase<T>, IFilteredCollectionView<T>
{
    private Func<T, bool>? _filter;
    /// <summary>
    /// Holds one flag per source item, in source order, telling whether that item is currently in
    /// the view; it must stay the same length as the source for index lookups to line up.
    /// </summary>
    private readonly ObservableCollection<bool> _sourceMatchesFilter = [];

    /// <summary>
    /// Initializes a new instance of the <see cref="FilteredObservableCollectionView{T}"/> class using the specified source
    /// and filter.
    /// </summary>
    /// <param name="source">The source collection to include elements from.</param>
    /// <param name="filter">The filter predicate to test elements. If null, will keep all.</param>
    public FilteredObservableCollectionView(ObservableCollection<T> source, Func<T, bool>? filter = null)
        : base(source)
    {
        _filter = filter;
        InitializeFilteredItems();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FilteredObservableCollectionView{T}"/> class using the specified source
    /// and filter.
    /// </summary>
    /// <param name="source">The source collection to include elements from.</param>
    /// <param name="filter">The filter predicate to test elements. If null, will keep all.</param>
    public FilteredObservableCollectionView(System.Collections.ObjectModel.ReadOnlyObservableCollection<T> source, Func<T, bool>? filter = null)
        : base(source)
    {
        _filter = filter;
        InitializeFilteredItems();
    }

    /// <summary>
    /// Sets the 'filter' delegate function and filter the items.
    /// </summary>
    /// <param name="filter">The filter predicate to test elements. If null, will not filter.</param>
    public void Filter(Func<T, bool>? filter)
    {
        _filter = filter;
        UpdateFilteredItems();
    }

    /// <summary>
    /// Re-evaluates the filter delegate function and updates the filtered items.
    /// </summary>
    public void Filter()
    {
        UpdateFilteredItems();
    }

    private void InitializeFilteredItems()
    {
        // Changes are made inside a reset scope so observers get one notification for the whole
        // rebuild.
        using var guard = new CollectionResetScope(this);
        _sourceMatchesFilter.Clear();
        ViewItems.Clear();
        foreach (var item in SourceCollection)
        {
            var isMatch = IsMatch(item);
            _sourceMatchesFilter.Add(isMatch);
            if (isMatch)
            {
                ViewItems.Add(item);
            }
        }
    }

    private void UpdateFilteredItems()
    {
        // Walks source and view in step: filteredIndex is the view position of the next matching
        // item, so inserts and removals land in place without rebuilding the view.
        using var guard = new CollectionResetScope(this);
        var sourceIndex = 0;
        var filteredIndex = 0;
        foreach (var item in SourceCollection)
        {
            var isMatch = IsMatch(item);
            if (isMatch && !_sourceMatchesFilter[sourceIndex])
            {
                _sourceMatchesFilter[sourceIndex] = true;
                ViewItems.Insert(filteredIndex++, item);
            }
            else if (!isMatch && _sourceMatchesFilter[sourceIndex])
            {
                _sourceMatchesFilter[sourceIndex] = false;
                // filteredIndex is not advanced here because the next view item slides into this
                // slot after the removal.
                ViewItems.RemoveAt(filteredIndex);
            }
            else if (isMatch)
            {
                filteredIndex++;
            }

            sourceIndex++;
        }
    }

    protected override void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                InsertSourceItems(e.NewStartingIndex, e.NewItems);
                break;

            case NotifyCollectionChangedAction.Move when e.OldItems != null: // e.OldItems is always != null, but just to be safe
                SourceItemsMoved(e.OldStartingIndex, e.NewStartingIndex, e.OldItems.Count);
                break;

            case NotifyCollectionChangedAction.Remove:
                RemoveSourceItems(e.OldStartingIndex, e.OldItems);
                break;

            case NotifyCollectionChangedAction.Replace:
                RemoveSourceItems(e.OldStartingIndex, e.OldItems);
                InsertSourceItems(e.NewStartingIndex, e.NewItems);
                break;

            case NotifyCollectionChangedAction.Reset:
                // A reset gives no item details, so the flags and view are rebuilt from the whole
                // source.
                InitializeFilteredItems();
                break;
        }


        void SourceItemsMoved(int sourceOldStartIndex, int sourceNewStartIndex, int itemCount)
        {
            for (var i = 0; i < itemCount; i++)
            {
                var sourceOldIndex = sourceOldStartIndex + i;
                var sourceNewIndex = sourceNewStartIndex + i;
                // The flag and the old view index are read before the flag moves, since the move
                // shifts the positions they are read from.
                var isMatch = _sourceMatchesFilter[sourceOldIndex];
                var filteredOldIndex = GetCurrentFilteredIndex(sourceOldIndex);
                _sourceMatchesFilter.Move(sourceOldIndex, sourceNewIndex);
                if (isMatch)
                {
                    // Read after the flag has moved, so the count reflects the item's new source
                    // position.
                    var filteredNewIndex = GetCurrentFilteredIndex(sourceNewIndex);
                    ViewItems.Move(filteredOldIndex, filteredNewIndex);
                }
            }
        }
    }

    private bool IsMatch(T item)
    {
        return _filter == null || _filter(item);
    }

    private int GetCurrentFilteredIndex(int sourceIndex)
    {
        if (!_sourceMatchesFilter[sourceIndex])
        {
            return -1;
        }

        // Counts the matching flags up to and including this index; for flags [true,false,true],
        // source index 2 gives 2 - 1 = 1. This is linear in the source size.
        return _sourceMatchesFilter.Take(sourceIndex + 1).Count(isMatch => isMatch) - 1;
    }

    private int GetNextFilteredIndex(int sourceIndex)
    {
        // Number of matches before the index, which is where a newly matching item goes in the
        // view; for flags [true,false] and index 2 this gives 1.
        return _sourceMatchesFilter.Take(sourceIndex).Count(isMatch => isMatch);
    }

    private void RemoveSourceItems(int startingIndex, IList? items)
    {
        if (items == null)
        {
            return;
        }

        foreach (T item in items)
        {
            // The flag is read at the same startingIndex every time because each RemoveAt shifts
            // the following flags down into that slot.
            if (_sourceMatchesFilter[startingIndex])
            {
                // Removes by position, so with duplicate items the view item at this source
                // position goes.
                ViewItems.RemoveAt(GetCurrentFilteredIndex(startingIndex));
            }

            _sourceMatchesFilter.RemoveAt(startingIndex);
        }
    }

    private void InsertSourceItems(int startingIndex, IList? items)
    {
        if (items == null)
        {
            return;
        }

        for (var i = 0; i < items.Count; i++)
        {
            var item = (T)items[i]!;
            var sourceIndex = startingIndex + i;
            var isMatch = IsMatch(item);
            _sourceMatchesFilter.Insert(sourceIndex, isMatch);
            if (isMatch)
            {
                var filteredIndex = GetNextFilteredIndex(sourceIndex);
                ViewItems.Insert(filteredIndex, item);
            }
        }
    }
}
