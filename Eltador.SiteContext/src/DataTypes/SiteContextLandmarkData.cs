
namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// A data set representing a single landmark.
/// </summary>
[Serializable]
public class SiteContextLandmarkData : SiteContextPseudo3dData
{
    /// <inheritdoc cref="SiteContextPseudo3dData.Id"/>
    public override long Id => MetaData.Id;
    
    /// List of building parts.
    public IList<BuildingPart> BuildingParts { get; init; } = null!;

    /// <summary>
    /// Meta data of the data set. 
    /// </summary>
    public SiteContextLandmarkMetaData MetaData { get; init; } = null!;
}
