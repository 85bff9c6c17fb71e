/*
 * Converts Archicad API vertex, vector, UV and matrix structs into GlmSharp types.
 */
using Eltador.Archicad.ArchicadApi;
using GlmSharp;

namespace Eltador.Archicad.Plugin.Geometry;

public static class GeometryExtensions
{
    public static dmat3 ToDMat3(this MatrixParams matrix) => new()
    {
        Row0 = matrix.Row0.ToDVec3(),
        Row1 = matrix.Row1.ToDVec3(),
        Row2 = matrix.Row2.ToDVec3()
    };

    /// <summary>
    /// W is set to 1, so the result is a point that translations affect.
    /// </summary>
    public static dvec4 ToDVec4(this VertexParams pos) => new(pos.X, pos.Y, pos.Z, 1);

    public static dvec3 ToDVec3(this VectorParams pos) => new(pos.X, pos.Y, pos.Z);

    /// <summary>
    /// Values go through a double-precision vector and are then cast down to single precision.
    /// </summary>
    public static vec2 ToVec2(this UvCoordinateParams uvs) => (vec2)new dvec2(uvs.U, uvs.V);

    public static vec3 ToVec3(this VertexParams v) => (vec3)new dvec3(v.X, v.Y, v.Z);

    public static vec3 ToVec3(this VectorParams v) => (vec3)new dvec3(v.X, v.Y, v.Z);
}
