/*
 * Converts a Revit Transform to a GlmSharp 4x4 matrix, one group of four values per basis vector
 * and the origin, with 0 or 1 as the homogeneous entry.
 */
using Autodesk.Revit.DB;
using GlmSharp;

namespace Eltador.Revit.Plugin.RenderingSync.Geometry
{
    public static class TransformExtensions
    {
        public static dmat4 ToGlm(this Transform t) => new(
            t.BasisX.X, t.BasisX.Y, t.BasisX.Z, 0,
            t.BasisY.X, t.BasisY.Y, t.BasisY.Z, 0,
            t.BasisZ.X, t.BasisZ.Y, t.BasisZ.Z, 0,
            t.Origin.X, t.Origin.Y, t.Origin.Z, 1
        );
    }
}
