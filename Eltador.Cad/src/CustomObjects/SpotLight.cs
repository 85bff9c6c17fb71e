namespace Eltador.Cad.CustomObjects;

/// <summary>
/// A light shining in a cone; the beam angle is in radians.
/// </summary>
public sealed record SpotLight : Light
{
    public double LuminousIntensity { get; init; }
    public double BeamAngle { get; init; }
}
