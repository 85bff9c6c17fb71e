/*
 * Reports whether a texture source carries an alpha channel.
 */
using Eltador.Cad;
using Eltador.Cad.Materials;
using Eltador.IO;

using System.Collections.Concurrent;

namespace Eltador.Materials.Textures
{
    public interface IAlphaMaskDetector
    {
        bool HasAlphaChannel(TextureSource texture);
    }
}
