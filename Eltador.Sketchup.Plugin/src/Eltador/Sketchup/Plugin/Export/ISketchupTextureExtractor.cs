using Eltador.Cad.Materials;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export;

/// <summary>
/// Extract Texture from texture.
/// </summary>
public interface ISketchupTextureExtractor
{
    /// <summary>
    /// Interface.ExtractTexture
    /// </summary>
    BitmapTextureSource ExtractTexture(
        ITexture texture);
}
