using System.Globalization;
using System.IO;
using Eltador.IO;

namespace Eltador.Screenshot
{
    /// <summary>
    /// Builds capture file paths. A pattern carries a "{view}" marker that is later swapped for the
    /// view name, with a numeric suffix added if that name is already taken.
    /// </summary>
    public static class RenderImageFileHelper
    {
        /// <summary>
        /// The check is inclusive: a 259-character path passes and a 260-character one fails.
        /// </summary>
        private const uint WindowsMaxFilenameLength = 259;
        /// <summary>
        /// GetFilePattern places this marker in the file name, and GetFileName replaces it.
        /// </summary>
        private const string ViewNumberMarker = "{view}";

        public static string GetFilePattern(string folderName, string extension)
        {
            // A null or empty extension falls back to PNG.
            if (string.IsNullOrEmpty(extension))
            {
                extension = FileFormat.Png.Extension;
            }

            // The extension is expected without a leading dot because the dot is added here. For
            // folder "C:\Out" and "jpg" the result is "C:\Out\Eltador_<timestamp>_{view}.jpg".
            return Path.Combine(folderName, $"Eltador_{GetCurrentTimestamp()}_{ViewNumberMarker}.{extension}");
        }

        private static string GetCurrentTimestamp()
        {
            // The invariant culture keeps this format the same under every user locale. Dashes are
            // used because colons are not allowed in Windows file names. With one-second
            // resolution, two patterns made in the same second are identical, so name clashes are
            // left to GetFileName.
            return System.DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture);
        }

        public static string GetFileName(string name, string filePattern)
        {
            // Characters not allowed in file names become '_' so the result can be used as a path
            // segment.
            var sanitizedName = FilenameSanitizer.ReplaceInvalidFilenameChars(name, '_');

            // Make sure no other file has this name - rename if necessary
            var counter = 0;
            // The first candidate has no suffix. After that the suffix starts at 0: if "Door"
            // exists, "Door_0" is tried, then "Door_1", and so on until no file has that name.
            while (File.Exists(filePattern.Replace(ViewNumberMarker, sanitizedName)))
            {
                // The suffix is always added to the sanitized original name, never to the previous
                // candidate, so suffixes do not pile up.
                sanitizedName = string.Format("{0}_{1}", FilenameSanitizer.ReplaceInvalidFilenameChars(name, '_'), counter);
                counter++;
            }

            return filePattern.Replace(ViewNumberMarker, sanitizedName);
        }

        /// <summary>
        /// Checks whether the render target destination filename is still within Windows range of 259 characters
        /// </summary>
        public static bool FileNameHasValidLength(string fileName)
        {
            // Checks the whole string passed in, so pass the full path to check the full path.
            return fileName.Length <= WindowsMaxFilenameLength;
        }
    }
}
