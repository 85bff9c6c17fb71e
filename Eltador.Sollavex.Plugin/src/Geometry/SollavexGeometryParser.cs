/*
 * Converts host tessellations into exported model definitions, and host objects into instances
 * that reference them. CreateTessellations runs first and builds a lookup from tessellation id to
 * one exported tessellation per subpart. CreateObjects uses that lookup to give each object a
 * parent instance whose sub-instances point at those shared definitions. Geometry and materials
 * are matched by subpart index: subpart n gets sub-instance n and the object's n-th material id.
 */
using System.Linq;
using Eltador.Cad.ExportedWorld;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Geometry
{
    /// <summary>
    /// Turns the host's tessellations and render objects into exported world definitions and
    /// instances. Each tessellation subpart becomes one definition whose points are stored relative
    /// to their bounding box centre (single precision keeps its detail); the object instance puts
    /// the centre back and carries one material per subpart.
    /// </summary>
    public class SollavexGeometryParser : ISollavexGeometryParser
    {
        public ExportedTessellations CreateTessellations(Tessellation[] tessellation)
        {
            // Keyed by tessellation id, so two tessellations with the same id make ToDictionary
            // throw; a subpart's position in the array becomes its index in the id.
            return new ExportedTessellations(tessellation.ToDictionary(
                t => t.Id,
                t => t.Subparts.Select((subpart, index) => CreateTessellation(t.Id, index, subpart)).ToArray()));
        }

        private static ExportedTessellation CreateTessellation(VgsId tessellationId, int subpartIndex, TessellationSubpart subpart)
        {
            // The centre stays in double precision on the returned tessellation, so CreateObject
            // can undo the shift with a translation.
            var translation = GetCenter(subpart.Points);
            var id = new ExportId(new SubpartId(tessellationId, subpartIndex));

            // Each ivec3 triangle becomes three consecutive indices: triangles (0,1,2) and (2,1,3)
            // give 0,1,2,2,1,3. Null normals or UVs stay null, and the same UVs serve both sides.
            // Both side materials defer to the instance, which CreateObject gives one material per
            // subpart.
            var face = new ExportedFace
            {
                Id = id,
                Points = subpart.Points.Select(p => (vec3)(p - translation)).ToArray(),
                Normals = subpart.Normals?.Select(n => (vec3)n).ToArray(),
                TriangleIndices = subpart.Triangles.SelectMany(t => new[] { t.x, t.y, t.z }).ToArray(),
                UvsFront = subpart.Uvs?.Select(uv => (vec2)uv).ToArray(),
                UvsBack = subpart.Uvs?.Select(uv => (vec2)uv).ToArray(),
                MaterialFront = ExportId.UseParentMaterial,
                MaterialBack = ExportId.UseParentMaterial,
                IsVisible = true,
                IsLayerVisible = true
            };

            var definition = new ExportedModelDefinition
            {
                Id = id,
                Content = new ExportedGeometry { Faces = [face] }
            };

            return new ExportedTessellation(definition, translation, subpart);
        }

        private static dvec3 GetCenter(dvec3[] points)
        {
            // With no points there is no shift.
            if (points == null || points.Length == 0)
            {
                return dvec3.Zero;
            }

            // Starts from the first point rather than zero, so a box away from the origin is
            // measured correctly; for (0,0,0) and (2,4,-6), min becomes (0,0,-6), max becomes
            // (2,4,0) and the centre is (1,2,-3).
            var min = points[0];
            var max = points[0];
            foreach (var p in points)
            {
                min = new dvec3(System.Math.Min(min.x, p.x), System.Math.Min(min.y, p.y), System.Math.Min(min.z, p.z));
                max = new dvec3(System.Math.Max(max.x, p.x), System.Math.Max(max.y, p.y), System.Math.Max(max.z, p.z));
            }

            return (min + max) * 0.5;
        }

        public ExportedModelInstance[] CreateObjects(SollavexObject[] objects, ExportedTessellations tessellation)
        {
            // Objects whose tessellation is unknown are skipped.
            return objects
                .Where(o => tessellation.ContainsKey(o.TessellationId))
                .Select(o => CreateObject(o, tessellation[o.TessellationId]))
                .ToArray();
        }

        public ExportedModelInstance CreateObject(SollavexObject sollavexObject, ExportedTessellation[] tessellations)
        {
            // Only billboard proxies with auto-rotation select the shadows-face-camera
            // configuration; other proxies and plain objects get none.
            var billboard = sollavexObject.ProxyData is BillBoard { AutoRotate: true }
                ? BillboardConfiguration.BillboardShadowsFaceCamera
                : BillboardConfiguration.NoBillboard;

            var subInstances = tessellations.Select((part, index) =>
            {
                // Subparts beyond the last material id reuse the last one, as material changes do.
                var materialIndex = System.Math.Min(sollavexObject.MaterialIds.Length - 1, index);
                var material = materialIndex == -1 ? ExportId.Empty : new ExportId(sollavexObject.MaterialIds[materialIndex]);

                // The translation puts the subpart's bounding box centre back, undoing the shift
                // made in CreateTessellation.
                return new ExportedModelInstance
                {
                    Id = new ExportId(new SubpartId(sollavexObject.Id, index)),
                    // A billboard gets its own copy of the shared subpart geometry.
                    Definition = billboard == BillboardConfiguration.NoBillboard || part.Definition.Content is not ExportedGeometry geometry
                        ? part.Definition
                        : part.Definition with { Content = geometry with { BillboardConfiguration = billboard } },
                    Transformation = dmat4.Translate(part.GeometryTranslation),
                    FrontMaterial = material,
                    BackMaterial = material,
                    IsVisible = true,
                    IsLayerVisible = true
                };
            }).ToArray();

            // The parent carries the object's own transform and shares the object id with its
            // definition; objects with site model proxy data are marked as site family.
            return new ExportedModelInstance
            {
                Id = new ExportId(sollavexObject.Id),
                Definition = new ExportedModelDefinition
                {
                    Id = new ExportId(sollavexObject.Id),
                    SubInstances = subInstances
                },
                Transformation = sollavexObject.Transform,
                FamilyClass = sollavexObject.ProxyData is SiteModel ? FamilyClass.SITE : FamilyClass.UNDEFINED,
                IsVisible = true,
                IsLayerVisible = true
            };
        }
    }
}
