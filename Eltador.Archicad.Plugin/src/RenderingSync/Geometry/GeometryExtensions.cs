/*
 * Converts host API vertex, vector, UV and matrix structs into GlmSharp vectors and matrices used
 * by the geometry and transform code.
 */
using Eltador.Archicad.ArchicadApi;
using GlmSharp;
using static Eltador.Archicad.Plugin.RenderingSync.Geometry.ArchicadTransformations;

namespace Eltador.Archicad.Plugin.RenderingSync.Geometry
{
    public static class GeometryExtensions
    {
        /// <summary>
        /// Each host row is assigned to the matching row, keeping the host's row layout.
        /// </summary>
        public static dmat3 ToDMat3(this MatrixParams matrix) => new dmat3
        {
            Row0 = matrix.Row0.ToDVec3(),
            Row1 = matrix.Row1.ToDVec3(),
            Row2 = matrix.Row2.ToDVec3()
        };

        /// <summary>
        /// W is 1, marking a point so a 4x4 translation moves it.
        /// </summary>
        public static dvec4 ToDVec4(this VertexParams pos) => new(pos.X, pos.Y, pos.Z, 1);
        public static dvec3 ToDVec3(this VectorParams pos) => new(pos.X, pos.Y, pos.Z);
        /// <summary>
        /// Values pass through double vectors and are then narrowed to float, losing precision
        /// beyond float.
        /// </summary>
        public static vec2 ToVec2(this UvCoordinateParams uvs) => (vec2)new dvec2(uvs.U, uvs.V);
        public static vec3 ToVec3(this VertexParams v) => (vec3)new dvec3(v.X, v.Y, v.Z);
        public static vec3 ToVec3(this VectorParams v) => (vec3)new dvec3(v.X, v.Y, v.Z);
    }
}
