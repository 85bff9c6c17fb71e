using System.Diagnostics.CodeAnalysis;
using GlmSharp;

namespace Eltador.SiteContext.Elevation;

/// <summary>
/// Provides basic methods for interpolating elevation grid.
/// </summary>
public static class ElevationInterpolator
{
    /// <summary>
    /// Interpolates elevation for the provided <paramref name="groundCoordinate"/>.
    /// </summary>
    /// <param name="elevationData">Elevation grid data.</param>
    /// <param name="groundCoordinate">Absolute, relative, site base ground coordinate.</param>
    /// <returns>Interpolated coordinate and height elevation.</returns>
    /// <remarks>
    /// Elevation data must be in the mesh's space.
    /// </remarks>
    public static dvec3 InterpolateElevation(ElevationData elevationData, dvec3 groundCoordinate)
    {
        if (elevationData == null || elevationData.TriangleIndices.Length == 0)
        {
            // We don't have any elevation, assume it's 0
            return groundCoordinate;
        }

        // Build a line segment that crosses the site XY at X = groundCoordinate.xy and Z = groundCoordinate.z
        // and runs perpendicular to X and Y, i.e. parallel to Z
        var intersection = dvec2.Clamp(groundCoordinate.xy, elevationData.Start, elevationData.End);
        // The triangle is picked by grid arithmetic, not by search, so this relies on
        // TriangleIndices being laid out exactly as GmrtElevationProvider.ParseElevationGrid
        // builds them.
        var triangleIndex = GetTriangleIndexFromPoint(elevationData, intersection);
        var v1 = elevationData.Points[elevationData.TriangleIndices[triangleIndex]];
        var v2 = elevationData.Points[elevationData.TriangleIndices[triangleIndex + 1]];
        var v3 = elevationData.Points[elevationData.TriangleIndices[triangleIndex + 2]];
        var direction = dvec3.UnitZ;
        // Only the height uses the clamped point. The returned XY stays the caller's, so outside
        // the grid the result takes the height of the nearest grid edge point.
        var start = new dvec3(intersection, groundCoordinate.z);

        // There is always an intersection because the selected triangle was chosen
        // exactly for its XY area to include 'groundCoordinate.xy'
        IntersectTriangle(start, direction, v1, v2, v3, out var z);

        // result = original Z + elevation delta
        // elevation delta is == 0 when the original coordinate was already at the mesh's height for its XY
        return groundCoordinate + (z * direction);
    }

    /// <summary>
    /// Retrieves the corresponding relative triangle index in <paramref name="elevationData"/> for <paramref name="point"/>.
    /// </summary>
    /// <param name="elevationData">Elevation data.</param>
    /// <param name="point">XY location in the elevation grid.</param>
    /// <returns>
    /// Start index within <see cref="ElevationData.TriangleIndices"/>
    /// of the triangle corresponding to <paramref name="point"/>.
    /// </returns>
    /// <remarks>
    /// The index also marks the first of 3 triangle indices (<c>TriangleIndices[index]</c>, <c>TriangleIndices[index + 1]</c> and <c>TriangleIndices[index + 2]</c>)
    /// that define that triangle on the grid.
    /// </remarks>
    public static int GetTriangleIndexFromPoint(ElevationData elevationData, dvec2 point)
    {
        // Converts to fractional cell units. E.g. Start (0,0), CellSize (10,10) and point (23,9)
        // give cell (2.3, 0.9).
        return GetTriangleIndexFromCell(elevationData, (point - elevationData.Start) / elevationData.CellSize);
    }

    /// <summary>
    /// Retrieves the corresponding relative triangle index in <paramref name="elevationData"/> for <paramref name="cell"/>.
    /// </summary>
    /// <param name="elevationData">Elevation data.</param>
    /// <param name="cell">Cell location in the elevation grid.</param>
    /// <returns>
    /// Start index within <see cref="ElevationData.TriangleIndices"/>
    /// of the triangle corresponding to <paramref name="cell"/>.
    /// </returns>
    /// <remarks>
    /// The index also marks the first of 3 triangle indices (<c>TriangleIndices[index]</c>, <c>TriangleIndices[index + 1]</c> and <c>TriangleIndices[index + 2]</c>)
    /// that define that triangle on the grid.
    /// </remarks>
    public static int GetTriangleIndexFromCell(ElevationData elevationData, dvec2 cell)
    {
        var cellFloor = dvec2.Floor(cell);

        // Points on the far edge, where the floor reaches ColumnCount-1 or RowCount-1, are clamped
        // into the last cell.
        var cellMaximum = new dvec2(elevationData.ColumnCount, elevationData.RowCount) - 2;
        var cellMinimal = dvec2.Min(cellFloor, cellMaximum);

        // Each cell holds 6 indices, and cells are stored row by row with CellStride cells per
        // row. E.g. ColumnCount 4 (stride 3) and cell (2.3, 0.9) give (2 + 0*3) * 6 = 12.
        var triangleIndex = (int)(cellMinimal.x + (cellMinimal.y * elevationData.CellStride)) * 6;

        // The first triangle covers the half at corner (row, column), where the fractions sum to
        // at most 1. A clamped point lies on the far edge, which only the second triangle touches.
        // In the example 0.3 + 0.9 = 1.2 > 1, giving 15.
        if (cellMinimal != cellFloor || (cell % 1).Sum > 1)
        {
            triangleIndex += 3;
        }

        return triangleIndex;
    }

    /// <summary>
    /// Retrieves the corresponding 2D grid cell coordinate within the <paramref name="elevationData"/> for the
    /// provided <paramref name="triangleIndex"/>.
    /// </summary>
    /// <param name="elevationData">Elevation data.</param>
    /// <param name="triangleIndex">Triangle index in <see cref="ElevationData.TriangleIndices"/>.</param>
    /// <returns>The 2D grid cell coordinate for <paramref name="triangleIndex"/>.</returns>
    public static ivec2 GetTriangleIndexCell(ElevationData elevationData, int triangleIndex)
    {
        // Drops the offset within a triangle, then counts whole triangles. Each row of cells holds
        // CellStride*2 triangles. E.g. stride 3 and index 15 give triangle 5, column 5/2 = 2, row
        // 0.
        triangleIndex -= triangleIndex % 3;
        triangleIndex /= 3;
        var squareStrideInTriangles = elevationData.CellStride * 2;
        var triangleColumn = triangleIndex % squareStrideInTriangles;
        return new ivec2(triangleColumn / 2, (triangleIndex - triangleColumn) / squareStrideInTriangles);
    }

    /// <summary>
    /// Finds all triangle intersections from <paramref name="path"/>.
    /// </summary>
    /// <param name="elevationData">Elevation data.</param>
    /// <param name="path">
    /// <see cref="dvec2"/>s for which to retrieve the corresponding triangle indices.<para/>
    /// The closer the points are to each other, the higher the chance of
    /// inaccuracies in the resulting triangle indices.<para/>
    /// Therefore, the path is expected to be free of duplicates and
    /// to contain all bends and curves in the overall projected path.
    /// </param>
    /// <returns>
    /// A list of triangle start indices within the elevation data,
    /// each targeting a <c>Vector3</c> of indices within <see cref="ElevationData.TriangleIndices"/>.<para/>
    /// Each index is unique.<para/>
    /// Also the intersections of the path with the grid cell edges.
    /// </returns>
    /// <remarks>
    /// With each iteration through the path, the method checks for
    /// two kinds of intersections with the elevation grid:<para/>
    /// 1. Matches points within the elevation grid bounds.<para/>
    /// 2. Matches crossings between the path and the vertical and horizontal grid cell edges.
    /// </remarks>
    public static (int[] TriangleIndices, dvec2[] Intersections) IntersectPath(ElevationData elevationData, IEnumerable<dvec2> path)
    {
        // The set rejects duplicates, while the list keeps triangles in first-seen order.
        var triangles = new List<int>();
        var triangleSet = new HashSet<int>();
        var intersections = new List<dvec2>();
        var maxCell = new dvec2(elevationData.ColumnCount - 1, elevationData.RowCount - 1);
        dvec2? previous = null;

        // A UnitX mask visits the vertical grid lines x = n that the segment crosses, and UnitY
        // visits the horizontal lines y = n, all in cell units.
        void ProcessEdge(dvec2 edgeMask, ref (dvec2 cellStart, dvec2 cellEnd) edgeData)
        {
            foreach (var edgeInBetween in CalculateEdgeRange(edgeData.cellStart, edgeData.cellEnd, edgeMask))
            {
                // p3 and p4 span a whole grid line. The range only holds lines between the segment
                // ends, so the infinite-line hit lies on the segment.
                var p3 = new dvec2(edgeInBetween) * edgeMask;
                var p4 = edgeMask.x == 0 ? new dvec2(1, edgeInBetween) : new dvec2(edgeInBetween, 1);

                var intersection = FindIntersection(edgeData.cellStart, edgeData.cellEnd, p3, p4);
                if (!intersection.HasValue)
                {
                    continue;
                }

                // Round to 4 decimals to compensate for small floating point offsets within 'FindIntersection'
                var intersectionValue = new dvec2(Math.Round(intersection.Value.x, 4), Math.Round(intersection.Value.y, 4));
                // Hits beyond 0..maxCell in cell units, edges included, are dropped.
                if (dvec2.Clamp(intersectionValue, new dvec2(), maxCell) != intersectionValue)
                {
                    continue;
                }

                // Within one segment, vertical-line hits are added before horizontal ones, so
                // these need not follow the path's direction.
                intersections.Add(intersectionValue);
                var index = GetTriangleIndexFromCell(elevationData, intersectionValue);
                AddTriangle(index);

                // On the outer border no cell lies beyond the edge, and the offsets below would
                // land in another row or below zero.
                if (intersectionValue.x.Equals(0) || intersectionValue.x.Equals(maxCell.x) ||
                    intersectionValue.y.Equals(0) || intersectionValue.y.Equals(maxCell.y))
                {
                    continue;
                }

                // If intersection x / y is integer, this is the edge for the left square triangle, meaning we
                // need to account for the right triangle as well
                if (intersectionValue.x % 1 == 0)
                {
                    // index is the first triangle of the cell right of the line (x fraction 0).
                    // index - 3 is the second triangle of the cell to its left, which shares this
                    // edge.
                    AddTriangle(index - 3);
                }

                // If intersection y is integer, this is the bottom edge for the top square triangle, meaning we
                // need to account for the bottom triangle as well
                if (intersectionValue.y % 1 == 0)
                {
                    // Second triangle of the cell one row down, which shares this horizontal edge.
                    AddTriangle(index - (elevationData.CellStride * 6) + 3);
                }
            }
        }

        dvec2 CellToCoordinate(dvec2 cell) => elevationData.Start + (cell * elevationData.CellSize);

        void AddTriangle(int index)
        {
            if (triangleSet.Add(index))
            {
                triangles.Add(index);
            }
        }

        foreach (var point in path)
        {
            // Bounds include the edges. A point outside adds no triangle of its own, but its
            // segments can still add crossings.
            if (IsWithinBounds(elevationData, point))
            {
                AddTriangle(GetTriangleIndexFromPoint(elevationData, point));
            }

            // A repeated point forms no segment and is skipped.
            if (previous is { } cellStart && cellStart != point)
            {
                var data = (cellStart: (cellStart - elevationData.Start) / elevationData.CellSize, cellEnd: (point - elevationData.Start) / elevationData.CellSize);
                ProcessEdge(dvec2.UnitX, ref data);
                ProcessEdge(dvec2.UnitY, ref data);
            }

            previous = point;
        }

        // Intersections go back from cell units to the grid's XY space.
        return (triangles.ToArray(), intersections.Select(CellToCoordinate).ToArray());
    }

    private static IEnumerable<int> CalculateEdgeRange(dvec2 cellStart, dvec2 cellEnd, dvec2 edgeMask)
    {
        // The sum of the masked vector is the signed value of that one component.
        var edgeStart = (cellStart * edgeMask).Sum;
        var edgeEnd = (cellEnd * edgeMask).Sum;

        if (Math.Floor(edgeStart) == Math.Floor(edgeEnd))
        {
            // Start and end points of section belong to the same cell, so skip this edge
            return Enumerable.Empty<int>();
        }

        if (edgeStart > edgeEnd)
        {
            (edgeEnd, edgeStart) = (edgeStart, edgeEnd);
        }

        edgeStart = (int)Math.Ceiling(edgeStart);
        edgeEnd = (int)Math.Floor(edgeEnd);
        return Enumerable.Range((int)edgeStart, (int)(edgeEnd - edgeStart) + 1);
    }

    /// <summary>
    /// Intersects a line with the triangle formed by (V1,V2,V3).
    /// </summary>
    /// <param name="lineOrigin">Line origin.</param>
    /// <param name="lineDirection">Line direction.</param>
    /// <param name="v1">Triangle corner 1.</param>
    /// <param name="v2">Triangle corner 2.</param>
    /// <param name="v3">Triangle corner 3.</param>
    /// <param name="t">Intersection with the triangle's plane, as a multiple of the line direction.</param>
    /// <returns>
    /// Whether the intersection lies within the triangle.
    /// </returns>
    internal static bool IntersectTriangle(
        dvec3 lineOrigin,
        dvec3 lineDirection,
        dvec3 v1,
        dvec3 v2,
        dvec3 v3,
        out double t)
    {
        // Find vectors for two edges sharing V1
        dvec3 e1 = v2 - v1;
        dvec3 e2 = v3 - v1;

        // Begin calculating determinant - also used to calculate u parameter
        dvec3 p = dvec3.Cross(lineDirection, e2);

        // det holds the reciprocal. If the line runs parallel to the triangle's plane, the dot
        // product is 0 and the results are not finite.
        double det = 1.0 / dvec3.Dot(p, e1);

        // Calculate distance from V1 to ray origin
        dvec3 s = lineOrigin - v1;

        // Calculate u parameter
        double u = dvec3.Dot(s, p) * det;

        // Prepare to test v parameter
        dvec3 q = dvec3.Cross(s, e1);

        // Calculate v parameter
        double v = dvec3.Dot(lineDirection, q) * det;

        // t is the signed distance along lineDirection to the triangle's plane, and it is set
        // whether or not the hit lies inside.
        t = dvec3.Dot(e2, q) * det;

        // u and v weight v2 and v3. The hit is inside when both are non-negative and they sum to
        // at most 1.
        return !(u < 0.0) && !(u > 1.0) && !(v < 0.0) && !(u + v > 1.0);
    }

    /// <summary>
    /// Intersects two lines.
    /// </summary>
    /// <param name="line1V1">Line 1's start position.</param>
    /// <param name="line1V2">Line 1's end position.</param>
    /// <param name="line2V1">Line 2's start position.</param>
    /// <param name="line2V2">Line 2's end position.</param>
    /// <returns>
    /// Intersection of both lines or null.
    /// </returns>
    private static dvec2? FindIntersection(dvec2 line1V1, dvec2 line1V2, dvec2 line2V1, dvec2 line2V2)
    {
        // Each line is written as a*x + b*y = c and solved by Cramer's rule. The lines are
        // infinite, not segments.
        double a1 = line1V2.y - line1V1.y;
        double b1 = line1V1.x - line1V2.x;
        double c1 = (a1 * line1V1.x) + (b1 * line1V1.y);

        double a2 = line2V2.y - line2V1.y;
        double b2 = line2V1.x - line2V2.x;
        double c2 = (a2 * line2V1.x) + (b2 * line2V1.y);

        double determinant = (a1 * b2) - (a2 * b1);
        // Parallel or coincident lines have no single crossing.
        if (determinant == 0)
        {
            return null;
        }

        double x = ((b2 * c1) - (b1 * c2)) / determinant;
        double y = ((a1 * c2) - (a2 * c1)) / determinant;
        return new dvec2(x, y);
    }

    /// <summary>
    /// Returns true if <paramref name="position"/> is inside the <paramref name="elevationData"/> bounds.
    /// </summary>
    /// <param name="elevationData">The elevation grid to check for.</param>
    /// <param name="position">The XY position to verify.</param>
    /// <returns>Whether <paramref name="position"/> is within the grid bounds.</returns>
    private static bool IsWithinBounds(ElevationData elevationData, dvec2 position)
    {
        return dvec2.Clamp(position, elevationData.Start, elevationData.End) == position;
    }
}
