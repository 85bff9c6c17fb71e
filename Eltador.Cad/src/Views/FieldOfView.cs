/*
 * Field of view given by an angle and the orientation it applies to.
 */
namespace Eltador.Cad.Views
{
    public sealed class FieldOfView
    {
        public required double Angle { get; init; }
        public required FieldOfViewOrientation Orientation { get; init; }
    }
}
