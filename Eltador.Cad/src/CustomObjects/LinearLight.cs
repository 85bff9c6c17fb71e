namespace Eltador.Cad.CustomObjects;

/// <summary>
/// A light along a line segment.
/// </summary>
public sealed record LinearLight : Light
{
    public double LuminousIntensity { get; init; }
    public double Length { get; init; }
}
