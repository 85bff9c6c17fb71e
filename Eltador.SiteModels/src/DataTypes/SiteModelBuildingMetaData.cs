/*
 * Value-equality record holding a building's address fields, its name, per-culture name
 * translations and building type, and tagged with a fixed metadata type string.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Eltador.SiteModels.DataTypes
{
    [Serializable]
    public record SiteModelBuildingMetaData : SiteModelMetaData, IEquatable<SiteModelBuildingMetaData>
    {
        /// <summary>
        /// MetaDataType returns this string, so building metadata carries its own tag apart from
        /// other metadata subtypes such as elevation.
        /// </summary>
        public const string MetaDataTypeString = "SiteModelBuildingMetaData";

        private readonly string city_;
        private readonly string country_;
        private readonly string houseNumber_;
        private readonly string postCode_;
        private readonly string street_;

        private readonly string name_;
        /// <summary>
        /// SequenceEqualsDictionary lets the record's generated equality compare translations by
        /// content, so two records with the same culture-to-name pairs are equal even when they
        /// hold separate dictionary objects.
        /// </summary>
        private readonly SequenceEqualsDictionary<CultureInfo, string> nameTranslations_;

        private readonly BuildingType buildingType_;

        public SiteModelBuildingMetaData()
        {
        }

        /// <summary>
        /// The override returns the constant, so every instance reports the same tag whatever its
        /// other values.
        /// </summary>
        public override string MetaDataType => MetaDataTypeString;

        public string City { get => city_; init => city_ = value; }
        public string Country { get => country_; init => country_ = value; }
        public string HouseNumber { get => houseNumber_; init => houseNumber_ = value; }
        public string PostCode { get => postCode_; init => postCode_ = value; }
        public string Street { get => street_; init => street_ = value; }
        public string Name { get => name_; init => name_ = value; }
        public SequenceEqualsDictionary<CultureInfo, string> NameTranslations { get => nameTranslations_; init => nameTranslations_ = value; }

        /// <summary>
        /// StringEnumConverter writes the building type as its member name rather than as its
        /// numeric value.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public BuildingType BuildingType { get => buildingType_; init => buildingType_ = value; }
    }
}
