using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Eltador.Collections;

/// <summary>
/// A list that readers can enumerate and observe, but not change.
/// </summary>
public interface IReadOnlyObservableCollection<out T> : IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
{
}
