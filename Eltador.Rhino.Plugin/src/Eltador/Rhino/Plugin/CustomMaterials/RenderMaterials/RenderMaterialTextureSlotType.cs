namespace Eltador.Rhino.Plugin.CustomMaterials.RenderMaterials;

/// <summary>
/// Possible render material texture slot types
/// </summary>
public enum RenderMaterialTextureSlotType
{
    /// <summary>
    /// Values run from 0 in order; reordering or inserting renumbers them.
    /// </summary>
    Diffuse,
    Transparency,
    Bump,
    Roughness,
}
