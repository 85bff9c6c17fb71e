using GlmSharp;
using Rhino.DocObjects;
using Rhino.Geometry;

using MatrixTransformation = GlmSharp.dmat4;
using GlmTransform = Rhino.Geometry.Transform;

namespace Eltador.Rhino.Plugin.Rendering;

public static class GeometryExtensions
{
    /// <summary>
    /// The OpenGl / GLSharp does have the element in a transposed order
    /// </summary>
    /// input Matrix 4x4 [RowIndex, ColumnIndex]
    public static MatrixTransformation ToGlm(this GlmTransform m)
    {
        // Divides by M33 so the last element becomes 1, e.g. M33 = 2 and M03 = 10 give a
        // translation of 5; M33 = 0 gives infinities or NaN.
        double scale = m.M33;
        // Each group of four arguments is one Rhino column, so Rhino's translation M03, M13, M23
        // ends up in the last GlmSharp column.
        return new MatrixTransformation(
            m.M00 / scale, m.M10 / scale, m.M20 / scale, m.M30 / scale,
            m.M01 / scale, m.M11 / scale, m.M21 / scale, m.M31 / scale,
            m.M02 / scale, m.M12 / scale, m.M22 / scale, m.M32 / scale,
            m.M03 / scale, m.M13 / scale, m.M23 / scale, 1);
    }

    /// <summary>
    /// The OpenGl / GLSharp does have the element in a transposed order
    /// </summary>
    /// return Matrix 4x4 [RowIndex, ColumnIndex]
    public static GlmTransform ToTransform(this MatrixTransformation transformation)
    {
        // Transposed so GlmSharp's column-first field names line up with Rhino's row-first ones;
        // unlike ToGlm, M33 is copied without normalizing.
        transformation = transformation.Transposed;
        return new GlmTransform
        {
            M00 = transformation.m00, M01 = transformation.m01, M02 = transformation.m02, M03 = transformation.m03,
            M10 = transformation.m10, M11 = transformation.m11, M12 = transformation.m12, M13 = transformation.m13,
            M20 = transformation.m20, M21 = transformation.m21, M22 = transformation.m22, M23 = transformation.m23,
            M30 = transformation.m30, M31 = transformation.m31, M32 = transformation.m32, M33 = transformation.m33
        };
    }
    
    // Shortcut methods to prevent the lines getting too long, and make code more readable
    public static vec3 ToGlm(this Point3f p) => new(p.X, p.Y, p.Z);
    /// <summary>
    /// Double-precision Rhino types map to dvec3 and single-precision ones to vec3.
    /// </summary>
    public static dvec3 ToGlm(this Point3d p) => new(p.X, p.Y, p.Z);
    public static vec3 ToGlm(this Vector3f v) => new(v.X, v.Y, v.Z);
    public static dvec3 ToGlm(this Vector3d v) => new(v.X, v.Y, v.Z);
    public static vec2 ToGlm(this Point2f p) => new(p.X, p.Y);
}
