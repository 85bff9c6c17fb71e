namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// A material abstract base class.
/// </summary>
[Serializable]
public abstract record SiteContextMaterial
{
    /// <summary>
    /// String identifier of the material. This identifier is required to clarify the actual material type during deserialization.
    /// </summary>
    public abstract string MaterialType { get; }
}
