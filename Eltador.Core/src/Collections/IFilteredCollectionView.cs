namespace Eltador.Collections;

/// <summary>
/// Represents a read-only observable collection view that can be filtered on demand by a function delegate.
/// </summary>
public interface IFilteredCollectionView<out T> : IReadOnlyList<T>
{
    /// <summary>
    /// Indicates whether the item is kept in the view or removed from the view
    /// depending on if it satisfies the filter criteria.
    /// </summary>
    /// <param name="filter">A function delegate that defines the filter criteria.</param>
    void Filter(Func<T, bool> filter);
}
