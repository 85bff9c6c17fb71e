namespace Eltador.Cad.ExportedWorld;

/// <summary>
/// A light along a line segment of the given length.
/// </summary>
public sealed record ExportedLinearLight : ExportedLight
{
    public double Length { get; init; }
}
