/*
 * Wind described by a required intensity and a direction angle.
 */
namespace Eltador.Cad.Materials
{
    public sealed class WindSettings
    {
        public required double Intensity { get; init; }
        public required double DirectionAngle { get; init; }
    }
}
