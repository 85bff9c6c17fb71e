using GlmSharp;

namespace Eltador.Cad.ExportedWorld;

/// <summary>
/// A light source. This plain form shines equally in all directions from a point; the derived
/// records describe other shapes and distributions.
/// </summary>
public record ExportedLight : ExportedModelContent
{
    /// <summary>
    /// Gets the colour of the light; null when the light takes the colour of its material.
    /// </summary>
    public dvec3? Color { get; init; }

    /// <summary>
    /// Gets the luminous intensity of the light, in candela.
    /// </summary>
    public double Intensity { get; init; }
}
