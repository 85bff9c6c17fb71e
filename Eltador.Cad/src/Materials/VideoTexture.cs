#nullable disable
namespace Eltador.Cad.Materials
{
    /// <summary>
    /// The texture being used. The structure of the object required here depends on the type
    /// of object being passed as a source. If the source is an image, this needs to be ImageTexture
    /// pointing to that image file. If the source is a video, this needs to be a VideoTexture object.
    /// </summary>
    public sealed class VideoTexture : Texture
    {
        /// <summary>
        /// The video must be given as a file path. The thumbnail may be any texture source.
        /// </summary>
        public required FilepathTextureSource VideoSource { get; init; }
        /// <summary>
        /// Settable after construction, unlike VideoSource.
        /// </summary>
        public required TextureSource ThumbnailSource { get; set; }
    }
}
