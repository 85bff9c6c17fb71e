using System;
using System.Collections.Generic;
using System.Globalization;

namespace Eltador.Helper
{
    /// <summary>
    /// Builds free names by adding an index after a separator: "Name", "Name_1", "Name_2", ...
    /// </summary>
    public static class NameHelper
    {
        /// <summary>
        /// The name without a trailing separator and number ("Name_3" gives "Name").
        /// </summary>
        public static string GetBaseName(string name, string separator)
        {
            var index = name.LastIndexOf(separator, StringComparison.Ordinal);
            if (index <= 0 || index + separator.Length == name.Length)
            {
                return name;
            }

            var suffix = name.Substring(index + separator.Length);
            return uint.TryParse(suffix, NumberStyles.None, CultureInfo.InvariantCulture, out _) ? name.Substring(0, index) : name;
        }

        /// <summary>
        /// The base name itself when the collection does not hold it, else the first indexed name
        /// that it does not hold.
        /// </summary>
        public static string GetNextValidIndexName(ISet<string> existingNames, string baseName, string separator)
        {
            return GenerateUniqueName(baseName, name => !existingNames.Contains(name), separator);
        }

        /// <summary>
        /// The name itself when isValid accepts it, else the first indexed name that it accepts.
        /// </summary>
        public static string GenerateUniqueName(string name, Func<string, bool> isValid, string separator)
        {
            if (isValid(name))
            {
                return name;
            }

            for (var index = 1; ; index++)
            {
                var candidate = name + separator + index.ToString(CultureInfo.InvariantCulture);
                if (isValid(candidate))
                {
                    return candidate;
                }
            }
        }
    }
}
