/*
 * Converts a Revit Transform into a 4x4 double matrix: the three basis vectors and the origin,
 * with a bottom row of 0,0,0,1.
 */
using Autodesk.Revit.DB;
using GlmSharp;

namespace Eltador.Revit.Plugin.RenderingSync.Geometry
{
    public static class TransformExtensions
    {
        public static dmat4 ToGlm(this Transform t)
        {
            return new dmat4(t.BasisX.X, t.BasisX.Y, t.BasisX.Z, 0,
                t.BasisY.X, t.BasisY.Y, t.BasisY.Z, 0,
                t.BasisZ.X, t.BasisZ.Y, t.BasisZ.Z, 0,
                t.Origin.X, t.Origin.Y, t.Origin.Z, 1);
        }
    }
}
