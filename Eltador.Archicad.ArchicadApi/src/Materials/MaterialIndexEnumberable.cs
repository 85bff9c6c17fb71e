using System.Collections;

namespace Eltador.Archicad.ArchicadApi.Materials;

/// <summary>
/// Material indices read from the host; disposing it frees the host's index array (once).
/// </summary>
public sealed class MaterialIndexEnumberable<T> : IEnumerable<T>, IDisposable where T : MaterialIndex
{
    private readonly T[] _indices;
    private Action? _cleanup;

    public MaterialIndexEnumberable(T[] indices, Action? cleanup)
    {
        _indices = indices ?? [];
        _cleanup = cleanup;
    }

    public int Count => _indices.Length;

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_indices).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Dispose() => Interlocked.Exchange(ref _cleanup, null)?.Invoke();
}
