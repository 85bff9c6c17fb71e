using System.Collections.ObjectModel;

namespace Eltador.Collections;

/// <summary>
/// Represents a read-only <see cref="ObservableCollection{T}"/>
/// that implements <see cref="IReadOnlyObservableCollection{T}" />.
/// </summary>
public class ReadOnlyObservableCollection<T> : System.Collections.ObjectModel.ReadOnlyObservableCollection<T>, IReadOnlyObservableCollection<T>
{
    /// <summary>
    /// Wraps the list without copying it, so changes to the list show through this view.
    /// </summary>
    public ReadOnlyObservableCollection(ObservableCollection<T> list) : base(list)
    {
    }
}
