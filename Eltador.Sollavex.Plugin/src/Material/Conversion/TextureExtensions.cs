/*
 * Converts textures and their settings between the CAD material model and the plugin's write,
 * export and bitmap texture types, in both directions. Going out, a texture's source becomes an
 * IWriteTexture, and its inversion, brightness and explicit transformation become
 * TextureParameters. A file-path write texture can then be read from disk and re-encoded as PNG
 * content. Coming back, an IExportTexture plus its TextureParameters rebuilds an ImageTexture, and
 * raw native bitmaps are copied into managed BitmapTexture buffers. FlipTextures changes the
 * TextureParameters of an IntermediateExportMaterial in place and uses the presence of a diffuse
 * texture to decide which maps get flipped.
 */
using System;
using Eltador.Cad.Materials;
using Eltador.FileSystem;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Geometry;
using Eltador.Sollavex.Plugin.Models;
using GlmSharp;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using ChannelDataType = Eltador.Sollavex.Plugin.Api.Marshaling.ChannelDataType;
using TextureParameters = Eltador.Sollavex.Plugin.Models.TextureParameters;

namespace Eltador.Sollavex.Plugin.Material.Conversion
{
    public static class TextureExtensions
    {
        /// <summary>
        /// A video texture is written from its thumbnail image, not from the video itself;
        /// ConvertToVideoFilePath reads the video path separately. Any other texture type, and
        /// null, gives null.
        /// </summary>
        public static IWriteTexture ConvertToWriteTexture(this Texture texture)
        {
            switch (texture)
            {
                case ImageTexture imageTexture:
                    return imageTexture.ImageSource.ConvertToWriteTexture();

                case VideoTexture videoTexture:
                    return videoTexture.ThumbnailSource.ConvertToWriteTexture();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Only file-content and file-path sources are mapped. Every other source kind, and null,
        /// gives null.
        /// </summary>
        public static IWriteTexture ConvertToWriteTexture(this TextureSource textureSource)
        {
            switch (textureSource)
            {
                case FileContentTextureSource fileContent:
                    return new FileContentTexture
                    {
                        Content = fileContent.Content,
                        Encoding = fileContent.ImageType,
                        FilenameHint = fileContent.FilenameHint
                    };

                case FilepathTextureSource filepath:
                    return new FilePathTexture
                    {
                        Filepath = filepath.Filepath
                    };

                default:
                    return null;
            }
        }

        /// <summary>
        /// A null texture gives null, not default parameters. Fields not set here keep the values
        /// that TextureParameters.Default has.
        /// </summary>
        public static TextureParameters ConvertToTextureParameters(this Texture texture)
        {
            if (texture == null)
                return null;

            var textureParams = TextureParameters.Default;
            textureParams.IsInverted = texture.IsInverted;
            textureParams.Brightness = texture.Brightness;
            // A transformation that is not explicit only clears the flag and leaves Transformation
            // as Default holds it. ExplicitOrImplicit later turns the cleared flag into an
            // ImplicitTransformation.
            if (texture.Transformation is ExplicitTransformation explicitTransform)
            {
                textureParams.UseExplicitTransformation = true;
                textureParams.Transformation = explicitTransform;
            }
            else
            {
                textureParams.UseExplicitTransformation = false;
            }

            return textureParams;
        }

        /// <summary>
        /// A non-video texture gives an empty string rather than null.
        /// </summary>
        public static string ConvertToVideoFilePath(this Texture texture)
        {
            if (texture is VideoTexture videoTexture)
                return videoTexture.VideoSource.Filepath;
            return string.Empty;
        }

        /// <summary>
        /// textureParams is read without a null check, so it must be non-null. An unknown texture
        /// kind leaves ImageSource null, but the ImageTexture is still returned with the
        /// transformation, inversion and brightness set.
        /// </summary>
        public static ImageTexture ConvertToImageTexture(this IExportTexture texture, TextureParameters textureParams)
        {
            var imageTexture = new ImageTexture
            {
                ImageSource = texture switch {
                    FileContentTexture fileContent => ConvertToFileContentTextureSource(fileContent),
                    BitmapTexture bitmapTexture => bitmapTexture.ConvertToBitmapTextureSource(),
                    FilePathTexture filepath => filepath.ConvertToFilepathTextureSource(),
                    _ => null
                },
                Transformation = textureParams.ExplicitOrImplicit()
            };
            imageTexture.IsInverted = textureParams.IsInverted;
            imageTexture.Brightness = textureParams.Brightness;
            return imageTexture;
        }

        private static TextureSource ConvertToFilepathTextureSource(this FilePathTexture texture)
        {
            return new FilepathTextureSource
            {
                Filepath = texture.Filepath
            };
        }

        /// <summary>
        /// A null texture gives null. Encoding maps to ImageType; Content and FilenameHint are
        /// carried over unchanged.
        /// </summary>
        public static FileContentTextureSource ConvertToFileContentTextureSource(this FileContentTexture texture)
        {
            if (texture == null)
                return null;
            
            return new FileContentTextureSource
            {
                Content = texture.Content,
                ImageType = texture.Encoding,
                FilenameHint = texture.FilenameHint
            };
        }

        private static BitmapTextureSource ConvertToBitmapTextureSource(this BitmapTexture texture)
        {
            return new BitmapTextureSource
            {
                Bitmap = texture.Buffer,
                PixelWidth = texture.Width,
                PixelHeight = texture.Height,
                PixelFormat = texture.PixelFormat,
                FilenameHint = texture.FilenameHint
            };
        }

        /// <summary>
        /// While the flag is false, any stored Transformation is ignored and a new
        /// ImplicitTransformation is returned.
        /// </summary>
        public static Transformation ExplicitOrImplicit(this TextureParameters textureParams)
        {
            if (textureParams.UseExplicitTransformation)
            {
                return textureParams.Transformation;
            }

            return new ImplicitTransformation();
        }

        /// <summary>
        /// A file-content texture is returned as the same instance. A file-path texture is loaded
        /// from disk, and a null result means the file was missing or unreadable, which has already
        /// been logged. Any other IWriteTexture kind throws ArgumentOutOfRangeException.
        /// </summary>
        public static FileContentTexture ConvertToFileContentTexture(
            this IWriteTexture texture,
            IFileSystemProvider fileSystemProvider,
            ILogger logger)
        {
            if (texture == null)
                return null;

            switch (texture)
            {
                case FileContentTexture fileContent:
                    return fileContent;

                case FilePathTexture filepath:
                    return ConvertToFileContentTexture(fileSystemProvider, filepath.Filepath, logger);

                default:
                    throw new ArgumentOutOfRangeException(nameof(texture));
            }
        }

        private static FileContentTexture ConvertToFileContentTexture(
            IFileSystemProvider fileSystemProvider,
            string filepath,
            ILogger logger)
        {
            // Any exception from the file system provider or from image decoding is logged and
            // becomes null. A bad file then drops only this texture instead of propagating.
            try
            {
                if (!fileSystemProvider.Exists(filepath))
                {
                    logger.LogWarning($"File does not exist \"{filepath}\", ignoring texture.");
                    return null;
                }

                // The image is re-encoded as PNG whatever its format on disk, so the result always
                // carries BitmapEncoding.PNG. No FilenameHint is set.
                using (var stream = fileSystemProvider.OpenRead(filepath))
                using (var image = System.Drawing.Image.FromStream(stream))
                using (var memoryStream = new System.IO.MemoryStream())
                {
                    image.Save(memoryStream, ImageFormat.Png);
                    var bytes = memoryStream.ToArray();
                    return new FileContentTexture
                    {
                        Content = bytes,
                        Encoding = BitmapEncoding.PNG
                    };
                }
            }
            catch (Exception exception)
            {
                logger.LogException(exception, $"Error reading file \"{filepath}\", ignoring texture.");
                return null;
            }
        }

        /// <summary>
        /// A zero width, height or channel count gives null without a log entry. An unsupported mix
        /// of data type and channel count gives null with a warning. Otherwise BufferSize bytes are
        /// copied from the native pointer into a managed array.
        /// </summary>
        public static BitmapTexture ConverToBitmapTexture(RawBitmapImage rawImage, string fileNameHint, ILogger logger)
        {
            if (rawImage.Height == 0 || rawImage.Width == 0 || rawImage.Channels == 0)
            {
                return null;
            }

            // For example, BYTE data with 3 channels gives BGR24, while BYTE data with 2 channels
            // gives null.
            PixelFormat? pixelFormat = GetPixelFormat(rawImage.DataType, rawImage.Channels);
            
            if (!pixelFormat.HasValue)
            {
                logger.LogWarning($"Unsupported {nameof(RawBitmapImage)} {nameof(ChannelDataType)}={rawImage.DataType} {nameof(RawBitmapImage.Channels)}={rawImage.Channels}");
                return null;
            }

            return new BitmapTexture
            {
                Width = rawImage.Width,
                Height = rawImage.Height,
                Channels = rawImage.Channels,
                DataType = rawImage.DataType,
                PixelFormat = pixelFormat.Value,
                Buffer = GetBytes(rawImage.Buffer, rawImage.BufferSize),
                FilenameHint = fileNameHint
            };
        }

        /// <summary>
        /// Only byte channels with 1, 3 or 4 channels are supported. A single channel is reported
        /// as grey.
        /// </summary>
        private static PixelFormat? GetPixelFormat(ChannelDataType dataType, int channels)
        {
            // Three and four channels map to blue-first layouts, so the buffer is read as BGR or
            // BGRA order. Every other channel count falls through to null.
            switch (channels)
            {
                case 1:
                    if (dataType == ChannelDataType.BYTE)
                        return PixelFormat.Gray8;
                    break;

                case 3:
                    if (dataType == ChannelDataType.BYTE)
                        return PixelFormat.BGR24;
                    break;
                
                case 4:
                    if (dataType == ChannelDataType.BYTE)
                        return PixelFormat.BGRA32;
                    break;
            }

            return null;
        }

        /// <summary>
        /// Copies exactly bufferSize bytes starting at ptr, so ptr must point to at least that many
        /// readable bytes. A size of 0 gives an empty array.
        /// </summary>
        private static byte[] GetBytes(IntPtr ptr, int bufferSize)
        {
            var bytes = new byte[bufferSize];
            System.Runtime.InteropServices.Marshal.Copy(ptr, bytes, 0, bufferSize);
            return bytes;
        }
        
        /// <summary>
        /// Succeeds only when the write texture also implements IExportTexture, and returns the
        /// same instance. Null passes through as null, and any other kind throws.
        /// </summary>
        public static IExportTexture ConvertToExportTexture(this IWriteTexture texture)
        {
            if (texture == null)
                return null;

            switch (texture)
            {
                case IExportTexture exportTexture:
                    return exportTexture;

                default:
                    throw new ArgumentOutOfRangeException(nameof(texture));
            }
        }

        /// <summary>
        /// Presence is tested on the textures, but the flip changes only their parameters, and null
        /// parameters are skipped. Example: with a diffuse texture present, an implicit diffuse
        /// becomes the explicit flip while an implicit bump map stays implicit. With no diffuse
        /// texture, the implicit bump map is flipped as well.
        /// </summary>
        public static void FlipTextures(this IntermediateExportMaterial intermediateMaterial)
        {
            var hasDiffuseTexture = intermediateMaterial.DiffuseTexture != null;
            if (hasDiffuseTexture)
            {
                FlipTexture(intermediateMaterial.Data.DiffuseTextureParameters, hasDiffuseTexture, true);
            }

            if (intermediateMaterial.BumpTexture != null)
            {
                FlipTexture(intermediateMaterial.Data.BumpTextureParameters, hasDiffuseTexture);
            }

            if (intermediateMaterial.MaskTexture != null)
            {
                FlipTexture(intermediateMaterial.Data.MaskTextureParameters, hasDiffuseTexture);
            }
            if (intermediateMaterial.RoughnessTexture != null)
            {
                FlipTexture(intermediateMaterial.Data.RoughnessTextureParameters, hasDiffuseTexture);
            }
        }

        /// <summary>
        /// isAlbedo marks the diffuse map; hasAlbedo says whether the material has a diffuse
        /// texture at all.
        /// </summary>
        private static void FlipTexture(this TextureParameters textureParameters, bool hasAlbedo, bool isAlbedo = false)
        {
            if (textureParameters == null)
                return;

            // An explicit transformation is always flipped, whatever the albedo flags say. It is
            // converted to dmat3 and left-multiplied by the flip matrix, so T becomes Flip * T.
            if (textureParameters.UseExplicitTransformation)
            {
                textureParameters.Transformation = (ExplicitTransformation) (SollavexSpace.FlippedTextureTransform * (dmat3) textureParameters.Transformation);
                return;
            }

            // An implicit non-diffuse map is left implicit when a diffuse texture exists. The
            // explicit flip is given only to the diffuse map, or to any map on a material without
            // a diffuse texture.
            if (!isAlbedo && hasAlbedo)
                return;

            textureParameters.UseExplicitTransformation = true;
            // The implicit transformation is replaced by the plain flip.
            textureParameters.Transformation = (ExplicitTransformation) SollavexSpace.FlippedTextureTransform;
        }
    }
}
