/*
 * Describes the image formats this code can name, each with a display title and a list of file
 * extensions, and exposes them as shared static instances. FromExtension maps an extension back to
 * its instance by searching all six formats, while ScreenshotFormats exposes only PNG, JPG, EXR
 * and TGA.
 */
using System;
using System.Collections.Generic;

namespace MaterialConversion {
    public class ScreenshotFormat :
        FormatBase {
        private readonly string extension;
        private readonly string[] otherExtensions;

        /// <summary>
        /// The title is kept apart from the extensions; the first extension is the one Extension
        /// returns, and an empty list makes Extension throw.
        /// </summary>
        public ScreenshotFormat(
            string title,
            params string[] extensions) {
            this.extension = title;
            this.otherExtensions = extensions;
        }

        public string Title { get { return extension; } }

        public string[] Extensions { get { return otherExtensions; } }

        public string Extension { get { return Extensions[0]; } }

        private static readonly ScreenshotFormat png = new ScreenshotFormat("PNG", "png");

        private static readonly ScreenshotFormat jpg = new ScreenshotFormat("JPG", "jpg", "jpeg", EmbeddedStrings.ReadString(465));

        private static readonly ScreenshotFormat bmp = new ScreenshotFormat("BMP", "bmp");

        private static readonly ScreenshotFormat tif = new ScreenshotFormat("TIFF", "tif", "tiff");

        private static readonly ScreenshotFormat tga = new ScreenshotFormat("TGA", "tga");

        private static readonly ScreenshotFormat exr = new ScreenshotFormat("OpenEXR", "exr");

        /// <summary>
        /// Static initializers run in declaration order, so these arrays must stay below the
        /// single-format fields, or the properties would return null and the arrays would hold
        /// nulls.
        /// </summary>
        private static readonly IEnumerable<ScreenshotFormat> screenshotFormats = new[] {
            Png, Jpg, Exr, Tga,
        };

        private static readonly IEnumerable<ScreenshotFormat> allFormats = new[] {
            Png,
            Jpg,
            Bmp,
            Tiff,
            Exr,
            Tga,
        };

        public static ScreenshotFormat Png { get { return png; } }

        public static ScreenshotFormat Jpg { get { return jpg; } }

        public static ScreenshotFormat Bmp { get { return bmp; } }

        public static ScreenshotFormat Tiff { get { return tif; } }

        public static ScreenshotFormat Tga { get { return tga; } }

        public static ScreenshotFormat Exr { get { return exr; } }

        public static IEnumerable<ScreenshotFormat> ScreenshotFormats { get { return screenshotFormats; } }

        private static IEnumerable<ScreenshotFormat> AllFormats { get { return allFormats; } }

        /// <summary>
        /// Leading dots are stripped and case is ignored, so ".JPEG" finds Jpg through its "jpeg"
        /// entry; the first match wins, and null input or no match returns null.
        /// </summary>
        public static ScreenshotFormat FromExtension(string imageExtension) {
            if(imageExtension == null)
                return null;

            string extension = imageExtension.TrimStart('.');
            foreach(var format in AllFormats)
                foreach(var e in format.Extensions)
                    if(e.Equals(extension, StringComparison.InvariantCultureIgnoreCase))
                        return format;

            return null;
        }
    }
}
