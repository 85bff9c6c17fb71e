namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// 3d metadata abstract base class for building and landmark metadata.
/// </summary>
[Serializable]
public abstract record SiteContextMetaData
{
    /// <summary>
    /// Unique identifier of the meta data, for example, the Openstreetmap way or relation identifier.
    /// </summary>
    public long Id { get; init; }

    /// <summary>
    /// String identifier of the meta data. This identifier is required to clarify the actual metadata type during deserialization.
    /// </summary>
    public abstract string MetaDataType { get; }
}
