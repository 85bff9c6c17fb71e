/*
 * Presents a native mesh helper through IMesh. On every call it converts the helper's vertex,
 * normal, triangle index and texture-coordinate arrays into new GlmSharp or int arrays.
 */
using System;
using Eltador.Sketchup.SketchupApi.Scene;
using Eltador.Sketchup.SketchupApi.Infrastructure;
using GlmSharp;

namespace SceneModel
{
    public class MeshGeometry : IMesh
    {
        public MeshGeometry(MeshHelper impl)
        {
            this._impl = impl;
        }

        ~MeshGeometry()
        {
            // The native helper is released only when the garbage collector finalizes this
            // wrapper, not at any fixed point.
            _impl.Release();
        }

        public vec3[] GetPoints() {
            return Array.ConvertAll(_impl.GetVertices(), x => (vec3)x);
        }

        public int[] GetPolygons() {
            return Array.ConvertAll(_impl.GetTriangleIndices(), x => (int)x);
        }

        public vec3[] GetNormals()
        {
            return Array.ConvertAll(_impl.GetNormals(), x => (vec3)x);
        }

        public vec2[] GetUvs(bool front)
        {
            // Texture coordinates arrive as s, t, q and both s and t are divided by q; for example
            // (2, 4, 2) becomes (1, 2).
            return Array.ConvertAll(
                front ? _impl.GetFrontStqCoords() : _impl.GetBackStqCoords(),
                x => new vec2((float)(x.x/x.z), (float)(x.y/x.z))
            );
        }

        readonly MeshHelper _impl;
    }
}
