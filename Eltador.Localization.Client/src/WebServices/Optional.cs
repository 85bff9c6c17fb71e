using Eltador.WebServices.Serialization;
using Newtonsoft.Json;

namespace Eltador.WebServices;

/// <summary>
/// A request value that may be left unset, so the service keeps what it holds. An unset value is sent as null.
/// </summary>
[JsonConverter(typeof(OptionalJsonConverter))]
public readonly struct Optional<T>
{
    public Optional(T value)
    {
        Value = value;
        HasValue = true;
    }

    public bool HasValue { get; }

    public T Value { get; }

    public static implicit operator Optional<T>(T value) => new(value);
}
