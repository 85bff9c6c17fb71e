using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.RendererApi.DataModel;
using GlmSharp;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Represents a Geometry-based Model definition
    /// similar to the FBX format. Includes Meshes and their UV mapping.
    /// </summary>
    public class ExtendedModelData
    {
        /// <summary>
        /// A negative determinant of the 3x3 part means the transform flips handedness, which
        /// reverses triangle winding.
        /// </summary>
        private static bool IsMirrored(mat4 transform)
        {
            var trafo = new mat3(transform);
            return trafo.Determinant < 0;
        }

        public void Add(ExtendedModelData data)
        {
            this.Add(data, mat4.Identity);
        }

        /// <summary>
        /// Merge another model into this one, taking along its transform.
        /// </summary>
        public void Add(ExtendedModelData data, mat4 transform)
        {
            // Captured before appending, since the incoming indices and decal starts must be
            // shifted by the sizes this model had before the merge.
            int vertexOffset = Vertices.Count;
            int numIndexBefore = NumIndices;
            var mirrored = IsMirrored(transform);

            foreach (var collector in data.IndexCollectors)
            {
                var offsetCollector = collector.Clone();
                offsetCollector.AddOffset(vertexOffset);
                if (mirrored)
                {
                    // A mirrored transform flips faces inside out, so the winding is reversed to
                    // keep front faces facing outward.
                    offsetCollector.RevertFaceWindingOrder();
                }
                this.IndexCollectors.Add(offsetCollector);
            }

            this.NumIndices += data.NumIndices;
            this.Vertices.AddRange(data.GetVertices(transform));
            // Normals use the inverse transpose of the 3x3 part, so translation does not affect
            // them and they stay perpendicular to the surfaces under non-uniform scale; they are
            // renormalized after scaling.
            this.Normals.AddRange(data.GetNormals(new mat3(transform).Inverse.Transposed));

            // If any Uvs are to be added and the target does
            // not have UVs, initialize it to uv null.
            if (data.Uvs != null && Uvs == null)
            {
                // Existing vertices receive zero UVs so the UV list stays aligned with the vertex
                // list.
                Uvs = Enumerable
                    .Repeat(vec2.Zero, vertexOffset)
                    .ToList();
            }

            if (data.BacksideUvs != null && BacksideUvs == null)
            {
                // Back-side UVs start from the front UVs when they exist, otherwise from zeros,
                // one per existing vertex.
                BacksideUvs = Uvs?.ToList() ?? Enumerable.Repeat(vec2.Zero, vertexOffset).ToList();
            }

            Uvs?.AddRange(data.Uvs ?? Enumerable.Repeat(vec2.Zero, data.Vertices.Count));
            // If the incoming model has no back-side UVs, its front UVs are used, otherwise zeros.
            BacksideUvs?.AddRange(data.BacksideUvs ?? data.Uvs ?? Enumerable.Repeat(vec2.Zero, data.Vertices.Count));

            if (data.AnimationVegetationColor != null && AnimationVegetationColor == null)
            {
                AnimationVegetationColor = Enumerable
                    .Repeat(vec4.Zero, vertexOffset)
                    .ToList();
            }
            AnimationVegetationColor?.AddRange(data.AnimationVegetationColor ?? Enumerable.Repeat(vec4.Zero, data.Vertices.Count));

            foreach (var entry in data.Decals)
            {
                this.Decals.Add(new DecalData()
                {
                    MaterialId = entry.MaterialId,
                    IndexStart = entry.IndexStart + numIndexBefore,
                    NumIndices = entry.NumIndices,
                    TopLeftUv = entry.TopLeftUv,
                    TopRightUv = entry.TopRightUv,
                    BottomLeftUv = entry.BottomLeftUv,
                    BottomRightUv = entry.BottomRightUv
                });
            }
        }

        private IEnumerable<vec3> GetNormals(mat3 transform)
        {
            // The identity transform returns the list itself, not a copy.
            if (transform == mat3.Identity)
            {
                return Normals;
            }
            return Normals.ConvertAll(v => (transform * new vec3(v)).Normalized);
        }

        private IEnumerable<vec3> GetVertices(mat4 transform)
        {
            if (transform == mat4.Identity)
            {
                return Vertices;
            }
            return Vertices.ConvertAll(v => (transform * new vec4(v, 1)).xyz);
        }

        /// <summary>
        /// Vertex UV coordinates (same as for FBX arrays). Can be null if unused.
        /// </summary>
        public List<vec2> Uvs { get; set; }

        /// <summary>
        /// Vertex UV coordinates on the back side of the geometry (same as for FBX arrays). Can be null if unused.
        /// </summary>
        public List<vec2> BacksideUvs { get; set; }
        
        /// <summary>
        /// Vertex RGBA Color for animating vegetation wind effect (same as for FBX arrays). Can be null if unused.
        /// </summary>
        public List<vec4> AnimationVegetationColor { get; set; }

        public List<vec3> Vertices { get; } = new List<vec3>();
        public List<vec3> Normals { get; } = new List<vec3>();
        public List<vec3> Tangents { get; set; }
        public List<IndexCollector> IndexCollectors { get; } = new List<IndexCollector>();
        /// <summary>
        /// Kept in step with the index collectors by Add; decal offsets depend on it.
        /// </summary>
        public int NumIndices { get; set; } = 0;
        public List<DecalData> Decals { get; } = new List<DecalData>();
        public int? LodBias { get; set; }

        /// <summary>
        /// Vertices for basic geometry physics. If these are not included, basic geometry physics will not be
        /// enabled for this model. For that use case, physics are enabled when the geometry is added to the world
        /// and disabled when the geometry is removed.
        /// </summary>
        public List<vec3> PhysModelVertices { get; set; } = null;

        /// <summary>
        /// Model indices for basic geometry physics. Normal models should not include these.
        /// </summary>
        public List<int> PhysModelIndices { get; set; } = null;
        
        /// <summary>
        /// Type of Geometry based physics
        /// </summary>
        public PhysModelType PhysModelType { get; set; }
        
        /// <summary>
        /// Family
        /// </summary>
        public FamilyClass FamilyClass { get; set; }
        
        /// <summary>
        /// Billboard
        /// </summary>
        public BillboardType BillboardFlags { get; set; }
    }
}
