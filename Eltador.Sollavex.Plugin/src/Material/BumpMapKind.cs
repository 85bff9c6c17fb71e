namespace Eltador.Sollavex.Plugin.Material;

/// <summary>
/// Describes what a bump map image is for.
/// </summary>
public enum BumpMapKind
{
    /// <summary>
    /// The kind of bump map is unknown or undefined.
    /// </summary>
    Undefined = 0,

    /// <summary>
    /// Specifies a bump map to create the illusion of a bumpy and irregular surface.
    /// </summary>
    Bump = 1,

    /// <summary>
    /// Specifies a normal map that defines surface details through repeating colors.
    /// Behaves very similar to bump maps.
    /// </summary>
    Normal = 2,

    /// <summary>
    /// Specifies a displacement map that changes the geometry of the surface.
    /// </summary>
    Displacement = 3
}
