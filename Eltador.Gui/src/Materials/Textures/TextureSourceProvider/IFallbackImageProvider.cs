using System.Windows.Media.Imaging;

namespace Eltador.Gui.Materials.Textures.TextureSourceProvider
{
    /// <summary>
    /// Provides methods to return a fallback image.
    /// </summary>
    public interface IFallbackImageProvider
    {
        /// <summary>
        /// Loads the fallback image as <see cref="BitmapSource" />.
        /// </summary>
        /// <returns>The fallback image. Can be null.</returns>
        BitmapSource LoadFallbackImage();
    }
}
