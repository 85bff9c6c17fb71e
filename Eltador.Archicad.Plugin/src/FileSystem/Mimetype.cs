/*
 * Wraps a MIME type string as a value that converts to and from string and compares without regard
 * to case, so "IMAGE/PNG" equals "image/png".
 */
namespace Eltador.Archicad.Plugin.FileSystem;

public record Mimetype (string Value)
{
    public static explicit operator Mimetype(string value) => new(value);
    public static implicit operator string(Mimetype mimetype) => mimetype.Value;

    public virtual bool Equals(Mimetype? other) => other is not null && (ReferenceEquals(this, other) || (EqualityContract == other.EqualityContract && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase)));
    public override int GetHashCode() => Value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Value);
}
