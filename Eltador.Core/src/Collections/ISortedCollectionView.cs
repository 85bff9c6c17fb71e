namespace Eltador.Collections;

/// <summary>
/// Represents a read-only collection view that can be sorted on demand by a comparer or compare function delegate.
/// </summary>
public interface ISortedCollectionView<out T> : IReadOnlyList<T>
{
    /// <summary>
    /// Sorts the collection by the last set comparer or compare function delegate property.
    /// </summary>
    void Sort();

    /// <summary>
    /// Sorts the collection by the specified compare function delegate.
    /// Sets the comparer delegate property to a generic comparer using the specified compare function.
    /// </summary>
    /// <param name="compareFunc">A function delegate that defines the sort values.</param>
    void Sort(Func<T, T, int> compareFunc);

    /// <summary>
    /// Sorts the collection by the specified comparer.
    /// </summary>
    /// <param name="comparer">An comparer object to sort the collection with.</param>
    void Sort(IComparer<T> comparer);
}
