namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// Meta data of a ground mesh.
/// </summary>
[Serializable]
public record SiteContextElevationMetaData : SiteContextMetaData
{
    /// <summary>
    /// String identifier of the meta data.
    /// </summary>
    public new const string MetaDataTypeString = "SiteModelElevationMetaData";

    /// <summary>
    /// Default mesh metadata.
    /// </summary>
    public static SiteContextElevationMetaData Default { get; } = new();
    
    /// <inheritdoc />
    public override string MetaDataType => MetaDataTypeString;

    /// <summary>
    /// Private so that callers use the shared Default instance; every instance built here carries
    /// the same fixed Id.
    /// </summary>
    private SiteContextElevationMetaData()
    {
        Id = 1000;
    }
}
