using Eltador.Archicad.Plugin.FileSystem;
using Eltador.Cad.Materials;

namespace Eltador.Archicad.Plugin.Materials.Textures
{
    /// <summary>
    /// Keys exported texture locations so each texture is exported once per cache.
    /// </summary>
    public interface ITextureCache
    {
        /// <summary>
        /// The out value is only meaningful when this returns true.
        /// </summary>
        bool TryGetTexture(TextureKey textureKey, out FileContentTextureSource textureSource);
        PathString GetTexturePath(string textureName);
        /// <summary>
        /// Adds the a texture, already being part of its library, to the cache by associating its exported location.
        /// </summary>
        /// <param name="libraryPath">The texture's location within its library</param>
        /// <param name="location">The texture's exported location</param>
        void AddExistingGsm(LibraryPath libraryPath, PathString location);
        /// <summary>
        /// Adds the an embedded texture, already having been exported, to the cache by associating its exported location.
        /// </summary>
        /// <param name="embeddedTexture">The embedded texture</param>
        void AddExisting(EmbeddedTexture embeddedTexture);
        /// <summary>
        /// Returns false when the embedded texture is already cached or could not be added.
        /// </summary>
        bool TryAddNew(EmbeddedTexture embeddedTexture);
    }
}
