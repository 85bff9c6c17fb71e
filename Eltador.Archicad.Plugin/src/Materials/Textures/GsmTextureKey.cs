namespace Eltador.Archicad.Plugin.Materials.Textures;

/// <summary>
/// A texture held inside a GSM library part: the name of the part and the image identifier in it.
/// It never equals a plain <see cref="TextureKey"/> of the same name.
/// </summary>
public record GsmTextureKey : TextureKey
{
    public uint GsmIdentifier { get; init; }
}
