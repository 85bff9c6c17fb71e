using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.AssetEditing.Common.IO
{
    public static class TextureFilenameDecoder
    {
        /// <summary>
        /// Keys are matched in the filename and replaced by their values. Matching runs in
        /// dictionary enumeration order, so a value produced by one entry can be matched by a later
        /// key.
        /// </summary>
        private static readonly Dictionary<string, string> FilenameDecodeMapping = new Dictionary<string, string>
        {
            { @"\\", @"\" }, // backslash
            { @"\;", ";" }, // semicolon
            { @"\/", @"/" }, // forward slash
            { @"\:", ":" }, // colon
            { @"\*", @"*" }, // asterisk
            { @"\?", @"?" }, // question mark
            { "\\\"", "\"" }, // straight quote
            { @"\'", @"'" }, // apostrophe
            { @"\<", @"<" }, // left angled bracket
            { @"\>", @">" }, // right angled bracket
            { @"\|", @"|" }, // vertical bar
            { @"\ ", " " }, // space
            { @"\%", @"%" }, // percent
            { @"\(", @"(" }, // parenthesis open
            { @"\)", @")" } // parenthesis close
        };

        /// <summary>
        /// Applied after all dictionary replacements, so its result is not run through the mapping
        /// again.
        /// </summary>
        private static readonly (string source, string target) FilenameDecodeMappingLast = (@"~+~" , "_");

        /// <summary>
        /// Tries to decode the file name of a texture after the import process.
        /// </summary>
        /// <param name="filename">The file name.</param>
        /// <param name="decodedFilename">The output for the decoded filename. Is null, if no match or not decodable.</param>
        /// <returns>True if decoded to a different value, otherwise false.</returns>
        public static bool TryDecodeFilename(string filename, out string decodedFilename)
        {
            // Returns true whenever any key or the final token appears, even if the replacements
            // leave the name unchanged.
            if (FilenameDecodeMapping.Keys.Any(filename.Contains) || filename.Contains(FilenameDecodeMappingLast.source))
            {
                FilenameDecodeMapping.ForEach(pair => { filename = filename.Replace(pair.Key, pair.Value); });
                decodedFilename = filename.Replace(FilenameDecodeMappingLast.source, FilenameDecodeMappingLast.target);
                return true;
            }

            decodedFilename = null;
            return false;
        }
    }
}
