/*
 * Holds an element placement as position, rotation angle, per-axis scale and a mirror flag, and
 * converts it explicitly to and from the host API's transform type of the same name.
 */
using GlmSharp;

namespace Eltador.Archicad.Plugin.RenderingSync.Geometry
{
    public record ArchicadTransform(dvec3 Position, double Angle, dvec3 ScalingFactor, bool IsMirrored)
    {
        public static explicit operator ArchicadApi.ArchicadTransform(ArchicadTransform transform) => new ArchicadApi.ArchicadTransform(transform.Position, transform.Angle, transform.ScalingFactor, transform.IsMirrored);

        public static explicit operator ArchicadTransform(ArchicadApi.ArchicadTransform transform) => new ArchicadTransform(transform.Position, transform.Angle, transform.ScalingFactor, (bool)transform.Reflected);
    }
}
