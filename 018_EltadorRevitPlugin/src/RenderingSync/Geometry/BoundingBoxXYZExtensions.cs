/*
 * Geometry helpers for Revit bounding boxes. GetTransformedOutline uses GetEightVertices to take
 * the box corners, applies a transform to each, and wraps the results in an axis-aligned Outline.
 * IsAlmostEqualTo compares two boxes within Revit's tolerance.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.RenderingSync.Geometry
{
    public static class BoundingBoxXYZExtensions
    {
        /// <summary>
        /// Corners come from Min and Max only, in the box's own coordinates. The box's Transform is
        /// not applied.
        /// </summary>
        public static List<XYZ> GetEightVertices(this BoundingBoxXYZ bb)
        {
            // Eight placeholder points are added first because the indexed assignments below need
            // existing slots.
            var result = new List<XYZ>(8);

            for (int i = 0; i < 8; i++)
            {
                result.Add(new XYZ());
            }

            // Index 0 is the Max corner and index 7 the Min corner. Indices 1–6 mix their
            // coordinates, covering the other six corners.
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
        /// Calculate bounding box XYZ transformed to its parent coordinate. The result is axis oriented bounding box.
        /// </summary>
        public static Outline GetTransformedOutline(this BoundingBoxXYZ bb, Transform transform)
        {
            // The infinite seeds let the first transformed corner set every bound.
            var vertices = bb.GetEightVertices();

            double x1 = double.PositiveInfinity;
            double y1 = double.PositiveInfinity;
            double z1 = double.PositiveInfinity;
            double x2 = double.NegativeInfinity;
            double y2 = double.NegativeInfinity;
            double z2 = double.NegativeInfinity;

            // For example, the box (0,0,0)–(1,1,0) rotated 45° about Z gives X from about -0.707
            // to 0.707 and Y from 0 to about 1.414.
            for (var i = 0; i < 8; i++)
            {
                var transformedVertex = transform.OfPoint(vertices[i]);
                x1 = Math.Min(transformedVertex.X, x1);
                y1 = Math.Min(transformedVertex.Y, y1);
                z1 = Math.Min(transformedVertex.Z, z1);

                x2 = Math.Max(transformedVertex.X, x2);
                y2 = Math.Max(transformedVertex.Y, y2);
                z2 = Math.Max(transformedVertex.Z, z2);
            }

            return new Outline(new XYZ(x1, y1, z1), new XYZ(x2, y2, z2));
        }

        /// <summary>
        /// Boxes count as equal only when Min, Max and Transform all match within tolerance.
        /// </summary>
        public static bool IsAlmostEqualTo(this BoundingBoxXYZ bb1, BoundingBoxXYZ bb2)
        {
            return bb1.Min.IsAlmostEqualTo(bb2.Min) &&
                   bb1.Max.IsAlmostEqualTo(bb2.Max) &&
                   bb1.Transform.AlmostEqual(bb2.Transform);
        }
    }
}
