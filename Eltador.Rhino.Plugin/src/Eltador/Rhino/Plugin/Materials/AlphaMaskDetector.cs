using System;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Eltador.FileSystem;

namespace Eltador.Rhino.Plugin.Materials
{
    /// <summary>
    /// Implementation for the alpha mask detector.
    /// </summary>
    public class AlphaMaskDetector : IAlphaMaskDetector
    {
        /// <summary>
        /// Pixel format that contain an alpha channel.
        /// </summary>
        private static readonly PixelFormat[] PixelFormatsWithAlpha = new[]
        {
            PixelFormats.Bgra32,
            PixelFormats.Pbgra32,
            PixelFormats.Prgba128Float,
            PixelFormats.Rgba128Float,
            PixelFormats.Rgba64,
            PixelFormats.Indexed8,
            PixelFormats.Indexed4
        };

        /// <summary>
        /// File system provider.
        /// </summary>
        private readonly IFileSystemProvider _fileSystemProvider;

        /// <summary>
        /// Logger instance.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Constructor for the alpha mask detector.
        /// </summary>
        /// <param name="fileSystemProvider">File system provider.</param>
        /// <param name="logger">Logger.</param>
        public AlphaMaskDetector(
            IFileSystemProvider fileSystemProvider,
            ILogger logger
        )
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
        }

        /// <inheritdoc />
        public bool HasAlphaChannel(string filepath)
        {
            // Null, empty, missing or unreadable paths all return false instead of throwing.
            if (String.IsNullOrEmpty(filepath))
            {
                return false;
            }
            try
            {
                if (!_fileSystemProvider.Exists(filepath))
                {
                    return false;
                }

                using Stream imageStream = _fileSystemProvider.OpenRead(filepath);

                // Decoding happens inside the try block, so corrupt image data is logged and
                // reported as having no alpha.
                BitmapSource source = BitmapTools.Load(imageStream);
                return HasAlphaChannel(source);
            }
            catch (Exception e)
            {
                _logger.LogException(e, "Could not load image file " + filepath);
                return false;
            }
        }

        /// <summary>
        /// Retrieves whether a <see cref="BitmapSource"/> may have alpha masking.
        /// </summary>
        /// <param name="source">Bitmap to check.</param>
        /// <returns>true if it contains an alpha channel</returns>
        private static bool HasAlphaChannel(BitmapSource source)
        {
            // Only the pixel format is checked, not the pixel values; indexed formats are counted
            // because their palettes can hold transparent entries, so an opaque image may still
            // return true.
            return PixelFormatsWithAlpha.Contains(source.Format);
        }
    }
}
