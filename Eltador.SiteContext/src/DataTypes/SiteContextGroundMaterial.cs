using Newtonsoft.Json;

namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// A material class for street surfaces.
/// </summary>
[Serializable]
public record SiteContextGroundMaterial : SiteContextMaterial
{
    /// <summary>
    /// String identifier of the material.
    /// </summary>
    public new const string MaterialTypeString = "SiteModelGroundMaterial";
    
    /// <inheritdoc />
    public override string MaterialType => MaterialTypeString;
}
