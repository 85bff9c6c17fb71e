/*
 * Sorts a material label into a keyword family by a case-insensitive substring search for each
 * family's keywords. GetMaterialFamily tries the families in a fixed order and returns the first
 * one that is allowed and whose keywords occur in the label. That order decides labels which
 * contain words of several families. Matches does the searching, and KeywordMap supplies the text
 * for each keyword. A null or empty label, or one without any known word, yields Undefined.
 */
namespace Eltador.Materials
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class MaterialKeywords
    {
        /// <summary>
        /// The keyword texts are lowercase, but case does not matter because Matches ignores it.
        /// Multiword entries such as "short carpet" must appear in the label with a single space,
        /// as written here. Matches skips any keyword that is missing from this map.
        /// </summary>
        private static readonly Dictionary<MaterialKeyword, string> KeywordMap = new Dictionary<MaterialKeyword, string>
        {
            { MaterialKeyword.Acryl, "acryl" },
            { MaterialKeyword.Aluminium, "aluminium" },
            { MaterialKeyword.Aluminum, "aluminum" },
            { MaterialKeyword.Carpaint, "carpaint" },
            { MaterialKeyword.Ceramic, "ceramic" },
            { MaterialKeyword.Chrome, "chrome" },
            { MaterialKeyword.Clearcoat, "clearcoat" },
            { MaterialKeyword.Cloth, "cloth" },
            { MaterialKeyword.Copper, "copper" },
            { MaterialKeyword.Emissive, "emissive" },
            { MaterialKeyword.Fabric, "fabric" },
            { MaterialKeyword.Foliage, "foliage" },
            { MaterialKeyword.Frosted, "frosted" },
            { MaterialKeyword.Glass, "glass" },
            { MaterialKeyword.Glazing, "glazing" },
            { MaterialKeyword.Grass, "grass" },
            { MaterialKeyword.Leaf, "leaf" },
            { MaterialKeyword.LongCarpet, "long carpet" },
            { MaterialKeyword.Marble, "marble" },
            { MaterialKeyword.Metal, "metal" },
            { MaterialKeyword.Mirror, "mirror" },
            { MaterialKeyword.Ocean, "ocean" },
            { MaterialKeyword.Polished, "polished" },
            { MaterialKeyword.Plastic, "plastic" },
            { MaterialKeyword.River, "river" },
            { MaterialKeyword.ShortCarpet, "short carpet" },
            { MaterialKeyword.ShortGrass, "short grass" },
            { MaterialKeyword.SolidGlass, "solid glass" },
            { MaterialKeyword.Steel, "steel" },
            { MaterialKeyword.TallGrass, "tall grass" },
            { MaterialKeyword.Vegetation, "vegetation" },
            { MaterialKeyword.Water, "water" },
            { MaterialKeyword.WildGrass, "wild grass" },
        };

        /// <summary>
        /// Holds every value of the enum, including Undefined, which no branch tests; passing this
        /// set lets any family be returned.
        /// </summary>
        private static readonly MaterialKeywordFamily[] AllSupportedFamilies = (MaterialKeywordFamily[])Enum.GetValues(typeof(MaterialKeywordFamily));

        public static MaterialKeywordFamily GetMaterialFamily(string materialLabel)
        {
            return GetMaterialFamily(materialLabel, AllSupportedFamilies);
        }

        /// <summary>
        /// supportedFamilies limits which families may be returned: a family left out is skipped
        /// and the search moves on to later families. For example, "polished metal" gives Metal
        /// when all families are allowed, but Polished when Metal is excluded. A null set throws
        /// from Contains once the label is non-empty.
        /// </summary>
        public static MaterialKeywordFamily GetMaterialFamily(
            string materialLabel,
            MaterialKeywordFamily[] supportedFamilies)
        {
            // A null label has to stop here, because Matches would throw when calling IndexOf on
            // it.
            if (string.IsNullOrEmpty(materialLabel))
            {
                return MaterialKeywordFamily.Undefined;
            }

            if (supportedFamilies.Contains(MaterialKeywordFamily.Water) &&
                Matches(materialLabel, MaterialKeyword.Water, MaterialKeyword.Ocean, MaterialKeyword.River))
            {
                return MaterialKeywordFamily.Water;
            }

            if (supportedFamilies.Contains(MaterialKeywordFamily.Grass) &&
                Matches(
                materialLabel,
                MaterialKeyword.Grass,
                MaterialKeyword.ShortGrass,
                MaterialKeyword.TallGrass,
                MaterialKeyword.WildGrass))
            {
                return MaterialKeywordFamily.Grass;
            }

            if (supportedFamilies.Contains(MaterialKeywordFamily.Foliage) &&
                Matches(materialLabel, MaterialKeyword.Vegetation, MaterialKeyword.Foliage, MaterialKeyword.Leaf))
            {
                return MaterialKeywordFamily.Foliage;
            }

            // Frosted is checked before Glass, so "solid glass" and "frosted glass" become
            // Frosted; both labels also contain "glass".
            if (supportedFamilies.Contains(MaterialKeywordFamily.Frosted) &&
                Matches(materialLabel, MaterialKeyword.Frosted, MaterialKeyword.SolidGlass))
            {
                return MaterialKeywordFamily.Frosted;
            }

            if (supportedFamilies.Contains(MaterialKeywordFamily.Glass) &&
                Matches(materialLabel, MaterialKeyword.Glass))
            {
                return MaterialKeywordFamily.Glass;
            }

            if (supportedFamilies.Contains(MaterialKeywordFamily.Glazing) &&
                Matches(materialLabel, MaterialKeyword.Glazing))
            {
                return MaterialKeywordFamily.Glazing;
            }

            // Chrome counts as Mirror rather than Metal because this branch comes first, so
            // "chrome steel" returns Mirror.
            if (supportedFamilies.Contains(MaterialKeywordFamily.Mirror) &&
                Matches(materialLabel, MaterialKeyword.Chrome, MaterialKeyword.Mirror))
            {
                return MaterialKeywordFamily.Mirror;
            }

            // Both spellings of aluminium are listed because neither text contains the other.
            if (supportedFamilies.Contains(MaterialKeywordFamily.Metal) &&
                Matches(
                materialLabel,
                MaterialKeyword.Steel,
                MaterialKeyword.Metal,
                MaterialKeyword.Copper,
                MaterialKeyword.Aluminium,
                MaterialKeyword.Aluminum))
            {
                return MaterialKeywordFamily.Metal;
            }

            if (supportedFamilies.Contains(MaterialKeywordFamily.Polished) &&
                Matches(materialLabel, MaterialKeyword.Polished, MaterialKeyword.Acryl))
            {
                return MaterialKeywordFamily.Polished;
            }

            if (supportedFamilies.Contains(MaterialKeywordFamily.Clearcoat) &&
                Matches(materialLabel, MaterialKeyword.Carpaint, MaterialKeyword.Clearcoat))
            {
                return MaterialKeywordFamily.Clearcoat;
            }

            if (supportedFamilies.Contains(MaterialKeywordFamily.Ceramic) &&
                Matches(materialLabel, MaterialKeyword.Ceramic))
            {
                return MaterialKeywordFamily.Ceramic;
            }

            if (supportedFamilies.Contains(MaterialKeywordFamily.Plastic) &&
                Matches(materialLabel, MaterialKeyword.Plastic))
            {
                return MaterialKeywordFamily.Plastic;
            }

            if (supportedFamilies.Contains(MaterialKeywordFamily.Cloth) &&
                Matches(materialLabel, MaterialKeyword.Fabric, MaterialKeyword.Cloth))
            {
                return MaterialKeywordFamily.Cloth;
            }

            if (supportedFamilies.Contains(MaterialKeywordFamily.Marble) &&
                Matches(materialLabel, MaterialKeyword.Marble))
            {
                return MaterialKeywordFamily.Marble;
            }

            if (supportedFamilies.Contains(MaterialKeywordFamily.Emissive) &&
                Matches(materialLabel, MaterialKeyword.Emissive))
            {
                return MaterialKeywordFamily.Emissive;
            }

            // Carpet needs "short carpet" or "long carpet"; a label containing only "carpet" ends
            // as Undefined.
            if (supportedFamilies.Contains(MaterialKeywordFamily.Carpet) &&
                Matches(materialLabel, MaterialKeyword.ShortCarpet, MaterialKeyword.LongCarpet))
            {
                return MaterialKeywordFamily.Carpet;
            }

            return MaterialKeywordFamily.Undefined;
        }

        /// <summary>
        /// Returns true as soon as any keyword's text occurs anywhere in the label, comparing with
        /// the invariant culture and ignoring case. Because matching is by substring, "Glassware"
        /// matches Glass and "Seagrass" matches Grass. An empty keyword list returns false, and a
        /// null label throws.
        /// </summary>
        public static bool Matches(string materialLabel, params MaterialKeyword[] keywords)
        {
            foreach (var keyword in keywords)
            {
                if (!KeywordMap.TryGetValue(keyword, out var keywordText))
                {
                    continue;
                }

                if (materialLabel.IndexOf(keywordText, StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
