/*
 * Converts images between WPF BitmapSource, GDI+ Bitmap, byte arrays and streams, and reads
 * physical and pixel sizes from encoded image data. Encoding to a chosen format goes through
 * SaveAccordingToExtension, which looks the extension up in FileFormat, picks a WPF encoder in
 * GetImageEncoder and may attach panorama metadata. Byte-array exports and GDI+ conversions work
 * through in-memory streams. Load decodes fully and freezes its result, so returned images don't
 * depend on the source stream and can be used from other threads. The size helpers build on Load
 * and turn pixel counts and DPI into meters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Eltador.UnitConversion;
using Color = System.Windows.Media.Color;
using PixelFormat = System.Windows.Media.PixelFormat;

namespace Eltador.IO
{
    public static class BitmapTools
    {
        /// <remarks>
        /// Don't forget to change this value when changing <see cref="SaveFileDialogJpegFormatIndex"/>
        /// </remarks>
        public static string SaveFileDialogFilterOfSupportedFormats => "Portable Network Graphics|*.png|Windows Bitmap|*.bmp|JPEG Image|*.jpg;*.jpeg|Tagged Image File|*.tif;*.tiff";

        /// <remarks>
        /// Don't forget to change this value when changing <see cref="SaveFileDialogFilterOfSupportedFormats"/>
        /// </remarks>
        public static int SaveFileDialogJpegFormatIndex => 3;

        /// <summary>
        /// Encodes through GDI+ as PNG whatever the bitmap's original format was; ToArray copies
        /// the buffer out before the stream is disposed.
        /// </summary>
        public static byte[] ToByteArray(this Bitmap bitmap)
        {
            using var memoryStream = new MemoryStream();
            bitmap.Save(memoryStream, ImageFormat.Png);
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Uses the same encoder selection as saving to a stream, so an unknown extension, or tga
        /// and exr, throws ArgumentException; no panorama metadata is written.
        /// </summary>
        public static byte[] ToByteArrayAccordingToExtension(this BitmapSource bitmapSource, string extension)
        {
            using var destination = new MemoryStream();
            SaveAccordingToExtension(bitmapSource, extension, ImageMetadataRequirement.None, destination);
            return destination.ToArray();
        }

        /// <summary>
        /// Yields PNG bytes: the WPF image is first turned into a GDI+ Bitmap by
        /// BitmapSourceToBitmap, and both that bitmap and the stream are disposed after encoding.
        /// </summary>
        public static byte[] ToByteArray(this BitmapSource bitmapSource)
        {
            using var bitmap = BitmapSourceToBitmap(bitmapSource);
            using var memoryStream = new MemoryStream();
            bitmap.Save(memoryStream, ImageFormat.Png);
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Bridges WPF to GDI+ by encoding the source as BMP into memory and decoding that with
        /// GDI+. A GDI+ Bitmap loaded from a stream needs that stream open for its lifetime, so the
        /// loaded image is copied into a new Bitmap that owns its pixels and outlives both the
        /// stream and the temporary bitmap. The caller owns and must dispose the result.
        /// </summary>
        private static Bitmap BitmapSourceToBitmap(BitmapSource bitmapSource)
        {
            using var memoryStream = new MemoryStream();
            var encoder = new BmpBitmapEncoder
            {
                Frames =
                {
                    BitmapFrame.Create(bitmapSource)
                }
            };
            encoder.Save(memoryStream);
            using var source = new Bitmap(memoryStream);
            return new Bitmap(source);
        }

        public static BitmapSource Load(byte[] data)
        {
            // The stream can be disposed as soon as Load returns, because Load's OnLoad caching
            // decodes the whole image during EndInit.
            using var memoryStream = new MemoryStream(data);
            return Load(memoryStream);
        }

        public static BitmapSource Load(Stream stream)
        {
            var source = new BitmapImage();
            source.BeginInit();
            source.StreamSource = stream;
            // OnLoad makes EndInit read and decode the whole stream, so the image keeps no
            // dependency on it afterwards.
            source.CacheOption = BitmapCacheOption.OnLoad;
            // Embedded color profiles are not applied, so pixel values come out as stored.
            source.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            source.EndInit();
            // Freezing makes the image immutable and usable from threads other than the one that
            // created it.
            source.Freeze();
            return source;
        }

        /// <summary>
        /// The extension may be given with or without a dot, or as a whole file name or path. The
        /// image is written as a single frame into the destination stream, which the caller still
        /// owns afterwards.
        /// </summary>
        public static void SaveAccordingToExtension(BitmapSource image, string extension, ImageMetadataRequirement metadataRequirement, Stream destinaton)
        {
            // Returns null unless a 360-degree panorama is requested for a JPEG target, so every
            // other combination gets a frame without metadata.
            BitmapMetadata CreateMetadata()
            {
                BitmapMetadata metadata = null;

                if (metadataRequirement == ImageMetadataRequirement.Panorama360Degree)
                {
                    var format = FileFormat.FromExtension(extension);

                    if (format == FileFormat.Jpg)
                    {
                        // The container format passed here is the primary extension "jpg",
                        // matching the JPEG encoder chosen later; the XMP query then tags the
                        // image as an equirectangular panorama.
                        metadata = new BitmapMetadata(format.Extension);
                        metadata.SetQuery("/xmp/GPano:ProjectionType", "equirectangular");
                    }
                }

                return metadata;
            }

            void WriteFile(BitmapMetadata frameMetadata, BitmapEncoder bitmapEncoder)
            {
                var frame = BitmapFrame.Create(image, null, frameMetadata, null);
                bitmapEncoder.Frames.Add(frame);
                bitmapEncoder.Save(destinaton);
            }

            // Reduces file names and paths to their extension, e.g. "out/pano.jpg" becomes ".jpg";
            // a bare ".jpg" also contains a dot and comes back unchanged, and "jpg" is used as is.
            if (extension.Contains("."))
            {
                extension = Path.GetExtension(extension);
            }

            var metadata = CreateMetadata();
            var bitmapEncoder = GetImageEncoder(extension);
            WriteFile(metadata, bitmapEncoder);
        }

        /// <summary>
        /// Maps the extension through FileFormat, so a leading dot and letter case don't matter;
        /// formats FileFormat knows but no encoder is chosen for here (tga, exr) and unknown
        /// extensions reach the ArgumentException.
        /// </summary>
        private static BitmapEncoder GetImageEncoder(string extension)
        {
            if (extension == null)
            {
                throw new ArgumentNullException(nameof(extension));
            }

            var format = FileFormat.FromExtension(extension);

            if (format == FileFormat.Bmp)
            {
                return new BmpBitmapEncoder();
            }

            if (format == FileFormat.Tiff)
            {
                return new TiffBitmapEncoder();
            }

            if (format == FileFormat.Png)
            {
                return new PngBitmapEncoder();
            }

            if (format == FileFormat.Jpg)
            {
                return new JpegBitmapEncoder
                {
                    // Don't set this too high, otherwise the PanoExporter won't be able to load the image and fail silently!
                    QualityLevel = 100 // 1 - 100, default appears to be 75
                };
            }

            // ReSharper disable once LocalizableElement
            throw new ArgumentException("unsupported image format", nameof(extension));
        }

        /// <summary>
        /// Picks TIFF only when the average bits per channel exceed 16, the most PNG can store. The
        /// division is integer: Bgra32 gives 32 / 4 = 8 and Rgba64 gives 64 / 4 = 16, both PNG.
        /// </summary>
        public static FileFormat GetFileFormatForPixelFormat(PixelFormat pixelFormat)
        {
            var numChannels = pixelFormat.Masks.Count;
            if (pixelFormat.BitsPerPixel / numChannels > 16)
            {
                return FileFormat.Tiff;
            }

            return FileFormat.Png;
        }

        /// <summary>
        /// A 2 x 2 image at 96 DPI in 1-bit indexed format whose palette holds only transparent;
        /// the zero bytes point every pixel at palette entry 0, and a stride of 1 byte fits a
        /// 2-pixel row.
        /// </summary>
        public static BitmapSource CreateEmtpy() => BitmapSource.Create(2, 2, 96, 96, PixelFormats.Indexed1, new BitmapPalette(new List<Color> { Colors.Transparent }), new byte[] { 0, 0, 0, 0 }, 1);

        /// <summary>
        /// Decodes the whole image to read pixel size and DPI; pixels divided by DPI give inches,
        /// e.g. 960 px at 96 DPI is 10 inches, about 0.254 m.
        /// </summary>
        public static (double WidthM, double HeightM) GetPhysicalSizeInMeters(byte[] data)
        {
            var source = Load(data);
            var widthInch = source.PixelWidth / source.DpiX;
            var heightInch = source.PixelHeight / source.DpiY;

            var widthM = LengthUnitConverter.InchToMeter(widthInch);
            var heightM = LengthUnitConverter.InchToMeter(heightInch);

            return (widthM, heightM);
        }

        /// <summary>
        /// The bigger side gets scaled to 1, the smaller side keeps its ratio.
        /// </summary>
        public static (double WidthM, double HeightM) GetPhysicalSizeInMetersScaledToOneMeter(byte[] data)
        {
            var sizes = GetPhysicalSizeInMeters(data);

            // Equal sides return (1, 1) without dividing.
            if (Math.Abs(sizes.WidthM - sizes.HeightM) < double.Epsilon)
            {
                return (1, 1);
            }

            // Dividing by the longer edge maps it to 1: 0.4 m by 0.2 m gives scale 2.5 and the
            // result (1, 0.5).
            var maxEdge = Math.Max(sizes.WidthM, sizes.HeightM);
            var scale = 1 / maxEdge;

            return (sizes.WidthM * scale, sizes.HeightM * scale);
        }

        /// <summary>
        /// In case of a gif, it returns only the size of the first frame.
        /// </summary>
        public static Size GetPixelSize(string path)
        {
            // The decoder is built straight from the file stream rather than through Load, and the
            // file is closed when the method returns, so only the frame's dimensions are kept.
            using var stream = File.OpenRead(path);
            var frame = BitmapDecoder
                .Create(stream, BitmapCreateOptions.None, BitmapCacheOption.None)
                .Frames[0];

            return new Size(frame.PixelWidth, frame.PixelHeight);
        }

        public static BitmapSource ConvertToGrayScale(BitmapSource bitmapSource)
        {
            // Converts to 8-bit grayscale with no palette and an alpha threshold of 0; the result
            // is frozen like Load's output so it can cross threads.
            var gray8 = new FormatConvertedBitmap(bitmapSource, PixelFormats.Gray8, null, 0);
            gray8.Freeze();

            return gray8;
        }
    }
}
