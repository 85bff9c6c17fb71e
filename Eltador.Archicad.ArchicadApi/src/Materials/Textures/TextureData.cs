namespace Eltador.Archicad.ArchicadApi.Materials.Textures;

/// <summary>
/// A texture file and its bytes as the host reads or stores them.
/// </summary>
public class TextureData
{
    public string? Path { get; set; }

    public byte[]? Content { get; set; }

    /// <summary>
    /// File name of <see cref="Path"/>, extension included.
    /// </summary>
    public string? Name => Path is null ? null : System.IO.Path.GetFileName(Path);
}
