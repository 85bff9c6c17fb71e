// Stands in for the EarcutNet package (not served here): triangulates a polygon with holes by joining each hole to
// the outline through a bridge edge and then clipping ears, as 027's SiteContextBuilder calls it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace EarcutNet
{
    public static class Earcut
    {
        /// <summary>
        /// Triangulates the outline and holes held in <paramref name="data"/> as flat x, y pairs. The outline runs
        /// from vertex 0 to the first entry of <paramref name="holeIndices"/>; each hole from its entry to the next.
        /// Returns three vertex indices a triangle, wound the way the outline is wound.
        /// </summary>
        public static List<int> Tessellate(IList<double> data, IList<int> holeIndices)
        {
            int vertexCount = data.Count / 2;
            List<int> starts = [0, .. holeIndices ?? []];
            var rings = new List<List<int>>();
            for (int r = 0; r < starts.Count; r++)
            {
                int end = r + 1 < starts.Count ? starts[r + 1] : vertexCount;
                rings.Add(Enumerable.Range(starts[r], Math.Max(0, end - starts[r])).ToList());
            }

            var result = new List<int>();
            List<int> outline = rings[0];
            if (outline.Count < 3)
                return result;

            // Work counter-clockwise on the outline and clockwise on the holes.
            bool outlineClockwise = SignedArea(data, outline) < 0;
            if (outlineClockwise)
                outline.Reverse();

            foreach (List<int> hole in rings.Skip(1).Where(h => h.Count >= 3)
                                            .Select(h => SignedArea(data, h) > 0 ? Enumerable.Reverse(h).ToList() : h)
                                            .OrderByDescending(h => h.Max(i => data[2 * i])))
            {
                outline = JoinHole(data, outline, hole);
            }

            ClipEars(data, outline, result, outlineClockwise);
            return result;
        }

        private static void ClipEars(IList<double> data, List<int> polygon, List<int> result, bool clockwise)
        {
            var ring = new List<int>(polygon);
            while (ring.Count > 3)
            {
                int ear = -1;
                for (int i = 0; i < ring.Count && ear < 0; i++)
                {
                    if (IsEar(data, ring, i))
                        ear = i;
                }

                if (ear < 0)
                {
                    // Nothing clips cleanly (collinear or touching rings): drop a degenerate corner if there is one,
                    // else clip the most convex corner so the loop always ends.
                    int flat = Enumerable.Range(0, ring.Count).FirstOrDefault(i => Math.Abs(Corner(data, ring, i)) < 1e-12, -1);
                    if (flat >= 0)
                    {
                        ring.RemoveAt(flat);
                        continue;
                    }

                    ear = Enumerable.Range(0, ring.Count).MaxBy(i => Corner(data, ring, i));
                }

                AddTriangle(ring, ear, result, clockwise);
                ring.RemoveAt(ear);
            }

            if (ring.Count == 3 && Math.Abs(Corner(data, ring, 1)) >= 1e-12)
                AddTriangle(ring, 1, result, clockwise);
        }

        private static void AddTriangle(List<int> ring, int i, List<int> result, bool clockwise)
        {
            int a = ring[(i + ring.Count - 1) % ring.Count], b = ring[i], c = ring[(i + 1) % ring.Count];
            result.AddRange(clockwise ? [c, b, a] : [a, b, c]);
        }

        private static bool IsEar(IList<double> data, List<int> ring, int i)
        {
            int a = ring[(i + ring.Count - 1) % ring.Count], b = ring[i], c = ring[(i + 1) % ring.Count];
            if (Cross(data, a, b, c) <= 1e-12)
                return false;

            for (int j = 0; j < ring.Count; j++)
            {
                int p = ring[j];
                if (SamePoint(data, p, a) || SamePoint(data, p, b) || SamePoint(data, p, c))
                    continue;
                if (Cross(data, a, b, p) >= 0 && Cross(data, b, c, p) >= 0 && Cross(data, c, a, p) >= 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Joins a clockwise hole to the counter-clockwise outline: a ray from the hole's rightmost vertex to the right
        /// finds an outline vertex it can see, and the two are linked by a bridge walked both ways.
        /// </summary>
        private static List<int> JoinHole(IList<double> data, List<int> outline, List<int> hole)
        {
            int holeStart = hole.IndexOf(hole.MaxBy(i => data[2 * i]));
            int m = hole[holeStart];
            double mx = data[2 * m], my = data[2 * m + 1];

            // The nearest outline edge the ray crosses, and the point where it does.
            double bestX = double.PositiveInfinity;
            int edge = -1;
            for (int i = 0; i < outline.Count; i++)
            {
                int p = outline[i], q = outline[(i + 1) % outline.Count];
                double px = data[2 * p], py = data[2 * p + 1], qx = data[2 * q], qy = data[2 * q + 1];
                // Level edges are skipped: their ends belong to the edges beside them too.
                if (py == qy || my < Math.Min(py, qy) || my > Math.Max(py, qy))
                    continue;

                double x = px + (my - py) * (qx - px) / (qy - py);
                if (x >= mx && x < bestX)
                {
                    bestX = x;
                    edge = i;
                }
            }

            if (edge < 0)
                return outline;

            int e0 = outline[edge], e1 = outline[(edge + 1) % outline.Count];
            int target = data[2 * e0] >= data[2 * e1] ? edge : (edge + 1) % outline.Count;
            int candidate = outline[target];
            double ix = bestX, iy = my;
            double cx = data[2 * candidate], cy = data[2 * candidate + 1];

            // An outline vertex inside the triangle (hole vertex, crossing point, edge end) would block the bridge:
            // take the one closest in angle to the ray instead.
            if (!(cx == ix && cy == iy))
            {
                double bestAngle = double.PositiveInfinity, bestDistance = double.PositiveInfinity;
                for (int i = 0; i < outline.Count; i++)
                {
                    int p = outline[i];
                    double px = data[2 * p], py = data[2 * p + 1];
                    if (p == candidate || px < mx || !InTriangle(mx, my, ix, iy, cx, cy, px, py))
                        continue;
                    double angle = Math.Abs(Math.Atan2(py - my, px - mx));
                    double distance = (px - mx) * (px - mx) + (py - my) * (py - my);
                    if (angle < bestAngle || (angle == bestAngle && distance < bestDistance))
                    {
                        bestAngle = angle;
                        bestDistance = distance;
                        target = i;
                    }
                }
            }

            target = VisibleCopy(data, outline, target, mx, my);
            var joined = new List<int>(outline.Count + hole.Count + 2);
            joined.AddRange(outline.Take(target + 1));
            for (int k = 0; k <= hole.Count; k++)
                joined.Add(hole[(holeStart + k) % hole.Count]);
            joined.Add(outline[target]);
            joined.AddRange(outline.Skip(target + 1));
            return joined;
        }

        /// <summary>
        /// A vertex that an earlier bridge doubled stands twice in the outline: picks the copy whose corner opens
        /// towards the point.
        /// </summary>
        private static int VisibleCopy(IList<double> data, List<int> outline, int index, double x, double y)
        {
            int vertex = outline[index];
            for (int i = 0; i < outline.Count; i++)
            {
                if (!SamePoint(data, outline[i], vertex))
                    continue;
                int a = outline[(i + outline.Count - 1) % outline.Count], c = outline[(i + 1) % outline.Count];
                double ax = data[2 * a], ay = data[2 * a + 1], bx = data[2 * vertex], by = data[2 * vertex + 1];
                double cx = data[2 * c], cy = data[2 * c + 1];
                bool convex = Cross(ax, ay, bx, by, cx, cy) >= 0;
                bool inCone = convex
                    ? Cross(bx, by, cx, cy, x, y) >= 0 && Cross(ax, ay, bx, by, x, y) >= 0
                    : Cross(bx, by, cx, cy, x, y) >= 0 || Cross(ax, ay, bx, by, x, y) >= 0;
                if (inCone)
                    return i;
            }

            return index;
        }

        private static bool InTriangle(double ax, double ay, double bx, double by, double cx, double cy, double px, double py)
        {
            double d1 = Cross(ax, ay, bx, by, px, py), d2 = Cross(bx, by, cx, cy, px, py), d3 = Cross(cx, cy, ax, ay, px, py);
            return (d1 >= 0 && d2 >= 0 && d3 >= 0) || (d1 <= 0 && d2 <= 0 && d3 <= 0);
        }

        private static double Corner(IList<double> data, List<int> ring, int i) =>
            Cross(data, ring[(i + ring.Count - 1) % ring.Count], ring[i], ring[(i + 1) % ring.Count]);

        private static double Cross(IList<double> data, int a, int b, int c) =>
            Cross(data[2 * a], data[2 * a + 1], data[2 * b], data[2 * b + 1], data[2 * c], data[2 * c + 1]);

        private static double Cross(double ax, double ay, double bx, double by, double cx, double cy) =>
            (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);

        private static bool SamePoint(IList<double> data, int a, int b) =>
            data[2 * a] == data[2 * b] && data[2 * a + 1] == data[2 * b + 1];

        private static double SignedArea(IList<double> data, List<int> ring)
        {
            double sum = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                int p = ring[i], q = ring[(i + 1) % ring.Count];
                sum += data[2 * p] * data[2 * q + 1] - data[2 * q] * data[2 * p + 1];
            }

            return sum / 2;
        }
    }
}
