using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// A material class for landmark surfaces.
/// </summary>
[Serializable]
public record SiteContextLandmarkMaterial : SiteContextMaterial
{
    /// <summary>
    /// String identifier of the material.
    /// </summary>
    public new const string MaterialTypeString = "SiteModelLandmarkMaterial";

    /// <inheritdoc />
    public override string MaterialType => MaterialTypeString;
}
