using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// Meta data of a landmark.
/// </summary>
[Serializable]
public record SiteContextLandmarkMetaData : SiteContextMetaData
{
    /// <summary>
    /// String identifier of the meta data.
    /// </summary>
    public new const string MetaDataTypeString = "SiteModelLandmarkMetaData";
    
    /// <inheritdoc />
    public override string MetaDataType => MetaDataTypeString;

    /// <summary>
    /// Name of the landmark.
    /// </summary>
    public string? Name { get; init; }

    /// <summary>
    /// Landmark name translations.
    /// </summary>
    public SequenceEqualsDictionary<CultureInfo, string>? NameTranslations { get; init; }
    
    /// <summary>
    /// Landmark type.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public LandmarkType LandmarkType { get; init; }
}
