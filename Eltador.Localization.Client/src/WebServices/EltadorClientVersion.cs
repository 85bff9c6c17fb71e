namespace Eltador.WebServices;

/// <summary>
/// The product version a client runs, e.g. 2024.1.3; services use it to hand out only content that version can load.
/// </summary>
public readonly struct EltadorClientVersion
{
    public EltadorClientVersion(Version version)
    {
        Version = version;
    }

    public Version Version { get; }

    /// <summary>
    /// Reads the leading numeric part of a product version such as "2024.1.3-beta+abc".
    /// </summary>
    public static bool TryParse(string text, out EltadorClientVersion version)
    {
        var numeric = new string((text ?? string.Empty).TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
        var parsed = Version.TryParse(numeric, out var result);
        version = parsed ? new EltadorClientVersion(result) : default;
        return parsed;
    }

    public override string ToString() => Version?.ToString();
}
