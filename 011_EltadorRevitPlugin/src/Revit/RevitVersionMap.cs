/*
 * Maps each RevitVersion value to its year string. REVIT2017 and REVIT2017_1 both map to "2017".
 */
using System.Collections.Generic;

namespace Eltador.Revit.Plugin.Revit
{
    internal static class RevitVersionMap
    {
        public static readonly Dictionary<RevitVersion, string> VersionStrings = new Dictionary<RevitVersion, string> {
            [RevitVersion.REVIT2014] = "2014",
            [RevitVersion.REVIT2015] = "2015",
            [RevitVersion.REVIT2016] = "2016",
            [RevitVersion.REVIT2017] = "2017",
            [RevitVersion.REVIT2017_1] = "2017",
            [RevitVersion.REVIT2018] = "2018",
            [RevitVersion.REVIT2019] = "2019",
            [RevitVersion.REVIT2020] = "2020",
            [RevitVersion.REVIT2021] = "2021",
            [RevitVersion.REVIT2022] = "2022",
            [RevitVersion.REVIT2023] = "2023",
            [RevitVersion.REVIT2024] = "2024",
        };

        internal static string GetRevitVersionAsString(RevitVersion revitVersion)
        {
            // The dictionary indexer throws KeyNotFoundException for any value not in the map.
            return VersionStrings[revitVersion];
        }
    }
}
