/*
 * Extension methods map a BitmapEncoding value to its file extension and MIME type, and parse an
 * extension back into an encoding. Each extension that ToFileExtension produces parses back to the
 * same encoding.
 */
using System;

namespace Eltador.Cad.Materials
{
    public static class BitmapEncodingHelper 
    {
        /// <summary>
        /// Unknown enum values throw ArgumentOutOfRangeException rather than returning a default.
        /// </summary>
        public static string ToFileExtension(this BitmapEncoding encoding) => encoding switch
        {
            BitmapEncoding.JPG => ".jpg",
            BitmapEncoding.PNG => ".png",
            BitmapEncoding.BMP => ".bmp",
            BitmapEncoding.GIF => ".gif",
            BitmapEncoding.TIF => ".tif",
            _ => throw new ArgumentOutOfRangeException(nameof(encoding), encoding, null)
        };

        public static string ToMimeType(this BitmapEncoding encoding) => encoding switch
        {
            BitmapEncoding.JPG => "image/jpeg",
            BitmapEncoding.PNG => "image/png",
            BitmapEncoding.BMP => "image/bmp",
            BitmapEncoding.GIF => "image/gif",
            BitmapEncoding.TIF => "image/tiff",
            _ => throw new ArgumentOutOfRangeException(nameof(encoding), encoding, null)
        };

        public static bool TryGetFromFileExtension(string extension, out BitmapEncoding encoding)
        {
            // TrimStart removes every leading dot and ToUpper ignores case, so ".jpeg", "jpeg" and
            // "..JPEG" all match the JPG case.
            switch(extension.TrimStart('.').ToUpper())
            {
                case "JPG": case "JPE": case "JIF": case "JFI": case "JPEG": case "JFIF":
                    encoding = BitmapEncoding.JPG;
                    return true;
                
                case "PNG":
                    encoding = BitmapEncoding.PNG;
                    return true;
                
                case "BMP":
                    encoding = BitmapEncoding.BMP;
                    return true;
                
                case "GIF":
                    encoding = BitmapEncoding.GIF;
                    return true;
                
                case "TIF": case "TIFF":
                    encoding = BitmapEncoding.TIF;
                    return true;
            }

            // On failure the out value is still set to JPG, so callers must check the return value
            // before using it.
            encoding = BitmapEncoding.JPG;
            return false;
        }

        /// <summary>
        /// Throwing form of TryGetFromFileExtension; unrecognised extensions raise
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static BitmapEncoding FromFileExtension(string extension)
        {
            if (TryGetFromFileExtension(extension, out var encoding))
                return encoding;

            throw new ArgumentOutOfRangeException(nameof(extension), extension, null);
        }
    }
}
