/*
 * Filters site context metadata down to the items a visibility setting hides. Both methods switch
 * on the metadata subtype and build a lookup key that pairs the item's Id with its category.
 * GetHiddenItems combines global, per-category, per-street-group and per-element rules.
 * GetExplicitlyHiddenItems checks only the per-element set.
 */
using Eltador.SiteContext.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.SiteContext {
    /// <summary>Evaluates the visibility of site context metadata.</summary>
    public static class SiteContextVisibilityEvaluator {
        /// <summary>
        /// Gets items that are hidden based on element type and properties.
        /// </summary>
        public static IEnumerable<SiteContextMetaData> GetHiddenItems(IEnumerable<SiteContextMetaData> metaData, SiteContextVisibility visibility) {
            // With everything hidden, the input sequence is returned as given, without filtering
            // or copying, so items of unrecognised subtypes are included here too.
            if (visibility.IsEverythingHidden) {
                return metaData;
            }

            // A building is hidden if any of four rules matches: all buildings are hidden, it has
            // no street while unknown buildings are hidden, its street is a hidden group, or it is
            // listed individually. Elevation items have no category flag, so only the per-element
            // entry hides them. Unrecognised subtypes are never hidden.
            return metaData.Where(m => m switch {
                SiteContextBuildingMetaData b
                    => visibility.AreBuildingsHidden
                    || (visibility.AreUnknownBuildingsHidden && string.IsNullOrEmpty(b.Street))
                    || visibility.HiddenBuildingGroups.Contains(b.Street)
                    || visibility.HiddenElements.Contains(new(b.Id, SiteContextMetaDataType.Buildings)),

                SiteContextStreetMetaData s => visibility.AreStreetsHidden || visibility.HiddenElements.Contains(new(s.Id, SiteContextMetaDataType.Streets)),

                SiteContextLandmarkMetaData l => visibility.AreLandmarksHidden || visibility.HiddenElements.Contains(new(l.Id, SiteContextMetaDataType.Landmarks)),

                SiteContextElevationMetaData e => visibility.HiddenElements.Contains(new(e.Id, SiteContextMetaDataType.Topography)),

                _ => false
            }).ToList();
        }

        /// <summary>
        /// Gets items that are explicitly hidden, i.e. excluding items that are hidden based on type or group settings.
        /// </summary>
        public static IEnumerable<SiteContextMetaData> GetExplicitlyHiddenItems(IEnumerable<SiteContextMetaData> metaData, SiteContextVisibility visibility) {
            // Category flags and IsEverythingHidden are ignored, so a street hidden only through
            // AreStreetsHidden is not returned here.
            return metaData.Where(m => m switch {
                SiteContextBuildingMetaData b => visibility.HiddenElements.Contains(new(b.Id, SiteContextMetaDataType.Buildings)),

                SiteContextStreetMetaData s => visibility.HiddenElements.Contains(new(s.Id, SiteContextMetaDataType.Streets)),

                SiteContextLandmarkMetaData l => visibility.HiddenElements.Contains(new(l.Id, SiteContextMetaDataType.Landmarks)),

                SiteContextElevationMetaData e => visibility.HiddenElements.Contains(new(e.Id, SiteContextMetaDataType.Topography)),

                _ => false
            }).ToList();
        }
    }
}
