using Eltador.Archicad.ArchicadApi.Marshaling;

namespace Eltador.Archicad.ArchicadApi;

/// <summary>
/// Value of a host call whose native result stays alive until <see cref="Cleanup"/> runs
/// (see <see cref="ScopedApiCallResultMarshaller{T, TUnmanaged}"/>).
/// </summary>
public readonly struct ScopedApiCallResult<T>
{
    public T Value { get; init; }

    public Action Cleanup { get; init; }
}
