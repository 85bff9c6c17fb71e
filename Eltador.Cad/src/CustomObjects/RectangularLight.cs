namespace Eltador.Cad.CustomObjects;

/// <summary>
/// A light emitted from a rectangle.
/// </summary>
public sealed record RectangularLight : Light
{
    public double LuminousPower { get; init; }
    public double Length { get; init; }
    public double Width { get; init; }
}
