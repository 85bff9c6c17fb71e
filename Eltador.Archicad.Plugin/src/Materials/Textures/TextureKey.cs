namespace Eltador.Archicad.Plugin.Materials.Textures;

/// <summary>
/// Identifies a texture by its library name; a record, so two keys with the same values share one
/// texture cache entry.
/// </summary>
public record TextureKey
{
    public string Name { get; init; }
}
