/*
 * SkiaSharp helpers that decode a stream into a bitmap, estimate its physical size, test it for
 * alpha, and copy its pixels into a BitmapTextureSource. ToTextureSource uses the alpha test to
 * choose between four bytes per pixel with alpha and three bytes per pixel without.
 */
namespace Eltador.Materials.Textures
{
    using System.IO;
    using Eltador.Cad.Materials;
    using Eltador.UnitConversion;
    using SkiaSharp;

    public static class BitmapTools
    {
        public static SKBitmap Load(Stream stream)
        {
            return SKBitmap.Decode(stream);
        }

        public static (double Width, double Height) GetPhysicalSizeInMeters(SKBitmap bitmap)
        {
            // Assumes 96 pixels per inch: a 960 by 480 pixel image becomes 10 by 5 inches before
            // the conversion to meters.
            var width = (double)bitmap.Width / 96;
            var height = (double)bitmap.Height / 96;

            return (LengthUnitConverter.InchToMeter(width), LengthUnitConverter.InchToMeter(height));
        }

        public static BitmapTextureSource ToTextureSource(SKBitmap bitmap, string filenameHint)
        {
            var (bytes, pixelFormat) = ExtractBitmap(bitmap);
            return new BitmapTextureSource
            {
                Bitmap = bytes,
                PixelWidth = bitmap.Width,
                PixelHeight = bitmap.Height,
                PixelFormat = pixelFormat,
                FilenameHint = filenameHint,
            };
        }

        /// <summary>
        /// Only premultiplied or unpremultiplied alpha types count; Opaque and Unknown return
        /// false, even when the pixel format has an alpha byte.
        /// </summary>
        public static bool HasAlphaChannel(SKBitmap bitmap)
        {
            // Keeping it flexible here to distinguish between "pixels have alpha" and "actually using alpha".
            return bitmap.AlphaType switch
            {
                SKAlphaType.Premul or
                SKAlphaType.Unpremul => true,
                _ => false,
            };
        }

        private static (byte[] bytes, PixelFormat format) ExtractBitmap(SKBitmap source)
        {
            if (HasAlphaChannel(source))
            {
                if (source.ColorType != SKColorType.Bgra8888)
                {
                    source = source.Copy(SKColorType.Bgra8888); // This is the color type with least amount of modifications.
                }

                return (source.GetPixelSpan().ToArray(), PixelFormat.RGBA32);
            }
            else
            {
                if (source.ColorType != SKColorType.Rgb888x)
                {
                    source = source.Copy(SKColorType.Rgb888x); // This is the only RGB(A)32 color type.
                }

                // Rgb888x stores each pixel in four bytes with the fourth unused. The loop keeps
                // the first three bytes of each four, so a 2 by 1 image turns 8 source bytes into
                // 6. It assumes the rows follow one another with no padding between them.
                var width = source.Width;
                var height = source.Height;
                var colors = new byte[width * height * 3];
                var sourceBytes = source.GetPixelSpan();
                for (var i = 0; i < (width * height); i++)
                {
                    colors[i * 3] = sourceBytes[i * 4];
                    colors[(i * 3) + 1] = sourceBytes[(i * 4) + 1];
                    colors[(i * 3) + 2] = sourceBytes[(i * 4) + 2];
                }

                return (colors, PixelFormat.RGB24);
            }
        }
    }
}
