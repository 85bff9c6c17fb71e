namespace Eltador.Archicad.Plugin.EmbeddedData;

/// <summary>
/// Contains information about an Archicad embedded data object.
/// </summary>
public class EmbeddedDataObjectConfiguration
{
    /// <summary>
    /// Archicad embedded data prefix for data objects.
    /// </summary>
    public required string Prefix { get; init; }
}
