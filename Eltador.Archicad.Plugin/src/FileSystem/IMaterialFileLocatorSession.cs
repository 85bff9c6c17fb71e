/*
 * Locates material files and texture sources by path or texture name, through Try methods that
 * return false on a miss, and exposes its texture cache.
 */
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.Cad.Materials;

namespace Eltador.Archicad.Plugin.FileSystem
{
    public interface IMaterialFileLocatorSession
    {
        ITextureCache TextureCache { get; }

        bool TryLocateOnFileSystem(PathString path, out PathString location);

        bool TryLocateTextureFile(string textureFile, uint? gsmTextureIdentifier, out FileContentTextureSource textureSource);
    }
}
