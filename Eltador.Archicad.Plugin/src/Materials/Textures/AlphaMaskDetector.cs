/*
 * Decides whether a texture image carries an alpha channel by reading its pixel format and looking
 * it up in a fixed list. A file path is loaded through BitmapTools, while embedded bytes only have
 * their pixel format read. Only the format is checked, so an image in a listed format counts as
 * having alpha even if every pixel is opaque.
 */
using System;
using Eltador.Archicad.Plugin.FileSystem;
using Eltador.Cad.Materials;
using Eltador.FileSystem;

namespace Eltador.Archicad.Plugin.Materials.Textures
{
    using System.Linq;

    public class AlphaMaskDetector : IAlphaMaskDetector
    {
        /// <summary>
        /// Formats counted as having alpha, including the two indexed palette formats; any format
        /// not listed gives false.
        /// </summary>
        private static readonly System.Windows.Media.PixelFormat[] PixelFormatsWithAlpha =
        {
            System.Windows.Media.PixelFormats.Bgra32,
            System.Windows.Media.PixelFormats.Pbgra32,
            System.Windows.Media.PixelFormats.Prgba128Float,
            System.Windows.Media.PixelFormats.Rgba128Float,
            System.Windows.Media.PixelFormats.Rgba64,
            System.Windows.Media.PixelFormats.Indexed8,
            System.Windows.Media.PixelFormats.Indexed4,
        };

        private readonly BitmapTools _bitmapTools;

        public AlphaMaskDetector(IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _bitmapTools = new BitmapTools(fileSystemProvider, logger);
        }

        public bool HasAlphaChannel(TextureSource texture)
        {
            return texture switch
            {
                FilepathTextureSource filepathTextureSource => HasAlphaChannel(filepathTextureSource.Filepath),
                FileContentTextureSource fileContentTextureSource => HasAlphaChannel(fileContentTextureSource.Content),
                null => false,
                _ => throw new ArgumentOutOfRangeException(nameof(texture)),
            };
        }

        /// <summary>
        /// An empty path or an image that fails to load gives false rather than an error.
        /// </summary>
        public bool HasAlphaChannel(PathString file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }

            if (!_bitmapTools.TryLoad(file, out var source))
            {
                return false;
            }

            return PixelFormatsWithAlpha.Contains(source.Format);
        }

        /// <summary>
        /// Empty content, or bytes whose pixel format cannot be read, give false.
        /// </summary>
        public bool HasAlphaChannel(byte[] content)
        {
            if (content.Length == 0)
            {
                return false;
            }

            if (!BitmapTools.TryGetPixelFormat(content, out var pixelFormat))
            {
                return false;
            }

            return PixelFormatsWithAlpha.Contains(pixelFormat.Value);
        }
    }
}
