/*
 * Cleans user-supplied paths into usable file names. Platform-invalid path characters are stripped
 * first, then the last path segment is taken, then characters invalid in file names are stripped.
 * A configured default name plus extension is used when nothing usable remains. Separate static
 * helpers remove or replace invalid file-name characters, and shorten a file name so that
 * directory plus name stays under a fixed length.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;

namespace Eltador.IO
{
    public class FilenameSanitizer
    {
        /// <summary>
        /// Both arrays come from the runtime once per process, and their contents depend on the
        /// operating system.
        /// </summary>
        private static readonly char[] InvalidFilepathChars = Path.GetInvalidPathChars();
        private static readonly char[] InvalidFilenameChars = Path.GetInvalidFileNameChars();

        private readonly string _defaultFilename;
        private readonly string _defaultExtension;

        public FilenameSanitizer() : this("file", string.Empty)
        {
        }

        public FilenameSanitizer(string defaultFilename, string defaultExtension)
        {
            _defaultFilename = defaultFilename;
            _defaultExtension = defaultExtension;
        }

        /// <summary>
        /// The sanitized file name of the path; the default name and extension when nothing is left.
        /// </summary>
        public string GetFilenameWithoutPathOrDefault(string filepath)
        {
            // Null or empty input skips sanitizing. A result that is empty or whitespace falls
            // back to the default: with the parameterless constructor, "dir/" yields an empty last
            // segment and becomes "file".
            var filename = string.IsNullOrEmpty(filepath) ? string.Empty : GetSanitizedFilenameWithoutPath(filepath);
            return string.IsNullOrWhiteSpace(filename) ? _defaultFilename + _defaultExtension : filename;
        }

        private static string RemoveInvalidChars(string str, char[] invalidChars)
        {
            // IndexOfAny screens the string first, so a string with nothing to remove is returned
            // unchanged without building a new one.
            if (str.IndexOfAny(invalidChars) >= 0)
            {
                str = new string(str.Where(x => Array.IndexOf(invalidChars, x) < 0).ToArray());
            }
            return str;
        }

        private static string ReplaceInvalidChars(string str, char[] invalidChars, char replacement)
        {
            // One StringBuilder is reused, with one Replace pass per invalid character. The length
            // never changes: "a/b" with '_' becomes "a_b".
            return invalidChars.Aggregate(new StringBuilder(str), (builder, c) => builder.Replace(c, replacement)).ToString();
        }

                
        private static string RemoveInvalidFilepathChars(string filepath)
        {
            return RemoveInvalidChars(filepath, InvalidFilepathChars);
        }

        public static string RemoveInvalidFilenameChars(string filename)
        {
            return RemoveInvalidChars(filename, InvalidFilenameChars);
        }

        public static string ReplaceInvalidFilenameChars(string filename, char replacement)
        {
            return ReplaceInvalidChars(filename, InvalidFilenameChars, replacement);
        }

        public static string GetSanitizedFilenameWithoutPath(string filepath)
        {
            // Path-invalid characters are removed before Path.GetFileName picks the last segment.
            // File-name-invalid characters are then removed from that segment alone.
            return RemoveInvalidFilenameChars(Path.GetFileName(RemoveInvalidFilepathChars(filepath)));
        }

        public static string GetTruncatedFilename(
            string directory,
            string filename)
        {
            const int maxPathSize = 230; // per Info-ZIP
            // The + 1 counts the separator between directory and file name, and reaching the limit
            // also triggers shortening. With a 200-character directory and a 40-character name
            // ending ".png", 241 ≥ 230, so maxLength = 230 − 205 = 25 and the result is 25 name
            // characters plus ".png".
            if (directory.Length + 1 + filename.Length >= maxPathSize)
            {
                var name = Path.GetFileNameWithoutExtension(filename);
                var extension = Path.GetExtension(filename);

                var maxLength = maxPathSize - (directory.Length + 1 + extension.Length);
                if (maxLength > 0)
                {
                    return name.Substring(0, maxLength) + extension;
                }

                // When the directory and extension alone use up the limit, a fixed short base name
                // keeps only the extension.
                return "tex" + extension;
            }

            return filename;
        }
    }
}
