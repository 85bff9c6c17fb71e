namespace Eltador.Cad.ExportedWorld;

/// <summary>
/// A light shining in a cone; the beam angle is in radians.
/// </summary>
public sealed record ExportedSpotLight : ExportedLight
{
    public double BeamAngle { get; init; }
}
