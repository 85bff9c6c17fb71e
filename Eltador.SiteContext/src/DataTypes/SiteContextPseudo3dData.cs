namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// A data set representing single pseudo-3d objects, so objects with defined ground geometry and a height value.
/// </summary>
public abstract class SiteContextPseudo3dData
{
    /// <summary>
    /// Unique identifier of all data of a feature.
    /// </summary>
    public abstract long Id { get; }
}
