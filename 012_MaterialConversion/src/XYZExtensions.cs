/*
 * Copies a Revit XYZ point into a GlmSharp dvec3 at full double precision.
 */
using Autodesk.Revit.DB;
using GlmSharp;

namespace MaterialConversion {
    public static class XYZExtensions {
        public static dvec3 ToVec3d(this XYZ xyz) {
            return new dvec3(xyz.X, xyz.Y, xyz.Z);
        }
    }
}
