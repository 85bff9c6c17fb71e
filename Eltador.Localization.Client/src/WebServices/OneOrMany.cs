using System.Collections;

namespace Eltador.WebServices;

/// <summary>
/// A filter value that accepts one item or several; sent as a JSON array.
/// </summary>
public class OneOrMany<T> : IReadOnlyCollection<T>
{
    private readonly List<T> _values;

    public OneOrMany(T value)
    {
        _values = new List<T> { value };
    }

    public OneOrMany(IEnumerable<T> values)
    {
        _values = values.ToList();
    }

    public int Count => _values.Count;

    public IEnumerator<T> GetEnumerator() => _values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public static implicit operator OneOrMany<T>(T value) => new(value);
}
