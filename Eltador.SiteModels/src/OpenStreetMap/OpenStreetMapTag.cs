/*
 * Collects OpenStreetMap tag keys as string constants so every reader of tag data uses one
 * spelling. Because they are const, each value is copied into calling assemblies at compile time,
 * so a changed value only takes effect once those callers are rebuilt.
 */
namespace Eltador.SiteModels.OpenStreetMap {
    public static class OpenStreetMapTag {
        public const string AdminLevel = "admin_level";
        public const string Amenity = "amenity";
        public const string Area = "area";
        public const string ArtworkType = "artwork_type";
        public const string Building = "building";
        /// <summary>
        /// Keys such as those in the building: and roof: groups are single keys, and the colon is
        /// part of the key string itself.
        /// </summary>
        public const string BuildingLevels = "building:levels";
        public const string BuildingMaterial = "building:material";
        public const string BuildingMinimumLevel = "building:min_level";
        public const string BuildingPart = "building:part";
        /// <summary>
        /// The addr: keys hold address parts, and the constant names leave out the prefix, so City
        /// stands for addr:city and Street for addr:street.
        /// </summary>
        public const string City = "addr:city";
        public const string Country = "addr:country";
        public const string Fountain = "fountain";
        public const string DefaultLanguage = "default_language";
        public const string Height = "height";
        public const string Highway = "highway";
        public const string Historic = "historic";
        public const string HouseNumber = "addr:housenumber";
        public const string Indoor = "indoor";
        public const string Lanes = "lanes";
        public const string Level = "level";
        /// <summary>
        /// MinimumHeight and BuildingMinimumLevel give where a part starts above ground, as
        /// counterparts of Height and BuildingLevels.
        /// </summary>
        public const string MinimumHeight = "min_height";
        public const string Memorial = "memorial";
        public const string Name = "name";
        public const string OneWay = "oneway";
        public const string Parking = "parking";
        public const string PostCode = "addr:postcode";
        public const string RoofHeight = "roof:height";
        public const string RoofLevels = "roof:levels";
        public const string RoofMaterial = "roof:material";
        public const string RoofShape = "roof:shape";
        public const string Service = "service";
        public const string Street = "addr:street";
        public const string Subway = "subway";
        public const string Surface = "surface";
        public const string Type = "type";
        public const string Tunnel = "tunnel";
        public const string Width = "width";
    }
}
