/*
 * Helpers for a BoundingBoxXYZ: listing its eight corners, finding the axis-aligned outline those
 * corners span after a transform, and comparing two boxes within tolerance. GetTransformedOutline
 * builds on GetEightVertices and keeps per-axis minimums and maximums. Corners are taken from Min
 * and Max as stored, without the box's own Transform applied.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.RenderingSync.Geometry
{
	public static class BoundingBoxXYZExtensions
	{
		public static List<XYZ> GetEightVertices(this BoundingBoxXYZ bb)
		{
			var Vertices = new List<XYZ>(8);
			// Placeholder entries exist so that the corners can be assigned by index below.
			for (int i = 0; i < 8; i++)
				Vertices.Add(new XYZ());

			// Index 0 is the Max corner and index 7 the Min corner. Every other corner mixes their
			// coordinates: for Min (0,0,0) and Max (1,2,3), index 1 is (1,2,0) and index 6 is
			// (0,0,3).
			Vertices[0] = new XYZ(bb.Max.X, bb.Max.Y, bb.Max.Z);
			Vertices[7] = new XYZ(bb.Min.X, bb.Min.Y, bb.Min.Z);

			Vertices[1] = new XYZ(Vertices[0].X, Vertices[0].Y, Vertices[7].Z);
			Vertices[2] = new XYZ(Vertices[7].X, Vertices[0].Y, Vertices[7].Z);
			Vertices[3] = new XYZ(Vertices[7].X, Vertices[0].Y, Vertices[0].Z);

			Vertices[4] = new XYZ(Vertices[0].X, Vertices[7].Y, Vertices[7].Z);
			Vertices[5] = new XYZ(Vertices[0].X, Vertices[7].Y, Vertices[0].Z);
			Vertices[6] = new XYZ(Vertices[7].X, Vertices[7].Y, Vertices[0].Z);

			return Vertices;
		}

		public static Outline GetTransformedOutline(this BoundingBoxXYZ bb, Transform transform)
		{
			var eightVerts = GetEightVertices(bb);
			// Infinite starting values let the first transformed corner set every bound.
			var xMin = double.PositiveInfinity;
			var yMin = double.PositiveInfinity;
			var zMin = double.PositiveInfinity;
			var xMax = double.NegativeInfinity;
			var yMax = double.NegativeInfinity;
			var zMax = double.NegativeInfinity;
			for (var j = 0; j < 8; j++)
			{
				var transformedPt = transform.OfPoint(eightVerts[j]);
				xMin = Math.Min(transformedPt.X, xMin);
				yMin = Math.Min(transformedPt.Y, yMin);
				zMin = Math.Min(transformedPt.Z, zMin);
				xMax = Math.Max(transformedPt.X, xMax);
				yMax = Math.Max(transformedPt.Y, yMax);
				zMax = Math.Max(transformedPt.Z, zMax);
			}
			return new Outline(new XYZ(xMin, yMin, zMin), new XYZ(xMax, yMax, zMax));
		}

		/// <summary>
		/// Two boxes match only if Min, Max and Transform all agree within Revit's tolerance.
		/// </summary>
		public static bool IsAlmostEqualTo(
			this BoundingBoxXYZ bb1,
			BoundingBoxXYZ bb2
		) => bb1.Min.IsAlmostEqualTo(bb2.Min)
			&& bb1.Max.IsAlmostEqualTo(bb2.Max)
			&& bb1.Transform.AlmostEqual(bb2.Transform);
	}
}
