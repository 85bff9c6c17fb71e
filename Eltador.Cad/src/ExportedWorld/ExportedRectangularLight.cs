namespace Eltador.Cad.ExportedWorld;

/// <summary>
/// A light emitted from a rectangle.
/// </summary>
public sealed record ExportedRectangularLight : ExportedLight
{
    public double Length { get; init; }
    public double Width { get; init; }
}
