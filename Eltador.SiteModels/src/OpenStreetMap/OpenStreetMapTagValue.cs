/*
 * Holds common OpenStreetMap tag values, such as the yes and no answers and relation types, as
 * string constants.
 */
namespace Eltador.SiteModels.OpenStreetMap {
    public static class OpenStreetMapTagValue {
        public const string Yes = "yes";
        public const string No = "no";
        public const string Building = "building";
        public const string Multipolygon = "multipolygon";
        public const string AssociatedStreet = "associatedStreet";
    }
}
