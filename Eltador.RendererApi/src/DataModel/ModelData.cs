using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;

namespace Eltador.RendererApi.DataModel
{
    public class ModelData
    {
        public FamilyClass FamilyClass { get; set; }
        public BillboardType BillboardFlags { get; set; }
        public List<vec3> Vertices { get; } = new List<vec3>();
        public List<vec3> Normals { get; } = new List<vec3>();
        public List<vec2> Uvs { get; set; }
        public List<vec2> BacksideUvs { get; set; }
        public int NumIndices { get; set; }
        public List<IndexCollector> IndexCollectors { get; } = new List<IndexCollector>();
        public List<DecalData> Decals { get; } = new List<DecalData>();


        /// <summary>
        /// Returns whether the given transform has negative determinant
        /// Negative determinants flip triangle winding order
        /// </summary>
        private static bool IsMirrored(mat4 transform)
        {
            return new mat3(transform).Determinant < 0;
        }

        #region Instance Data

        /// <summary>
        /// Merge in another ModelData object
        /// Applies a transformation to all vertex data from inputData (NOT this!)
        /// </summary>
        /// <param name="data">Input data, for which a transformation will be applied to</param>
        public void Add(ModelData data)
        {
            Add(data, mat4.Identity);
        }


        /// <summary>
        /// Merge in another ModelData object
        /// Applies a transformation to all vertex data from inputData (NOT this!)
        /// </summary>
        /// <param name="data">Input data, for which given transformation will be applied to</param>
        /// <param name="transform">Transformation which will be applied to vertex data from data parameter</param>
        public void Add(ModelData data, mat4 transform)
        {
            // Captured before any appending, so the offsets below point at where the incoming data
            // begins in this model.
            int vertexStart = Vertices.Count;
            int indexStart = NumIndices;
            // Sign of the upper 3x3 determinant; e.g. a scale of (-1, 1, 1) gives -1, so the
            // placement is mirrored.
            bool isMirrored = IsMirrored(transform);

            foreach (var ic in data.IndexCollectors)
            {
                var newIc = ic.Clone();
                // Incoming indices address the incoming vertices from 0; e.g. with 100 vertices
                // already here, incoming index 5 becomes 105.
                newIc.AddOffset(vertexStart);

                // Reverse the face winding order if the transform mirrors the geometry
                if (isMirrored)
                {
                    // A mirrored placement turns front faces into back faces unless each
                    // triangle's vertex order is reversed.
                    newIc.RevertFaceWindingOrder();
                }

                IndexCollectors.Add(newIc);
            }
            // Summed only after the loop, because decals below need the count from before this
            // merge.
            NumIndices += data.NumIndices;

            Vertices.AddRange(data.GetVertices(transform));
            Normals.AddRange(data.GetNormals(new mat3(transform)));

            // When UVs first appear, existing vertices get zero UVs so the UV list stays aligned
            // with Vertices; e.g. 100 existing vertices get 100 zeros.
            if (null != data.Uvs && (null == Uvs))
            {
                Uvs = Enumerable.Repeat(vec2.Zero, vertexStart).ToList();
            }
            if (null != data.BacksideUvs && (null == BacksideUvs))
            {
                // Backside UVs start as a copy of the front UVs already present, or zeros, for the
                // existing vertices.
                BacksideUvs = (Uvs ?? Enumerable.Repeat(vec2.Zero, vertexStart)).ToList();
            }
            // Incoming data without UVs adds one zero UV per incoming vertex. Nothing is added
            // while Uvs is still null.
            Uvs?.AddRange(data.Uvs ?? Enumerable.Repeat(vec2.Zero, data.Vertices.Count));
            // Backside UVs fall back to the incoming front UVs, then to zeros.
            BacksideUvs?.AddRange(data.BacksideUvs ?? data.Uvs ?? Enumerable.Repeat(vec2.Zero, data.Vertices.Count));

            foreach (var decal in data.Decals)
            {
                Decals.Add(new DecalData
                {
                    MaterialId = decal.MaterialId,
                    IndexStart = decal.IndexStart + indexStart,
                    NumIndices = decal.NumIndices,
                    TopLeftUv = decal.TopLeftUv,
                    TopRightUv = decal.TopRightUv,
                    BottomLeftUv = decal.BottomLeftUv,
                    BottomRightUv = decal.BottomRightUv
                });
            }
        }

        /// <summary>
        /// Transforms all ModelData Normals using the given matrix
        /// </summary>
        /// <param name="transform">Normals transformation matrix</param>
        /// <returns>Transformed Normals as vec3 Enumerable</returns>
        private IEnumerable<vec3> GetNormals(mat3 transform)
        {
            // The identity case returns the list itself rather than a transformed copy.
            if (transform == mat3.Identity)
            {
                return Normals;
            }

            // ConvertAll builds a new list, so the source normals are left untouched.
            return Normals.ConvertAll(v =>
               transform * new vec3(v));
        }

        /// <summary>
        /// Transforms all ModelData vertices to some world space with given transformation
        /// </summary>
        /// <param name="transform">Vertices world space transformation matrix to transform with</param>
        /// <returns>Transformed Vertices as vec3 Enumerable</returns>
        private IEnumerable<vec3> GetVertices(mat4 transform)
        {
            // The identity case returns the list itself rather than a transformed copy.
            if (transform == mat4.Identity)
            {
                return Vertices;
            }

            // The position is extended with w = 1 so that translation applies, and then reduced to
            // xyz.
            return Vertices.ConvertAll(v =>
                (transform * new vec4(v, 1)).xyz);
        }

        #endregion Instance Data

    }
}
