/*
 * Packs a Revit Transform into a GlmSharp dmat4. Each basis vector, then the origin, fills a group
 * of four, with 0 for the directions and 1 for the origin so that translation applies.
 */
using Autodesk.Revit.DB;
using GlmSharp;

namespace MaterialConversion {

    public static class TransformExtensions {

        public static dmat4 ToMatrix4d(this Transform transform) {
            return new dmat4(
                transform.BasisX.X, transform.BasisX.Y, transform.BasisX.Z, 0.0,
                transform.BasisY.X, transform.BasisY.Y, transform.BasisY.Z, 0.0,
                transform.BasisZ.X, transform.BasisZ.Y, transform.BasisZ.Z, 0.0,
                transform.Origin.X, transform.Origin.Y, transform.Origin.Z, 1.0
                );
        }
    }
}
