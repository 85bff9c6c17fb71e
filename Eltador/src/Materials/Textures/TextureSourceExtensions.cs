/*
 * Returns a name hint for the three texture source kinds: the path itself for file paths, and the
 * stored hint for the other two. Any other kind throws NotSupportedException, and a null source
 * throws from GetType.
 */
namespace Eltador.Materials.Textures
{
    using Eltador.Cad.Materials;

    public static class TextureSourceExtensions
    {
        public static string GetFilenameHint(this TextureSource textureSource)
        {
            return textureSource switch
            {
                FilepathTextureSource filepath => filepath.Filepath,
                FileContentTextureSource byteArray => byteArray.FilenameHint,
                BitmapTextureSource bitmap => bitmap.FilenameHint,
                _ => throw new System.NotSupportedException($"Texture source type {textureSource.GetType()} is not supported."),
            };
        }
    }
}
