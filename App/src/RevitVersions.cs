/*
 * Maps each listed Revit release to a display name loaded from EmbeddedStrings.
 */
using System.Collections.Generic;

namespace App
{
    static class RevitVersions
    {
        /// <summary>
        /// REVIT2017 and REVIT2017_1 share one string id and so get the same name.
        /// </summary>
        public static readonly Dictionary<RevitRelease, string> VersionNames = new Dictionary<RevitRelease, string>
        {
            { RevitRelease.REVIT2014, EmbeddedStrings.GetString(13117) },
            { RevitRelease.REVIT2015, EmbeddedStrings.GetString(743) },
            { RevitRelease.REVIT2016, EmbeddedStrings.GetString(752) },
            { RevitRelease.REVIT2017, EmbeddedStrings.GetString(761) },
            { RevitRelease.REVIT2017_1, EmbeddedStrings.GetString(761) },
            { RevitRelease.REVIT2018, EmbeddedStrings.GetString(770) },
            { RevitRelease.REVIT2019, EmbeddedStrings.GetString(779) },
        };
        /// <summary>
        /// The indexer throws KeyNotFoundException for a release not in VersionNames.
        /// </summary>
        internal static string GetVersionName(RevitRelease revitVersion)
        {
            return VersionNames[revitVersion];
        }
    }
}
