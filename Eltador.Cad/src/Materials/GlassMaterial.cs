
namespace Eltador.Cad.Materials;

/// <summary>
/// Represents a commonly used factual glass material implementation.
/// </summary>
public sealed class GlassMaterial : Material
{
    /// <summary>
    /// Defines the amount and color of the light that reflects directly off the object.
    /// </summary>
    public required AlbedoSettings Albedo { get; set; }

    /// <summary>
    /// Defines the basic height settings.
    /// </summary>
    public HeightSettings? Height { get; set; }

    /// <summary>
    /// Defines basic reflection features.
    /// </summary>
    public required BasicReflectionSettings Reflection { get; set; }

    /// <summary>
    /// Defines basic transparency features.
    /// </summary>
    public required AlphaTransparencySettings Transparency { get; set; }
}
