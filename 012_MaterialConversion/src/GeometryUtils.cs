/*
 * Box helpers for Revit geometry. GetCorners lists the eight corners of a bounding box, ToOutline
 * transforms them and encloses the results in an axis-aligned Outline, and EqualsWithinTolerance
 * compares two boxes with Revit's tolerant equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace MaterialConversion
{
    public static class GeometryUtils
    {

        public static List<XYZ> GetCorners(this BoundingBoxXYZ boundingBoxXyz)
        {
            List<XYZ> corners = new List<XYZ>(8);

            // Placeholders are needed because a List indexer can only overwrite existing elements;
            // a capacity of 8 alone leaves Count at 0.
            for (int i = 0; i < 8; i++)
            {
                corners.Add(new XYZ());
            }


            corners[0] = new XYZ(boundingBoxXyz.Max.X, boundingBoxXyz.Max.Y, boundingBoxXyz.Max.Z);
            corners[7] = new XYZ(boundingBoxXyz.Min.X, boundingBoxXyz.Min.Y, boundingBoxXyz.Min.Z);

            // Corners 0 and 7 are the max and min, and the rest mix their coordinates; for
            // example, corner 1 has max X and Y with min Z.
            corners[1] = new XYZ(corners[0].X, corners[0].Y, corners[7].Z);
            corners[2] = new XYZ(corners[7].X, corners[0].Y, corners[7].Z);
            corners[3] = new XYZ(corners[7].X, corners[0].Y, corners[0].Z);
            corners[4] = new XYZ(corners[0].X, corners[7].Y, corners[7].Z);
            corners[5] = new XYZ(corners[0].X, corners[7].Y, corners[0].Z);
            corners[6] = new XYZ(corners[7].X, corners[7].Y, corners[0].Z);

            return corners;
        }

        public static Outline ToOutline(this BoundingBoxXYZ boundingBoxXYZ, Transform transform)
        {
            // Corners come from the box's own Min and Max; the box's Transform is not applied,
            // only the one passed in.
            List<XYZ> corners = boundingBoxXYZ.GetCorners();

            // Starting at the infinities lets the first transformed corner set every bound.
            double resultMinX = Double.PositiveInfinity;
            double resultMinY = Double.PositiveInfinity;
            double resultMinZ = Double.PositiveInfinity;

            double resultMaxX = Double.NegativeInfinity;
            double resultMaxY = Double.NegativeInfinity;
            double resultMaxZ = Double.NegativeInfinity;

            for (int i = 0; i < 8; i++)
            {
                XYZ transformed = transform.OfPoint(corners[i]);

                resultMinX = Math.Min(transformed.X, resultMinX);
                resultMinY = Math.Min(transformed.Y, resultMinY);
                resultMinZ = Math.Min(transformed.Z, resultMinZ);

                resultMaxX = Math.Max(transformed.X, resultMaxX);
                resultMaxY = Math.Max(transformed.Y, resultMaxY);
                resultMaxZ = Math.Max(transformed.Z, resultMaxZ);
            }


            Outline result = new Outline(new XYZ(resultMinX, resultMinY, resultMinZ), new XYZ(resultMaxX, resultMaxY, resultMaxZ));

            return result;

        }

        public static bool EqualsWithinTolerance(this BoundingBoxXYZ bb1, BoundingBoxXYZ bb2) {
            if (bb1.Min.IsAlmostEqualTo(bb2.Min)) {
                if (bb1.Max.IsAlmostEqualTo(bb2.Max)) {
                    // Min, Max and Transform must all match; any difference returns false.
                    if (bb1.Transform.AlmostEqual(bb2.Transform)) {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
