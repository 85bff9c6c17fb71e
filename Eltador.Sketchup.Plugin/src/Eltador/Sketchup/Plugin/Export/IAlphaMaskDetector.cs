using Eltador.Cad.Materials;

namespace Eltador.Sketchup.Plugin.Export;

/// <summary>
/// Checks if a texture has an alpha channel.
/// </summary>
public interface IAlphaMaskDetector
{
    /// <summary>
    /// Checks if a texture has an alpha channel.
    /// </summary>
    bool HasAlphaChannel(TextureSource texture);
}
