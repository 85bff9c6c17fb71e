/*
 * Orthographic camera defined by a position, a quaternion orientation and a four-component ortho
 * window, all of them required.
 */
#nullable disable

namespace Eltador.Cad.Views
{
    public sealed class OrthogonalCamera : Camera
    {
        public required GlmSharp.dvec3 Position { get; init; }
        public required GlmSharp.dquat Orientation { get; init; }
        public required GlmSharp.dvec4 OrthoWindow { get; init; }
    }
}
