using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using RhinoMath = Rhino.RhinoMath;

namespace ClippingPlanes
{
    /// <summary>
    /// Provides methods to convert rhinocommon geometry into serializable scene format
    /// </summary>
    public class SceneTransform
    {
        private readonly LightExporter _lightExporter;
        private readonly AssetInstancePlacer _assetPlacer;
        private const MeshType DEFAULT_MESH_TYPE = MeshType.Render;

        public SceneTransform(LightExporter lightExporter, AssetInstancePlacer assetPlacer)
        {
            _lightExporter = lightExporter;
            _assetPlacer = assetPlacer;
        }

        /// <summary>
        /// The columns send document X to X, Y to -Z and Z to Y, turning the Z-up document frame
        /// into a Y-up one.
        /// </summary>
        private static readonly mat4 RhinoBasedWorldTransformation = new mat4(vec3.UnitX, -vec3.UnitZ, vec3.UnitY);

        public static mat4 WorldTransformation => RhinoBasedWorldTransformation;

        /// <summary>
        /// Converts given rhino object to serialized instance
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>The rhino compatible instance object</returns>
        public SceneInstance BuildObjectNode(RhinoObject obj)
        {
            LightContent source;
            var transformation = mat4.Identity;

            Guid blockId;
            // Objects that map to an asset become a reference to it instead of carrying their own
            // mesh data.
            if (_assetPlacer.TryGetAssetId(obj, out blockId))
            {
                source = new ObjectReference(blockId);
                transformation = _assetPlacer.ScaleToModelUnits(transformation);
            }
            else
            {
                source = ToSerializableMeshDefinition(obj);
            }

            if (null == source)
                return null;

            // The definition and the instance carry the same object id.
            var reference = new SceneDefinition { Id = new MaterialKey(obj.Id), Content = source };
            var layer = obj.Document.Layers[obj.Attributes.LayerIndex];
            return new SceneInstance
            {
                Id = new MaterialKey(obj.Id),
                IsVisible = !obj.IsHidden,
                IsLayerVisible = layer.IsVisible,
                Layer = new MaterialKey(layer.Id),
                Definition = reference,
                Transformation = transformation
            };
        }

        /// <summary>
        /// Converts given rhino object to serializable mesh definition object
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>the mesh definition object of the rhino object</returns>
        private MeshContent ToSerializableMeshDefinition(RhinoObject obj)
        {
            // Both materials are resolved once and shared by every mesh part of the object.
            var defaultSurfaceMaterial = ExportIdentifiableMaterial(obj.GetMaterial(true));
            var defaultBackSurfaceMaterial = ExportIdentifiableMaterial(obj.GetMaterial(false));
            var meshes = new List<MeshPart>();
            var counter = 0;
            foreach (var mesh in obj.GetMeshes(DEFAULT_MESH_TYPE))
            {
                // Null and vertex-less meshes are skipped before the counter advances, so part ids
                // stay consecutive over the kept meshes.
                if (mesh == null || mesh.Vertices.Count == 0) continue;
                var vertexPositions = mesh.Vertices.Select<Point3f, vec3>(CoordinateConverter.ToVec3).ToArray();
                var vertexNormals = mesh.Normals.Select<Vector3f, vec3>(CoordinateConverter.ToVec3).ToArray();
                // UVs are used only when there is exactly one per vertex. Otherwise every vertex
                // gets a zero UV, so the UV array always matches the position array in length.
                var uvs = (mesh.TextureCoordinates.Count == mesh.Vertices.Count
                              ? mesh.TextureCoordinates.Select<Point2f, vec2>(CoordinateConverter.ToVec2)
                              : Enumerable.Repeat(vec2.Zero, mesh.Vertices.Count)).ToArray();
                var indices = new List<int>();
                foreach (var face in mesh.Faces)
                {
                    // Each face yields triangle A,B,C. A quad also yields A,C,D, so a quad becomes
                    // six indices.
                    indices.AddRange(new[] { face.A, face.B, face.C });
                    if (face.IsQuad) indices.AddRange(new[] { face.A, face.C, face.D });
                }

                var faceData = new MeshPart
                {
                    Id = new MaterialKey(new IdIndexPair<Guid, int>(obj.Id, counter)),
                    MaterialFront = defaultSurfaceMaterial,
                    MaterialBack = defaultBackSurfaceMaterial,
                    Points = vertexPositions,
                    Normals = vertexNormals,
                    UvsFront = uvs,
                    TriangleIndices = indices.ToArray(),
                    IsVisible = true,
                    IsLayerVisible = true,
                };
                meshes.Add(faceData);
                counter++;
            }

            // Null when no mesh was usable. BuildObjectNode then returns null and the object is
            // left out of its definition.
            return 0 == meshes.Count ? null : new MeshContent { Faces = meshes.ToArray() };
        }

        /// <summary>
        /// Converts the given document to a root serializable mesh definitions with preconfigured rhino render meshes.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>The document root instance (which is the root entry to all other meshes form the rhino document)</returns>
        public SceneInstance ExportDocument(RhinoDoc document)
        {
            // Block definition geometry is excluded here because it is reached through the
            // instances that reference it.
            var rhinoobjects = document.Objects.AllObjectsSince(0).Where(obj => !obj.IsDeleted && !obj.IsInstanceDefinitionGeometry).ToList();
            // Passing true lets render meshes be created, so the later render-mesh lookups per
            // object can find them.
            var objRefs = RhinoObject.GetRenderMeshes(rhinoobjects, true, false);
            var transformation = GetDocumentTransform(document);
            var defNode = BuildSceneDefinition(new TransientSceneCache(), rhinoobjects);

            var instance = _lightExporter.ExportLights(document);
            // Lights go under the root definition, so they receive the same unit scale and axis
            // swap as the geometry.
            defNode.SubInstances = defNode.SubInstances.Concat(new[] { instance }).ToArray();
            // Overrides the plain id given by BuildSceneDefinition so the root can be recognised.
            defNode.Id = MaterialKey.SpecialRootDefinition; // root special definition id
            return new SceneInstance
            {
                Id = MaterialKey.SpecialRootInstance, // instance sub id pointing to the definition
                Definition = defNode,
                Transformation = transformation,
                IsVisible = true,
                IsLayerVisible = true
            };
        }

        public mat4 GetDocumentTransform(RhinoDoc document)
        {
            // Converts model units to metres after the axis swap. For millimetres the factor is
            // 0.001, so a point 2500 units along document Z ends up at 2.5 on Y.
            return mat4.Scale((float)RhinoMath.UnitScale(document.ModelUnitSystem, UnitSystem.Meters)) * WorldTransformation;
        }


        /// <summary>
        /// Converts an instance definition into its equivalent serializable mesh definition recursively (child defs are also converted)
        /// </summary>
        /// <param name="cache">The cache.</param>
        /// <param name="definition">The definition.</param>
        /// <returns></returns>
        public SceneDefinition BuildDefinition(SceneCache cache, InstanceDefinition definition)
        {
            var id = new MaterialKey(definition.Id);
            SceneDefinition meshDefinition;
            // A block used by several instances, or nested in other blocks, is built once. Every
            // instance then shares the same cached definition node.
            if (cache.TryGetMeshDefinition(id, out meshDefinition))
                return meshDefinition;
            meshDefinition = BuildSceneDefinition(cache, definition.GetObjects());
            meshDefinition.Id = id;
            cache[id] = meshDefinition;
            return meshDefinition;
        }

        /// <summary>
        /// Creates the definition for instances out of a list of rhino objects
        /// </summary>
        /// <param name="cache">The cache.</param>
        /// <param name="objects">The objects.</param>
        /// <returns>Mesh definition instance</returns>
        public SceneDefinition BuildSceneDefinition(SceneCache cache, IEnumerable<RhinoObject> objects)
        {
            var instances = new List<SceneInstance>();
            foreach (var obj in objects)
            {
                var instanceObject = obj as InstanceObject;
                if (null != instanceObject)
                    instances.Add(BuildInstanceNode(cache, instanceObject));
                else
                {
                    var meshobj = BuildObjectNode(obj);
                    if (null != meshobj)
                        instances.Add(meshobj);
                }
            }

            return new SceneDefinition
            {
                SubInstances = instances.ToArray()
            };
        }

        /// <summary>
        /// Creates a serializable instance out of a rhino instance object
        /// </summary>
        /// <param name="cache">The cache.</param>
        /// <param name="obj">The object.</param>
        /// <returns>object instance</returns>
        public SceneInstance BuildInstanceNode(SceneCache cache, InstanceObject obj)
        {
            var layer = obj.Document.Layers[obj.Attributes.LayerIndex];
            return new SceneInstance
            {
                Id = new MaterialKey(obj.Id),
                Definition = BuildDefinition(cache, obj.InstanceDefinition),
                Transformation = CoordinateConverter.ToMat4(obj.InstanceXform),
                IsVisible = !obj.IsHidden,
                IsLayerVisible = layer.IsVisible,
                Layer = new MaterialKey(layer.Id)
            };
        }

        /// <summary>
        /// Collects all texture mapping ids of the document objects as dictionary keyed by object id
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>dictionary with object guids referring to their texture mapping ids</returns>
        public Dictionary<Guid, Guid[]> GetObjectTextureMap(RhinoDoc document)
        {
            var table = new TextureTable { Entries = new Dictionary<Guid, Guid[]>() };
            // Unlike ExportDocument, block definition geometry is included here.
            var rhinoobjects = document.Objects.AllObjectsSince(0).Where(obj => !obj.IsDeleted).ToList();

            foreach (var obj in rhinoobjects)
            {
                CollectTextureSlotsForObject(obj, ref table);
            }

            return table.Entries;
        }

        /// <summary>
        /// Converts given material to an identifiable material based on its id
        /// </summary>
        /// <param name="material">The material.</param>
        /// <returns>identifiable material conversion</returns>
        private static MaterialKey ExportIdentifiableMaterial(Material material)
        {
            // A missing material and one with an empty id both map to MaterialKey.Empty.
            if (null == material || material.Id == Guid.Empty) return MaterialKey.Empty;
            return new MaterialKey(material.Id);
        }

        /// <summary>
        /// Collects all texture slots for an object by looping over all texture slots and collecting the bound texture mapping ids
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="result">Reference result cache holder</param>
        private static void CollectTextureSlotsForObject(RhinoObject obj, ref TextureTable result)
        {
            var mappingIds = new List<Guid>();
            foreach (var channel in obj.GetTextureChannels())
            {
                var mapping = obj.GetTextureMapping(channel);
                if (null == mapping) continue;
                mappingIds.Add(mapping.Id);
            }
            // Every visited object gets an entry, with an empty array when no channel has a
            // mapping.
            result.Entries[obj.Id] = mappingIds.ToArray();
        }

        /// <summary>
        /// The struct only wraps the dictionary. Entries added through the ref parameter land in
        /// the dictionary that GetObjectTextureMap returns.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        private struct TextureTable
        {
            public Dictionary<Guid, Guid[]> Entries;
        }
    }
}
