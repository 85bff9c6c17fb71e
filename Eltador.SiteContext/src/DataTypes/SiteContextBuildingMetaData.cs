using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// Meta data of a building.
/// </summary>
[Serializable]
public record SiteContextBuildingMetaData : SiteContextMetaData
{
    /// <summary>
    /// String identifier of the meta data.
    /// </summary>
    public new const string MetaDataTypeString = "SiteModelBuildingMetaData";
    
    /// <inheritdoc />
    public override string MetaDataType => MetaDataTypeString;

    /// <summary>
    /// Name of the city.
    /// </summary>
    public string? City { get; init; }

    /// <summary>
    /// Country name.
    /// </summary>
    public string? Country { get; init; }

    /// <summary>
    /// House number.
    /// </summary>
    public string? HouseNumber { get; init; }

    /// <summary>
    /// Postal code.
    /// </summary>
    public string? PostCode { get; init; }

    /// <summary>
    /// Street name.
    /// </summary>
    public string? Street { get; init; }

    /// <summary>
    /// Name of the building.
    /// </summary>
    public string? Name { get; init; }

    /// <summary>
    /// Building name translations.
    /// </summary>
    public SequenceEqualsDictionary<CultureInfo, string>? NameTranslations { get; init; }
    
    /// <summary>
    /// Building type.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public BuildingType BuildingType { get; init; }
}
