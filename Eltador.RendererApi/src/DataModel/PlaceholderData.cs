using System.Collections.Generic;
using GlmSharp;

namespace Eltador.RendererApi.DataModel
{
    /// <summary>
    /// Same merge as ModelData, without UVs or decals.
    /// </summary>
    public class PlaceholderData
    {
        public List<vec3> Vertices { get; } = new List<vec3>();
        public List<vec3> Normals { get; } = new List<vec3>();
        public int NumIndices { get; set; }
        public List<IndexCollector> IndexCollectors { get; } = new List<IndexCollector>();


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
        /// Merge in another PlaceholderData object
        /// Applies a transformation to all vertex data from inputData (NOT this!)
        /// </summary>
        /// <param name="data">Input data, for which a transformation will be applied to</param>
        public void Add(PlaceholderData data)
        {
            Add(data, mat4.Identity);
        }


        /// <summary>
        /// Merge in another PlaceholderData object
        /// Applies a transformation to all vertex data from inputData (NOT this!)
        /// </summary>
        /// <param name="data">Input data, for which given transformation will be applied to</param>
        /// <param name="transform">Transformation which will be applied to vertex data from data parameter</param>
        public void Add(PlaceholderData data, mat4 transform)
        {
            // Captured before appending, so the index offsets below point at where the incoming
            // vertices start.
            int vertexStart = Vertices.Count;
            // A negative determinant of the upper 3x3 means a mirrored placement, e.g. scale (-1,
            // 1, 1).
            bool isMirrored = IsMirrored(transform);

            foreach (var ic in data.IndexCollectors)
            {
                var newIc = ic.Clone();
                // Incoming indices start from 0; e.g. with 40 vertices already here, index 3
                // becomes 43.
                newIc.AddOffset(vertexStart);

                // Reverse the face winding order if the transform mirrors the geometry
                if (isMirrored)
                {
                    // Without this reversal, mirrored geometry would show its back faces as front
                    // faces.
                    newIc.RevertFaceWindingOrder();
                }

                IndexCollectors.Add(newIc);
            }
            // The total index count grows by the incoming count; it does not shift any stored
            // values.
            NumIndices += data.NumIndices;

            Vertices.AddRange(data.GetVertices(transform));
            Normals.AddRange(data.GetNormals(new mat3(transform).Inverse.Transposed));
        }

        /// <summary>
        /// Transforms all PlaceholderData Normals using the given matrix
        /// </summary>
        /// <param name="transform">Normals transformation matrix</param>
        /// <returns>Transformed Normals as vec3 Enumerable</returns>
        private IEnumerable<vec3> GetNormals(mat3 transform)
        {
            // The identity case returns the list itself, not a copy.
            if (transform == mat3.Identity)
            {
                return Normals;
            }

            return Normals.ConvertAll(v =>
               (transform * new vec3(v)).Normalized);
        }

        /// <summary>
        /// Transforms all PlaceholderData vertices to some world space with given transformation
        /// </summary>
        /// <param name="transform">Vertices world space transformation matrix to transform with</param>
        /// <returns>Transformed Vertices as vec3 Enumerable</returns>
        private IEnumerable<vec3> GetVertices(mat4 transform)
        {
            if (transform == mat4.Identity)
            {
                // The identity case returns the list itself, not a copy.
                return Vertices;
            }

            // Setting w = 1 applies the translation part of the transform.
            return Vertices.ConvertAll(v =>
                (transform * new vec4(v, 1)).xyz);
        }

        #endregion Instance Data
    }
}
