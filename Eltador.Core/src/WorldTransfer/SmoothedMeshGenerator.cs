/*
 * Rebuilds a face's triangle mesh with per-vertex normals that smooth shading across shallow edges
 * and keep hard edges sharp. Each triangle corner is mapped to a new vertex. An existing copy of
 * the same original vertex is reused when its accumulated normal lies within 30 degrees of the
 * triangle's normal; otherwise a new copy is made. Unnormalized cross products are summed, so
 * larger triangles weigh more, and the sums are normalized only at the end. Positions and UVs are
 * copied from the original vertex, and the result is a copy of the face with these arrays
 * replaced.
 */
using Eltador.Cad.ExportedWorld;
using Eltador.Core;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.WorldTransfer
{
    public class SmoothedMeshGenerator
    {
        private const double MaxSmoothAngle = 30.0;
        /// <summary>
        /// Cosine of 30 degrees, about 0.866. A larger dot-product ratio means a smaller angle.
        /// </summary>
        private static readonly double ReuseLimitAngle = Math.Cos(Calculator.DegreeToRadian(MaxSmoothAngle));

        public ExportedFace GenerateSmoothMesh(ExportedFace face)
        {
            var vertices = face.Points;
            var indices = face.TriangleIndices;

            var newPoints = new List<vec3>(vertices.Length);
            var newIndices = new List<int>(indices.Length);
            var normals = new List<vec3>(vertices.Length);
            var uvsFront = face.UvsFront is null ? null : new List<vec2>();
            var uvsBack = face.UvsBack is null ? null : new List<vec2>();

            // Maps each original vertex index to the new vertices split from it, one for each
            // group of similarly facing triangles.
            var vertexIndexToNewIndexMap = new Dictionary<int, List<int>>();

            // Loop through all triangles
            for (var i = 2; i < indices.Length; i += 3)
            {
                // Reads three indices per step, so trailing indices that do not fill a whole
                // triangle are skipped.
                var triangleIndices = new[] { indices[i - 2], indices[i - 1], indices[i] };
                var faceVertices = new[] { vertices[triangleIndices[0]], vertices[triangleIndices[1]], vertices[triangleIndices[2]] };
                // Left unnormalized on purpose: its length is twice the triangle's area, so
                // summing these normals weights each face by its area.
                var faceNormal = vec3.Cross(faceVertices[1] - faceVertices[0], faceVertices[2] - faceVertices[0]);
                var faceNormalLength = faceNormal.Length;

                // Loop through the three vertices of the triangle
                for (var pointIndex = 0; pointIndex < 3; pointIndex++)
                {
                    var oldIndex = triangleIndices[pointIndex];
                    if (vertexIndexToNewIndexMap.TryGetValue(oldIndex, out var newVertices))
                    {
                        // These are the new vertices that were generated from the current reference vertex
                        var reuseIndex = newVertices.FindIndex(index =>
                        {
                            var existingNormal = normals[index];
                            // Compared against the running sum, so a group's reference direction
                            // shifts as faces join it. Example: two coplanar triangles give a
                            // ratio of 1 and share a vertex, while the faces at a cube corner meet
                            // at a ratio of 0 and each get their own copy.
                            var angle = vec3.Dot(existingNormal, faceNormal) / (faceNormalLength * existingNormal.Length);

                            return angle > ReuseLimitAngle;
                        });
                        if (reuseIndex >= 0)
                        {
                            var resuseNewIndex = newVertices[reuseIndex];
                            // FindIndex takes the first matching copy when more than one
                            // qualifies.
                            normals[resuseNewIndex] = normals[resuseNewIndex] + faceNormal;
                            newIndices.Add(resuseNewIndex);
                            continue;
                        }

                        var newIndex = AddNewVertex();
                        newVertices.Add(newIndex);
                    }
                    else
                    {
                        var newIndex = AddNewVertex();
                        // The first use of an original vertex starts its list of copies.
                        vertexIndexToNewIndexMap[oldIndex] = [newIndex];
                    }

                    continue;

                    int AddNewVertex()
                    {
                        // New vertices are appended, so the new index equals the current count and
                        // all per-vertex lists stay the same length.
                        var newIndex = newPoints.Count;
                        newIndices.Add(newIndex);
                        newPoints.Add(faceVertices[pointIndex]);
                        normals.Add(faceNormal);
                        // UVs come from the original vertex index. Each UV list exists only when
                        // the face has that UV set, which is why the null-forgiving access holds.
                        uvsFront?.Add(face.UvsFront![oldIndex]);
                        uvsBack?.Add(face.UvsBack![oldIndex]);
                        return newIndex;
                    }
                }
            }

            // Normalizing last turns the area-weighted sums into unit normals.
            return face with
            {
                Points = newPoints.ToArray(),
                TriangleIndices = newIndices.ToArray(),
                Normals = normals.Select(static x => x.Normalized).ToArray(),
                UvsFront = uvsFront?.ToArray(),
                UvsBack = uvsBack?.ToArray()
            };
        }

    }
}
