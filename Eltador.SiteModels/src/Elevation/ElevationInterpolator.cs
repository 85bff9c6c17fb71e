/*
 * Maps ground coordinates onto a triangulated elevation grid: a point's xy becomes fractional cell
 * coordinates, the cell picks one of its two triangles, and a vertical ray through that triangle
 * gives the height. Triangle indices are offsets into TriangleIndices, six per cell (two triangles
 * of three), laid out row by row with CellStride cells per row. IntersectPath reuses the same cell
 * arithmetic to collect the triangles a polyline passes over, walking each segment's x grid-line
 * crossings and then its y crossings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using Support;

namespace Eltador.SiteModels.Elevation
{
	public static class ElevationInterpolator
	{
		/// <summary>
		/// Only z changes in the result: xy comes from the unclamped input, while the triangle and
		/// ray origin use the clamped position, so points outside the grid get the height found at
		/// the nearest edge position.
		/// </summary>
		public static dvec3 InterpolateElevation(ElevationData elevationData, dvec3 groundCoordinate)
		{
			if (elevationData == null || elevationData.TriangleIndices.Length == 0)
			{
				return groundCoordinate;
			}

			dvec2 clamped = dvec2.Clamp(groundCoordinate.xy, elevationData.Start, elevationData.End);
			int triIndex = GetTriangleIndexFromPoint(elevationData, clamped);

			dvec3 v0 = elevationData.Points[elevationData.TriangleIndices[triIndex]];
			dvec3 v1 = elevationData.Points[elevationData.TriangleIndices[triIndex + 1]];
			dvec3 v2 = elevationData.Points[elevationData.TriangleIndices[triIndex + 2]];

			dvec3 rayDirection = dvec3.UnitZ;

			// The ray points up, so t is the signed vertical distance from the input z to the
			// triangle's plane; a negative t moves the point down.
			bool success = RayTriangleIntersect(new dvec3(clamped, groundCoordinate.z), rayDirection, v0, v1, v2, out double ct);

			return groundCoordinate + ct * rayDirection;
		}

		public static int GetTriangleIndexFromPoint(ElevationData elevationData, dvec2 point)
		{
			return GetTriangleIndexFromCell(elevationData, (point - elevationData.Start) / elevationData.CellSize);
		}

		public static int GetTriangleIndexFromCell(ElevationData elevationData, dvec2 cell)
		{
			dvec2 flooredCell = dvec2.Floor(cell);
			// ColumnCount and RowCount count grid points, so cells run from 0 to count-2 per axis;
			// points on the last grid line are pulled back into the last cell.
			dvec2 clamped = dvec2.Min(flooredCell, new dvec2(elevationData.ColumnCount, elevationData.RowCount) - 2);

			// Example with CellStride 10: cell (2.3, 1.9) floors to (2,1), giving (2 + 1*10)*6 =
			// 72; its fractions sum to 1.2, so the second triangle at 75 is chosen.
			int index = (int)(clamped.x + clamped.y * elevationData.CellStride) * 6;
			// The cell's diagonal is where the fractional parts sum to 1; points past it, or
			// points clamped back from the far edge, belong to the second triangle.
			if (clamped != flooredCell || (cell % 1.0).Sum > 1.0)
			{
				index += 3;
			}

			return index;
		}

		/// <summary>
		/// Inverts GetTriangleIndexFromCell: the index is rounded down to a triangle start, turned
		/// into a triangle number, split into row and position in the row (two triangles per cell),
		/// then halved to the column. Index 75 with CellStride 10 gives triangle 25, xI 5, yI 1, so
		/// cell (2,1).
		/// </summary>
		public static ivec2 GetTriangleIndexCell(ElevationData elevationData, int triangleIndex)
		{
			triangleIndex -= triangleIndex % 3;
			triangleIndex /= 3;
			int stride = elevationData.CellStride * 2;
			int xI = triangleIndex % stride;
			int yI = (triangleIndex - xI) / stride;

			return new ivec2(xI / 2, yI);
		}

		/// <summary>
		/// Triangles come back without duplicates in first-seen order; crossing points come back in
		/// ground coordinates, grouped per segment with x-line crossings before y-line ones, not
		/// sorted along the path.
		/// </summary>
		public static (int[], dvec2[]) IntersectPath(ElevationData elevationData, IEnumerable<dvec2> path)
		{
			List<int> UniqueTriangles = new List<int>();
			HashSet<int> SeenTriangles = new HashSet<int>();
			List<dvec2> CellPath = new List<dvec2>();

			dvec2 MaxCell = new dvec2(elevationData.ColumnCount - 1, elevationData.RowCount - 1);

			void AddTriangle (int index)
			{
				if (SeenTriangles.Add(index))
				{
					UniqueTriangles.Add(index);
				}
			}

			void WalkSegment (dvec2 direction, ref (dvec2 Start, dvec2 End) cellSegment)
			{
				foreach (int intersection in CellPathIntersections(cellSegment.Start, cellSegment.End, direction))
				{
					// With a unit axis direction this is the axis scaled by the line number, and
					// lineEnd is a second point on the same grid line, e.g. x=3 through (3,0) and
					// (3,1).
					dvec2 intersectionPoint = (direction * intersection) * direction;
					dvec2 lineEnd = direction.x != 0 ? new dvec2(intersection, 1) : new dvec2(1, intersection);
					dvec2? intersectedCell = LineIntersection(cellSegment.Start, cellSegment.End, intersectionPoint, lineEnd);
					intersectedCell = intersectedCell?.RoundToDigits(4);
					// The intersection is with the whole segment line, so only crossings inside
					// the grid, from the origin to MaxCell, are kept.
					if (intersectedCell != null && dvec2.Clamp(intersectedCell.Value, default, MaxCell) == intersectedCell)
					{
						CellPath.Add(intersectedCell.Value);

						int ti = GetTriangleIndexFromCell(elevationData, intersectedCell.Value);
						AddTriangle(ti);

						// A crossing on an interior grid line also touches the neighbouring cell:
						// on integer x the second triangle of the cell to the left (ti - 3), on
						// integer y the second triangle of the cell below; grid-edge crossings
						// skip this.
						if (!intersectedCell.Value.x.Equals(0) && !intersectedCell.Value.x.Equals(MaxCell.x) &&
							!intersectedCell.Value.y.Equals(0) && !intersectedCell.Value.y.Equals(MaxCell.y))
						{
							if (intersectedCell.Value.x % 1.0 == 0)
							{
								AddTriangle(ti - 3);
							}
							if (intersectedCell.Value.y % 1.0 == 0)
							{
								AddTriangle(ti - elevationData.CellStride * 6 + 3);
							}
						}
					}
				}
			}

			dvec2? lastPoint = null;

			foreach (dvec2 groundCoordinate in path)
			{
				if (IsWithinElevationBounds(elevationData, groundCoordinate))
				{
					AddTriangle(GetTriangleIndexFromPoint(elevationData, groundCoordinate));
				}

				// Repeated points are skipped so no zero-length segment is walked.
				if (lastPoint != null && lastPoint != groundCoordinate)
				{
					(dvec2 Start, dvec2 End) cellSegment = ((lastPoint.Value - elevationData.Start) / elevationData.CellSize, (groundCoordinate - elevationData.Start) / elevationData.CellSize);
					
					WalkSegment(dvec2.UnitX, ref cellSegment);
					WalkSegment(dvec2.UnitY, ref cellSegment);
				}

				lastPoint = groundCoordinate;
			}

			return (UniqueTriangles.ToArray(), CellPath.Select(i => elevationData.Start + i * elevationData.CellSize).ToArray());
		}

		private static IEnumerable<int> CellPathIntersections(dvec2 start, dvec2 end, dvec2 direction)
		{
			// Gives the signed coordinate along the axis, so ends left of or below the grid keep
			// their side.
			double lambdaS = (start * direction).Sum;
			double lambdaE = (end * direction).Sum;

			// When both ends lie in the same cell, no grid line lies strictly between them.
			// A segment that ends exactly on a line is skipped here.
			if (Math.Floor(lambdaS) == Math.Floor(lambdaE))
			{
				return Enumerable.Empty<int>();
			}

			// Swapping makes the range ascend whichever way the segment runs.
			if (lambdaS > lambdaE)
			{
				double temp = lambdaE;

				lambdaE = lambdaS;
				lambdaS = temp;
			}

			lambdaS = (int)Math.Ceiling(lambdaS);
            lambdaE = (int)Math.Floor(lambdaE);

            return Enumerable.Range((int)lambdaS, (int)(lambdaE - lambdaS) + 1);
		}

		// https://en.wikipedia.org/wiki/Möller–Trumbore_intersection_algorithm
		internal static bool RayTriangleIntersect(dvec3 rayOrigin, dvec3 rayVector, dvec3 triangleP0, dvec3 triangleP1, dvec3 triangleP2, out double t)
		{
			// u and v are barycentric coordinates of the hit; the return value checks only that
			// they lie in the triangle, not that t is positive, so hits below the origin count.
			dvec3 edge1 = triangleP1 - triangleP0;
			dvec3 edge2 = triangleP2 - triangleP0;

			dvec3 h = dvec3.Cross(rayVector, edge2);
			double a = 1.0 / dvec3.Dot(h, edge1); // could be zero if parallel, non issue as they don't intersect

			dvec3 s = rayOrigin - triangleP0;
			double u = dvec3.Dot(s, h) * a;

			dvec3 q = dvec3.Cross(s, edge1);
			double v = dvec3.Dot(rayVector, q) * a;

			t = dvec3.Dot(edge2, q) * a;
			return !(u < 0) && !(u > 1) && !(v < 0) && !(u + v > 1);
		}

		private static dvec2? LineIntersection(dvec2 l0P0, dvec2 l0P1, dvec2 l1P0, dvec2 l1P1)
		{
			// Both lines are infinite, written as d0*x + d1*y = c0 and d2*x + d3*y = c1 and solved
			// by Cramer's rule, so the result may lie outside either pair of points.
			double d0 = l0P1.y - l0P0.y;
			double d1 = l0P0.x - l0P1.x;
			double c0 = d0 * l0P0.x + d1 * l0P0.y;

			double d2 = l1P1.y - l1P0.y;
			double d3 = l1P0.x - l1P1.x;
			double c1 = d2 * l1P0.x + d3 * l1P0.y;

			double det = d0 * d3 - d2 * d1;

			if (det == 0.0) //parallel
			{
				return null;
			}
			else
			{
				double x = (d3 * c0 - d1 * c1) / det;
				double y = (d0 * c1 - d2 * c0) / det;

				return new dvec2(x, y);
			}
		}

		private static bool IsWithinElevationBounds(ElevationData elevationData, dvec2 point)
		{
			// Bounds are inclusive: a point exactly on Start or End counts as inside.
			return dvec2.Clamp(point, elevationData.Start, elevationData.End) == point;
		}
	}
}
