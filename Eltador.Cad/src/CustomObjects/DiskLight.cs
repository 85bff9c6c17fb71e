namespace Eltador.Cad.CustomObjects;

/// <summary>
/// A light emitted from a disk.
/// </summary>
public sealed record DiskLight : Light
{
    public double LuminousPower { get; init; }
    public double LightSourceRadius { get; init; }
}
