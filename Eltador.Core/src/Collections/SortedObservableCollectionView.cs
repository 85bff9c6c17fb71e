using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Eltador.Collections;

/// <summary>
/// Creates a live sorted view of an observable collection.
/// The viewed collection will be automatically updated
/// when the source collection or a view item changes (if it implements <see cref="INotifyCollectionChanged"/>).
/// This results in good performance for inserting/removing/changing items at the cost of memory overhead.
/// </summary>
/// <remarks>
/// The memory overhead should roughly double what you would
/// need for a regular observable collection that is kept synchronized manually with <see cref="NotifyCollectionChangedEventHandler"/>.
/// </remarks>
public sealed class SortedObservableCollectionView<T> : CollectionViewBase<T>, ISortedCollectionView<T>
{
    private IComparer<T>? _comparer;

    public SortedObservableCollectionView(IEnumerable<T> source, Func<T, T, int> compareFunc)
        : base(source)
    {
        // This overload accepts any enumerable; change notifications depend on the base class
        // seeing an observable source.
        Sort(new GenericComparer(compareFunc));
    }

    public SortedObservableCollectionView(ObservableCollection<T> source, Func<T, T, int> compareFunc)
        : this(source, new GenericComparer(compareFunc))
    {
    }
        
    public SortedObservableCollectionView(ObservableCollection<T> source, IComparer<T> comparer)
        : base(source)
    {
        ArgumentNullException.ThrowIfNull(comparer);
        Sort(comparer);
    }

    public SortedObservableCollectionView(System.Collections.ObjectModel.ReadOnlyObservableCollection<T> source, Func<T, T, int> compareFunc)
        : this(source, new GenericComparer(compareFunc))
    {
    }

    public SortedObservableCollectionView(System.Collections.ObjectModel.ReadOnlyObservableCollection<T> source, IComparer<T> comparer)
        : base(source)
    {
        ArgumentNullException.ThrowIfNull(comparer);
        Sort(comparer);
    }

    private class GenericComparer(Func<T, T, int> compareFunc) : IComparer<T>
    {
        /// <summary>
        /// Nulls are passed through unchanged to the compare function, which must handle them for
        /// nullable T.
        /// </summary>
        public int Compare(T? x, T? y) =>compareFunc(x!, y!);
    }

    /// <summary>
    /// Gets an empty sorted observable collection view.
    /// </summary>
    public static SortedObservableCollectionView<T> Empty { get; } = new(new ObservableCollection<T>(), Comparer<T>.Default);

    /// <summary>
    /// Re-evaluates the comparer delegate or compare function delegate and sorts the collection.
    /// </summary>
    public void Sort()
    {
        // Does nothing until a comparer is set, which every constructor does.
        if (_comparer != null)
        {
            Sort(_comparer);
        }
    }

    /// <summary>
    /// Sets the compare function delegate and sorts the collection.
    /// </summary>
    /// <param name="compareFunc">The function delegate to use when comparing two objects.</param>
    public void Sort(Func<T, T, int> compareFunc)
    {
        Sort(new GenericComparer(compareFunc));
    }

    /// <summary>
    /// Sets the comparer delegate and sorts the collection.
    /// </summary>
    /// <param name="comparer">The comparer to use when comparing two objects.</param>
    public void Sort(IComparer<T> comparer)
    {
        _comparer = comparer;
        // The view is rebuilt by inserting each item in turn, so the whole sort is one reset
        // notification rather than one per item.
        using var guard = new CollectionResetScope(this);
        ViewItems.Clear();
        foreach (var item in SourceCollection)
        {
            AddItem(item);
        }
    }

    protected override void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Move is ignored because the sort order does not depend on source position.
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                AddRangeItem(e.NewItems);
                break;

            case NotifyCollectionChangedAction.Remove:
                RemoveRangeItem(e.OldItems);
                break;

            case NotifyCollectionChangedAction.Replace:
                RemoveRangeItem(e.OldItems);
                AddRangeItem(e.NewItems);
                break;

            case NotifyCollectionChangedAction.Reset:
                Sort();
                break;
        }
    }

    private void AddRangeItem(IList? items)
    {
        if(items == null)
        {
            return;
        }
        
        foreach(var item in items)
        {
            AddItem((T)item!);
        }
    }
    
    private void AddItem(T item)
    {
        if (ViewItems.Count == 0)
        {
            ViewItems.Add(item);
            return;
        }

        // Starts a binary search over the whole view, beginning at the middle element.
        AddItem(item, 0, ViewItems.Count / 2, ViewItems.Count - 1);
    }

    private void AddItem(T item, int leftBound, int index, int rightBound)
    {
        // With no comparer the result is null, both the equal and greater tests fail, and the
        // search keeps moving right, so items end up at the end.
        var compareResult = _comparer?.Compare(ViewItems[index], item);
        if (compareResult == 0)
        {
            // An equal item is inserted in front of the one found, so the order among equal items
            // depends on where the search lands.
            ViewItems.Insert(index, item);
            return;
        }

        if (compareResult > 0)
        {
            rightBound = index - 1;
            // Searches the left half; for bounds 0..4 at index 2 this becomes 0..1 at index 0.
            index = (rightBound + leftBound) / 2;
            if (index > rightBound)
            {
                index = rightBound;
            }
            // The range is empty, so leftBound is the first position whose item is greater than
            // the new item.
            if (index < leftBound)
            {
                // Insert item immediately to the left (before) the left bound index.
                ViewItems.Insert(leftBound, item);
                return;
            }
        }
        else
        {
            leftBound = index + 1;
            index = (rightBound + leftBound) / 2;
            if (index < leftBound)
            {
                index = leftBound;
            }
            // The range is empty, so rightBound + 1 is the first position after every smaller
            // item.
            if (index > rightBound)
            {
                // Insert item immediately to the right (after) the right bound index.
                ViewItems.Insert(rightBound + 1, item);
                return;
            }
        }

        AddItem(item, leftBound, index, rightBound);
    }

    private void RemoveRangeItem(IList? items)
    {
        if (items == null)
        {
            return;
        }

        foreach (var item in items)
        {
            // Removes by equality, so with duplicates the first equal item in the view is removed.
            ViewItems.Remove((T)item!);
        }
    }
}
