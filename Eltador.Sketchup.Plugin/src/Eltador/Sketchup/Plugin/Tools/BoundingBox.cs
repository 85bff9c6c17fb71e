/*
 * Axis-aligned box in double precision, built from points and grown by a point or by another box.
 * The empty box is null, so each operation checks for Empty first, and adding anything to Empty
 * yields the other operand. Transforming a box maps its eight corners and builds a new box around
 * them, so a rotated box grows.
 */
using Eltador.Sketchup.SketchupApi;
using GlmSharp;
using System;

namespace Eltador.Sketchup.Plugin.Tools;

public class BoundingBox
{
    /// <summary>
    /// Empty is null, and == has no overload here, so the checks below compare references and a
    /// null box counts as Empty.
    /// </summary>
    public static BoundingBox Empty { get; } = null!;

    public dvec3 Minimum { get; init; }
    public dvec3 Maximum { get; init; }

    public static BoundingBox operator +(BoundingBox box, dvec3 point)
    {
        // Adding a point to Empty gives a zero-size box at that point, e.g. Empty + (1,2,3) has
        // Minimum = Maximum = (1,2,3).
        if(box == Empty)
            return new BoundingBox { Minimum = point, Maximum = point };
        return new BoundingBox { Minimum = dvec3.Min(box.Minimum, point), Maximum = dvec3.Max(box.Maximum, point) };
    }

    public static BoundingBox operator +(BoundingBox a, BoundingBox b)
    {
        if(a == Empty)
            return b;
        if(b == Empty)
            return a;
        return new BoundingBox
        {
            Minimum = dvec3.Min(a.Minimum, b.Minimum),
            Maximum = dvec3.Max(a.Maximum, b.Maximum),
        };
    }

    public static BoundingBox Create(params dvec3[] points)
    {
        // With no points the result is Empty, not a box at the origin.
        if(points.Length == 0)
            return Empty;

        dvec3 minimum = points[0];
        dvec3 maximum = minimum;
        for(int i = 1; i < points.Length; i++)
        {
            dvec3 point = points[i];
            minimum = dvec3.Min(minimum, point);
            maximum = dvec3.Max(maximum, point);
        }
        return new() { Minimum = minimum, Maximum = maximum };
    }

    /// <summary>
    /// Each point gets w = 1 so the matrix's translation applies before the box is built.
    /// </summary>
    public static BoundingBox Create(dmat4 m, params dvec3[] points) => Create(Array.ConvertAll(points, x => (m * new dvec4(x, 1.0)).xyz));

    public Tuple<dvec3, dvec3> ToTuple() => new(Minimum, Maximum);

    public static BoundingBox Translate(BoundingBox box, dvec3 v)
    {
        if(box == Empty)
            return Empty;
        return new() { Minimum = box.Minimum + v, Maximum = box.Maximum + v };
    }

    public static BoundingBox Transform(BoundingBox box, dmat4 m)
    {
        if(box == Empty)
            return Empty;
        // Example: a box from (-1,-1,0) to (1,1,0) rotated 45 degrees about z becomes about
        // (-1.414,-1.414,0) to (1.414,1.414,0).
        return Create(m, box.GetCorners());
    }

    private dvec3[] GetCorners() => new dvec3[] {
            Minimum, new(Minimum.x, Minimum.y, Maximum.z), new(Minimum.x, Maximum.y, Minimum.z), new(Minimum.x, Maximum.y, Maximum.z),
            new(Maximum.x, Minimum.y, Minimum.z), new(Maximum.x, Minimum.y, Maximum.z), new(Maximum.x, Maximum.y, Minimum.z), Maximum
        };
}
