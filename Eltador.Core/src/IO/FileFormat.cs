/*
 * Describes image file formats by a title and dot-less extensions, and looks formats up from an
 * extension. FromExtension returns only the static instances declared here, so formats can be
 * compared by reference, e.g. format == FileFormat.Jpg.
 */
using System;
using System.Collections.Generic;

namespace Eltador.IO
{
    public class FileFormat : ObservableObject
    {
        public FileFormat(string title, params string[] extensions)
        {
            Title = title;
            Extensions = extensions;
        }

        public string Title { get; }
        public string[] Extensions { get; }
        /// <summary>
        /// The first extension is the primary one; a format created with no extensions throws here.
        /// </summary>
        public string Extension => Extensions[0];

        public static FileFormat FromExtension(string extension)
        {
            if (extension is null)
            {
                return null;
            }

            // Leading dots are removed and matching ignores case, so ".JPEG" finds Jpg; null and
            // unknown extensions return null.
            var extensionWithoutDot = extension.TrimStart('.');

            foreach (var fileFormat in AllFormats)
            {
                foreach (var fileExtension in fileFormat.Extensions)
                {
                    if (fileExtension.Equals(extensionWithoutDot, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return fileFormat;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Static property initializers run in textual order, so these must stay above the lists
        /// below, which would otherwise capture null entries.
        /// </summary>
        public static FileFormat Png { get; } = new FileFormat("Portable Network Graphics", "png");
        public static FileFormat Jpg { get; } = new FileFormat("JPEG Image", "jpg", "jpeg", "jpe");
        public static FileFormat Bmp { get; } = new FileFormat("Windows Bitmap", "bmp");
        public static FileFormat Tiff { get; } = new FileFormat("Tagged Image File", "tif", "tiff");
        public static FileFormat Tga { get; } = new FileFormat("Targa File", "tga");
        public static FileFormat Exr { get; } = new FileFormat("OpenEXR", "exr");

        public static IEnumerable<FileFormat> ScreenshotFormats { get; } = new[] { Png, Jpg, Exr, Tga };

        public static IEnumerable<FileFormat> ScreenshotFormatsSupportingAlphaChannel { get; } = new[] { Png, Exr, Tga };

        private static IEnumerable<FileFormat> AllFormats { get; } = new[] { Png, Jpg, Bmp, Tiff, Exr, Tga };
    }
}
