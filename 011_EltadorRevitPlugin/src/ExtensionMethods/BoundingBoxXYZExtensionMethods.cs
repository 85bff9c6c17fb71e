/*
 * Geometry helpers for Revit bounding boxes: listing the eight corners of a box, computing the
 * axis-aligned outline of those corners after a transform, and comparing two boxes within
 * tolerance.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.ExtensionMethods
{
    public static class BoundingBoxXYZExtensionMethods
    {
        /// <summary>
        /// The corners are built from Min and Max only, so they are in the box's own coordinates
        /// and its Transform is not applied. Index 0 is the max corner and index 7 the min corner;
        /// indices 0 to 3 share max Y and 4 to 7 share min Y.
        /// </summary>
        public static List<XYZ> GetEightVertices(this BoundingBoxXYZ bb)
        {
            // The list is filled with placeholders first because indexed assignment needs existing
            // entries.
            var result = new List<XYZ>(8);

            for (int i = 0; i < 8; i++)
            {
                result.Add(new XYZ());
            }

            result[0] = new XYZ(bb.Max.X, bb.Max.Y, bb.Max.Z);
            result[7] = new XYZ(bb.Min.X, bb.Min.Y, bb.Min.Z);

            result[1] = new XYZ(result[0].X, result[0].Y, result[7].Z);
            result[2] = new XYZ(result[7].X, result[0].Y, result[7].Z);
            result[3] = new XYZ(result[7].X, result[0].Y, result[0].Z);

            result[4] = new XYZ(result[0].X, result[7].Y, result[7].Z);
            result[5] = new XYZ(result[0].X, result[7].Y, result[0].Z);
            result[6] = new XYZ(result[7].X, result[7].Y, result[0].Z);

            return result;
        }

        /// <summary>
        /// Under rotation the outline is larger than the box. For example, a unit square centred on
        /// the origin and turned 45 degrees about Z spans about -0.707 to 0.707 in both X and Y.
        /// </summary>
        public static Outline GetTransformedOutline(this BoundingBoxXYZ bb, Transform transform)
        {
            var xyzs = GetEightVertices(bb);

            var minX = double.PositiveInfinity;
            var minY = double.PositiveInfinity;
            var minZ = double.PositiveInfinity;
            var maxX = double.NegativeInfinity;
            var maxY = double.NegativeInfinity;
            var maxZ = double.NegativeInfinity;

            for (var i = 0; i < 8; i++)
            {
                var pt = transform.OfPoint(xyzs[i]);
                minX = Math.Min(pt.X, minX);
                minY = Math.Min(pt.Y, minY);
                minZ = Math.Min(pt.Z, minZ);
                maxX = Math.Max(pt.X, maxX);
                maxY = Math.Max(pt.Y, maxY);
                maxZ = Math.Max(pt.Z, maxZ);
            }

            return new Outline(new XYZ(minX, minY, minZ), new XYZ(maxX, maxY, maxZ));
        }

        public static bool IsAlmostEqualTo(this BoundingBoxXYZ bb1, BoundingBoxXYZ bb2)
        {
            // Both corners and the transform must match within Revit's tolerance, so boxes
            // covering the same space with different transforms are unequal.
            return bb1.Min.IsAlmostEqualTo(bb2.Min) && bb1.Max.IsAlmostEqualTo(bb2.Max) && bb1.Transform.AlmostEqual(bb2.Transform);
        }
    }
}
