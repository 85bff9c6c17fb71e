using Newtonsoft.Json;

namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// A material class for hidden ground surfaces which extend below actual ground surfaces.
/// </summary>
[Serializable]
public record SiteContextHiddenGroundMaterial : SiteContextMaterial
{
    /// <summary>
    /// String identifier of the material.
    /// </summary>
    public new const string MaterialTypeString = "SiteModelHiddenGroundMaterial";
    
    /// <inheritdoc />
    public override string MaterialType => MaterialTypeString;
}
