/*
 * Supplies the folder for exported textures: a fixed subfolder under the resolved system temp
 * directory, computed once at construction and returned unchanged by the property.
 */
using System.IO;

namespace LightEditing
{
    public class TextureExportPaths : ITextureExportSettings
    {
        private readonly string pathToExportedTextures;

        public TextureExportPaths(PathResolver pathResolver)
        {
            this.pathToExportedTextures = Path.Combine(pathResolver.Resolve(Path.GetTempPath()), StringTable.GetString2(10138));
        }

        public string PathToExportedTextures
        {
            get { return this.pathToExportedTextures; }
        }
    }
}
