/*
 * Converts images between the WPF imaging types and System.Drawing bitmaps, loads encoded bytes
 * into WPF images, and encodes images to a stream in a format picked from a file extension. WPF
 * sources reach GDI+ through an in-memory BMP round trip in GetBitmap, and ToPngBytes then
 * re-encodes them as PNG. SaveImage resolves the extension through ScreenshotFormat once for
 * metadata and once for the encoder, so both agree on the format.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace MaterialConversion {
    public static class ImageHelper {
        public static string ImageTitle => EmbeddedStrings.ReadString(1);

        public static int ChannelCount { get => 3; }

        /// <summary>
        /// ToArray copies the encoded bytes out, so they stay valid after the stream is disposed.
        /// </summary>
        public static byte[] ToPngBytes(this System.Drawing.Bitmap bitmap) {
            using(var stream = new System.IO.MemoryStream()) {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }

        public static byte[] ToPngBytes(this System.Windows.Media.Imaging.BitmapImage bitmap) {
            using(var png = GetBitmap(bitmap))
            using(var stream = new System.IO.MemoryStream()) {
                png.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }

        public static byte[] ToPngBytes(this BitmapSource bitmap) {
            using(var png = GetBitmap(bitmap))
            using(var stream = new MemoryStream()) {
                png.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The source is encoded as BMP into memory and decoded by GDI+. A Bitmap read from a
        /// stream needs that stream for its whole lifetime, so it is copied into a new Bitmap that
        /// owns its pixels, and both the stream and the temporary can be disposed.
        /// </summary>
        private static Bitmap GetBitmap (BitmapImage bitmap)
        {
            using (var stream = new MemoryStream())
            {
                var encoder = new BmpBitmapEncoder() { Frames = { BitmapFrame.Create(bitmap) } };
                encoder.Save(stream);
                using (var source = new Bitmap(stream))
                    return new Bitmap(source);

            }
        }

        private static Bitmap GetBitmap (BitmapSource bitmap)
        {
            using (var stream = new MemoryStream())
            {
                var encoder = new BmpBitmapEncoder() { Frames = { BitmapFrame.Create(bitmap) } };
                encoder.Save(stream);
                using (var source = new Bitmap(stream))
                    return new Bitmap(source);
            }
        }

        /// <summary>
        /// The stream can be disposed right after Load returns because the OnLoad cache option
        /// makes EndInit decode the whole image first.
        /// </summary>
        public static BitmapSource Load(byte[] data) {
            using(var stream = new System.IO.MemoryStream(data)) {
                return Load(stream);
            }
        }

        public static BitmapSource Load(System.IO.Stream stream) {
            var image = new System.Windows.Media.Imaging.BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            // for freeing the file (cf. http://stackoverflow.com/questions/1068600/why-are-locks-not-being-freed-after-using-system-windows-media-imaging-bitmapim)
            image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            // for thumbnail images, e.g. material textures
            image.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreColorProfile;
            image.EndInit();
            return image;
        }

        /// <summary>
        /// filePath only selects the format and nothing is written to it; the image goes to
        /// outputStream, which is left open for the caller.
        /// </summary>
        public static void SaveImage(
            BitmapSource source,
            string filePath,
            EncodeFlags option,
            Stream outputStream) {
            // Without a dot the whole argument serves as the extension, so both "shot.jpg" (giving
            // ".jpg") and "jpg" pick JPEG, since FromExtension strips the leading dot.
            string extension = filePath;
            if(filePath.Contains('.'))
                extension = Path.GetExtension(extension);
            var metadata = CreateMetadata(option, extension);
            var encoder = CreateBitmapEncoder(extension);

            var frame = BitmapFrame.Create(source, null, metadata, null);
            encoder.Frames.Add(frame);
            encoder.Save(outputStream);
        }

        private static BitmapEncoder CreateBitmapEncoder(string imageExtension) {
            if(imageExtension == null)
                throw new ArgumentNullException("imageExtension");

            // Tga and Exr resolve to formats but match no branch below, so like unknown
            // extensions, for which FromExtension returns null, they reach the ArgumentException.
            var format = ScreenshotFormat.FromExtension(imageExtension);
            if(format == ScreenshotFormat.Bmp)
                return new BmpBitmapEncoder();
            if(format == ScreenshotFormat.Tiff)
                return new TiffBitmapEncoder();
            if(format == ScreenshotFormat.Png)
                return new PngBitmapEncoder();
            if(format == ScreenshotFormat.Jpg)
                return new JpegBitmapEncoder() { QualityLevel = 100 };

            throw new ArgumentException("Unsupported image extension", "imageExtension");
        }

        /// <summary>
        /// Bits per channel is pixel size over the number of channel masks: Bgra32 gives 32/4 = 8
        /// with four channels, so PNG; Bgr24 gives 24/3 = 8, so JPEG; Rgba128Float gives 128/4 =
        /// 32, above 16, so TIFF.
        /// </summary>
        public static ScreenshotFormat GetFormatForPixelFormat(System.Windows.Media.PixelFormat pixelFormat) {
            int channelCount = pixelFormat.Masks.Count;
            int bpc = pixelFormat.BitsPerPixel / channelCount;
            if(bpc > 16)
                return ScreenshotFormat.Tiff;
            if(bpc <= 8 && channelCount != 4)
                return ScreenshotFormat.Jpg;
            return ScreenshotFormat.Png;
        }

        /// <summary>
        /// A 2×2 image at one bit per pixel with stride 1, so each row is one byte; all bits are
        /// zero, so every pixel indexes the palette's single transparent entry.
        /// </summary>
        public static BitmapSource CreateEmtpy() => BitmapSource.Create(2, 2, 96, 96, System.Windows.Media.PixelFormats.Indexed1, new System.Windows.Media.Imaging.BitmapPalette(new List<System.Windows.Media.Color>() { System.Windows.Media.Colors.Transparent }), new byte[] { 0, 0, 0, 0 }, 1);

        private static BitmapMetadata CreateMetadata(
            EncodeFlags option,
            string imageExtension) {
            BitmapMetadata result = null;

            // Only JPEG output with WithMetadata gets metadata, a fixed EXIF UserComment; every
            // other case returns null.
            if(option == EncodeFlags.WithMetadata) {
                var format = ScreenshotFormat.FromExtension(imageExtension);
                if(format == ScreenshotFormat.Jpg) {
                    result = new BitmapMetadata(format.Extension);
                    result.SetQuery("/app1/ifd/exif:{str=UserComment}", "Image created using Eltador");
                }
            }

            return result;
        }

        public static (double width, double heigth ) GetPhysicalSize(byte [] data) {
            var source = Load(data);
            // Pixels over DPI gives inches, e.g. 960 pixels at 96 DPI is 10 inches before
            // conversion to meters.
            double width = source.PixelWidth / source.DpiX;
            double height = source.PixelHeight / source.DpiY;
            return (Units.Conversions.InchToMeters(width), Units.Conversions.InchToMeters(height));
        }
    }
}
