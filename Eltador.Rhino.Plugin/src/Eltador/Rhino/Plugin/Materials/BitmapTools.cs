using System.IO;
using System.Windows.Media.Imaging;

namespace Eltador.Rhino.Plugin.Materials
{
    /// <summary>
    /// Utility class to deal with <see cref="BitmapSource"/>s.
    /// </summary>
    public static class BitmapTools
    {
        /// <summary>
        /// Creates an in-memory representation of the image in the given file.
        /// </summary>
        /// <param name="stream">Image-containing stream.</param>
        /// <returns>Image in memory.</returns>
        public static BitmapSource Load(Stream stream)
        {
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = stream;
            // The whole image is decoded and cached at load, so the stream is read while the
            // caller still has it open.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            // Colour profiles are ignored, so loading does not fail on an embedded profile that
            // cannot be read.
            bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            bitmapImage.EndInit();
            return bitmapImage;
        }
    }
}
