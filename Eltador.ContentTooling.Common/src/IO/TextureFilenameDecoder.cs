/*
 * Rewrites texture file names by replacing the listed accented letters with plain ASCII spellings
 * and the URL-encoded space with a real space, and reports whether any rewriting was needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.ContentTooling.Common.IO
{
    public static class TextureFilenameDecoder
    {
        private static readonly Dictionary<string, string> FilenameMap = new Dictionary<string, string>
        {
            { "ä", "ae" },
            { "ö", "oe" },
            { "ü", "ue" },
            { "ß", "ss" },
            { "Ä", "Ae" },
            { "Ö", "Oe" },
            { "Ü", "Ue" },
            { "é", "e" },
            { "è", "e" },
            { "ê", "e" },
            { "ë", "e" },
            { "É", "E" },
            { "È", "E" },
            { "Ë", "E" },
            { "â", "a" }
        };

        private static readonly (string Encoded, string Decoded) SpaceMap = ("%20", " ");

        public static bool TryDecodeFilename(string filename, out string decodedFilename)
        {
            // Replacement happens only when a mapped letter or %20 occurs; for example
            // "Bäume%20A.png" becomes "Baeume A.png". Otherwise the out value is null and false is
            // returned, so callers keep their own name.
            if (FilenameMap.Keys.Any(filename.Contains) || filename.Contains(SpaceMap.Encoded))
            {
                foreach (var kvP in FilenameMap) filename = filename.Replace(kvP.Key, kvP.Value);
                decodedFilename = filename.Replace(SpaceMap.Encoded, SpaceMap.Decoded);
                return true;
            }
            decodedFilename = null;
            return false;
        }
    }
}
