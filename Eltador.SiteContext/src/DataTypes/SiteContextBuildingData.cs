using System.Diagnostics.CodeAnalysis;

namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// Site Context 3D building data based on pseudo 3D data.
/// </summary>
/// <seealso cref="SiteContextPseudo3dData" />
[Serializable]
public class SiteContextBuildingData : SiteContextPseudo3dData
{
    /// <summary>
    /// Gets source id of site context data.
    /// </summary>
    public override long Id => MetaData.Id;

    /// <summary>
    /// Gets the building parts that make up the <see cref="SiteContextBuildingData"/>.
    /// </summary>
    public IList<BuildingPart> BuildingParts { get; init; }

    /// <summary>
    /// Gets info about the building's area.
    /// </summary>
    public SiteContextBuildingMetaData MetaData { get; init; }
}
