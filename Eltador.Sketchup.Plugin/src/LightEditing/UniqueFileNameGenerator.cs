/*
 * Hands out file names this instance has not returned before, remembering each one in a set until
 * Clear is called. The plain name is tried first, then numbered variants with indexes 0 to 999,
 * and finally a GUID-based name that is not recorded.
 */
using System;
using System.Collections.Generic;

namespace LightEditing
{
    public class UniqueFileNameGenerator
    {
        private const int MaxAttempts = 1000;

        /// <summary>
        /// Uses the default case-sensitive comparison, so names that differ only in letter case
        /// count as distinct.
        /// </summary>
        private readonly HashSet<string> usedNames = new HashSet<string>();

        public string GenerateUniqueName(string fileName, string extension)
        {
            string candidate = fileName + extension;
            if (usedNames.Add(candidate))
            {
                return candidate;
            }

            // For example, a second request for the same base name and extension gets the numbered
            // form with index 0, and a third gets index 1.
            for (int index = 0; index < MaxAttempts; ++index)
            {
                string numberedName = string.Format(StringTable.GetString2(9578), fileName, index, extension);
                if (usedNames.Add(numberedName))
                {
                    return numberedName;
                }
            }

            return Guid.NewGuid().ToString(StringTable.GetString2(9599)) + extension;
        }

        public void Clear()
        {
            usedNames.Clear();
        }
    }
}
