namespace Eltador.Cad.CustomObjects;

/// <summary>
/// A light shining in all directions from a sphere.
/// </summary>
public sealed record SphericalLight : Light
{
    public double LuminousIntensity { get; init; }
    public double LightSourceRadius { get; init; }
}
