/*
 * Represents one material in a CAD document, which can be read into a Material value and written
 * back.
 */
using Eltador.Cad.Documents;

namespace Eltador.Cad.Materials;

public interface ICadMaterial
{
    ICadDocument Document { get; }

    string Name { get; }

    MaterialPreview Preview { get; }

    /// <summary>
    /// Without an argument, the Default option applies, which prefers pixel data textures over
    /// encoded ones.
    /// </summary>
    Task<Material> ReadAsync(TextureSourceOption textureSourceOption = TextureSourceOption.Default);

    Task WriteAsync(Material data);
}
