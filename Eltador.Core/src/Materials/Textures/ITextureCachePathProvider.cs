/*
 * Declares one parameterless call returning the texture cache path string.
 */
namespace Eltador.Materials.Textures
{
    public interface ITextureCachePathProvider
    {
        string GetTextureCachePath();
    }
}
