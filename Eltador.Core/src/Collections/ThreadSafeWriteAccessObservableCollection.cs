using System.Collections.ObjectModel;

namespace Eltador.Collections;

/// <summary>
/// Represents a dynamic data collection that implements <see cref="ObservableCollection{T}"/> and provides
/// write access in a thread-safe manner by applying changes to the collection via an <see cref="IDispatcher"/> object.
/// </summary>
public class ThreadSafeWriteAccessObservableCollection<T> : ObservableCollection<T>
{
    private readonly IDispatcher _dispatcher;

    public ThreadSafeWriteAccessObservableCollection(IDispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }

    public ThreadSafeWriteAccessObservableCollection(IDispatcher dispatcher, IEnumerable<T> collection)
        : base(collection)
    {
        _dispatcher = dispatcher;
    }

    /// <summary>
    /// Each write runs through the dispatcher, so the base collection changes and raises its events
    /// on the dispatcher's thread.
    /// </summary>
    protected override void InsertItem(int index, T item)
    {
        // Invoke is synchronous, so the caller sees the change applied when this returns.
        _dispatcher.Invoke(() => base.InsertItem(index, item));
    }

    protected override void MoveItem(int oldIndex, int newIndex)
    {
        _dispatcher.Invoke(() => base.MoveItem(oldIndex, newIndex));
    }

    protected override void SetItem(int index, T item)
    {
        _dispatcher.Invoke(() => base.SetItem(index, item));
    }

    protected override void RemoveItem(int index)
    {
        _dispatcher.Invoke(() => base.RemoveItem(index));
    }

    protected override void ClearItems()
    {
        _dispatcher.Invoke(base.ClearItems);
    }
}
