/*
 * Decides whether a texture carries an alpha channel. Raw bitmaps are judged by their declared
 * pixel format alone. File paths and embedded file bytes are decoded through BitmapTools and
 * judged by the decoded alpha type. Decoding failures are logged and reported as no alpha, while
 * unknown pixel formats or texture kinds throw.
 */
namespace Eltador.Materials.Textures
{
    using System;
    using System.IO;
    using Eltador.Cad.Materials;
    using Eltador.FileSystem;
    using SkiaSharp;

    public class AlphaMaskDetector : IAlphaMaskDetector
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;

        public AlphaMaskDetector(IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
        }

        public bool HasAlphaChannel(TextureSource texture)
        {
            switch (texture)
            {
                // Bitmaps need no decoding: the four-channel formats report alpha and the one- and
                // three-channel formats do not.
                case BitmapTextureSource bitmap:
                    switch (bitmap.PixelFormat)
                    {
                        case PixelFormat.Gray8:
                        case PixelFormat.RGB24:
                        case PixelFormat.BGR24:
                            return false;

                        case PixelFormat.RGBA32:
                        case PixelFormat.BGRA32:
                            return true;

                        // A pixel format not listed above throws instead of returning false, so a
                        // new format in the enum needs a case here.
                        default:
                            throw new ArgumentOutOfRangeException(nameof(texture), $"Invalid {nameof(PixelFormat)}: {bitmap.PixelFormat}");
                    }

                case FilepathTextureSource file:
                    // Any failure in opening or decoding the file, including the FileLoadException
                    // raised for an unrecognized codec, is logged with the path and answered as
                    // false.
                    try
                    {
                        using (var image = this.LoadImage(file.Filepath))
                        {
                            return BitmapTools.HasAlphaChannel(image);
                        }
                    }
                    catch (Exception exception)
                    {
                        _logger.LogException(exception, $"Could not load image file {file.Filepath}");
                        return false;
                    }

                case FileContentTextureSource bytes:
                    try
                    {
                        using (var image = this.LoadImage(bytes.Content))
                        {
                            return BitmapTools.HasAlphaChannel(image);
                        }
                    }
                    catch (Exception exception)
                    {
                        _logger.LogException(exception, $"Could not load embedded image file of size {bytes.Content.Length}");
                        return false;
                    }

                // A null texture also ends up here, because no type pattern matches null.
                default:
                    throw new ArgumentOutOfRangeException(nameof(texture));
            }
        }

        private SKBitmap LoadImage(string filepath)
        {
            // The stream is closed once decoding returns; the decoded bitmap holds its own pixels
            // and is disposed by HasAlphaChannel.
            using (var stream = _fileSystemProvider.OpenRead(filepath))
            {
                return LoadImage(stream);
            }
        }

        private SKBitmap LoadImage(byte[] fileContent)
        {
            using (var stream = new MemoryStream(fileContent))
            {
                return LoadImage(stream);
            }
        }

        private static SKBitmap LoadImage(Stream stream)
        {
            var bitmap = BitmapTools.Load(stream);
            // SKBitmap.Decode returns null for data it cannot decode. Turning that into an
            // exception lets both callers handle it in their catch blocks.
            if (bitmap == null)
            {
                throw new FileLoadException("Unrecognized image codec.");
            }

            return bitmap;
        }
    }
}
