/*
 * Declares video texture path validation and Try-style thumbnail generation that yields a path.
 */
namespace Eltador.IO
{
    public interface IVideoTextureHandler
    {
        bool ValidateVideoTexture(string videoTexturePath);

        bool TryGenerateVideoThumbnail(string videoTexturePath, out string thumbnailPath);
    }
}
