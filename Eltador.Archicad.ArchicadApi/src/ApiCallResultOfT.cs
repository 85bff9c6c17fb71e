using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Archicad.ArchicadApi.Marshaling;

namespace Eltador.Archicad.ArchicadApi;

/// <summary>
/// Value and error code of a host call whose result struct comes back through <see cref="ApiCallResultMarshaller{T, TUnmanaged}"/>.
/// </summary>
public readonly struct ApiCallResult<T>
{
    public T Value { get; init; }

    public HostApiErrCode ErrCode { get; init; }

    public bool IsOk() => ErrCode == HostApiErrCode.NO_ERROR;

    public static explicit operator T(ApiCallResult<T> result) =>
        result.IsOk() ? result.Value : throw new ArchicadInternalException(result.ErrCode);
}
