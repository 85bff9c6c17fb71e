/*
 * Perspective camera with a required position and quaternion orientation; field of view and aspect
 * ratio may be null, and two-point perspective defaults to false.
 */
namespace Eltador.Cad.Views
{
    public sealed class PerspectiveCamera : Camera
    {
        public required GlmSharp.dvec3 Position { get; init; }
        public required GlmSharp.dquat Orientation { get; init; }
        public FieldOfView? FieldOfView { get; init; }
        public bool IsTwoPointPerspective { get; init; }
        public double? AspectRatio { get; init; }
    }
}
