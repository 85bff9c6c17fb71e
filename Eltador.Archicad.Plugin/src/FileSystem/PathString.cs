/*
 * Wraps a path string. The conversions map null to null in both directions instead of wrapping it.
 */
namespace Eltador.Archicad.Plugin.FileSystem;

public class PathString
{
    private string? _value;

    public static implicit operator string? (PathString? path) => path?._value;
    public static implicit operator PathString? (string? path) => path is null ? null : new PathString { _value = path };

    public override string? ToString() => _value;
}
