/*
 * Reports whether a texture, given as a file path or as a texture source, has an alpha channel.
 */
using Eltador.Archicad.Plugin.FileSystem;
using Eltador.Cad.Materials;

namespace Eltador.Archicad.Plugin.Materials.Textures
{
    public interface IAlphaMaskDetector
    {
        bool HasAlphaChannel(PathString file);
        bool HasAlphaChannel(TextureSource texture);
    }
}
