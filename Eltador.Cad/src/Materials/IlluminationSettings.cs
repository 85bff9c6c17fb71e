/*
 * Self-illumination described by a required strength and an explicit color.
 */
namespace Eltador.Cad.Materials
{
    public sealed class IlluminationSettings
    {
        public required double Strength { get; init; }
        public required ExplicitColor Color { get; init; }
    }
}
