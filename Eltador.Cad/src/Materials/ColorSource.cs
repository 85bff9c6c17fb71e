/*
 * Base for color sources; its internal constructor blocks subclasses outside this assembly, and
 * any dvec3 converts implicitly to ExplicitColor.
 */
#nullable disable
namespace Eltador.Cad.Materials
{
    public abstract class ColorSource
    {
        internal ColorSource() {}

        public static implicit operator ColorSource(GlmSharp.dvec3 color) =>
            new ExplicitColor { Color = color };
    }
}
