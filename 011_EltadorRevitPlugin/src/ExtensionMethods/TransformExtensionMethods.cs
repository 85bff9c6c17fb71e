/*
 * Converts a Revit Transform into a GlmSharp 4x4 matrix.
 */
using Autodesk.Revit.DB;
using GlmSharp;

namespace Eltador.Revit.Plugin.ExtensionMethods
{
    public static class TransformExtensionMethods
    {
        public static dmat4 ToGlm(this Transform t)
        {
            // The basis vectors get w 0 and the origin gets w 1, so the translation applies to
            // points only.
            return new dmat4(
                t.BasisX.X, t.BasisX.Y, t.BasisX.Z, 0,
                t.BasisY.X, t.BasisY.Y, t.BasisY.Z, 0,
                t.BasisZ.X, t.BasisZ.Y, t.BasisZ.Z, 0,
                t.Origin.X, t.Origin.Y, t.Origin.Z, 1);
        }
    }
}
