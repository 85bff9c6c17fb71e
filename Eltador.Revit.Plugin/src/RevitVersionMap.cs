/*
 * Maps each RevitVersion value to its release year as text. REVIT2017 and REVIT2017_1 both give
 * "2017", so a year string cannot be mapped back to a single enum value. The assembly attribute
 * suppresses the analyzer rule on labels for the whole assembly.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

[assembly: SuppressMessage("Info Code Smell", "S1119:Labels should not be used", Justification = "Switch NTA2 - statement is needed.")]
namespace Eltador.Revit.Plugin
{
    internal static class RevitVersionMap
    {
        #region Variables

        public static readonly Dictionary<RevitVersion, string> VersionStrings = new Dictionary<RevitVersion, string>
        {
            { RevitVersion.REVIT2014, "2014" },
            { RevitVersion.REVIT2015, "2015" },
            { RevitVersion.REVIT2016, "2016" },
            { RevitVersion.REVIT2017, "2017" },
            { RevitVersion.REVIT2017_1, "2017" },
            { RevitVersion.REVIT2018, "2018" },
            { RevitVersion.REVIT2019, "2019" },
            { RevitVersion.REVIT2020, "2020" },
            { RevitVersion.REVIT2021, "2021" },
            { RevitVersion.REVIT2022, "2022" },
            { RevitVersion.REVIT2023, "2023" },
            { RevitVersion.REVIT2024, "2024" },
            { RevitVersion.REVIT2025, "2025" },
            { RevitVersion.REVIT2026, "2026" },
        };

        #endregion

        /// <summary>
        /// Converts the revit version enum to a string
        /// </summary>
        /// <param name="revitVersion">A revit version enum value</param>
        /// <returns>The revit version number matching the specified revit version</returns>
        internal static string GetRevitVersionAsString(RevitVersion revitVersion)
        {
            // The dictionary indexer throws KeyNotFoundException for any RevitVersion value that
            // has no entry in VersionStrings.
            return VersionStrings[revitVersion];
        }
    }
}
