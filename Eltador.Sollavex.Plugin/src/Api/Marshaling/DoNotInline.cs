/*
 * Wraps a single value in a readonly struct, with an implicit conversion from the value itself.
 */
namespace Eltador.Sollavex.Plugin.Api.Marshaling;

public readonly struct DoNotInline<T>
{
    public readonly T Value;

    public DoNotInline(T value) => Value = value;

    public static implicit operator DoNotInline<T>(T value) => new DoNotInline<T>(value);
}
