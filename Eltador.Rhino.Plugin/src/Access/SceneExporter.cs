/*
 * Converts a Rhino document into a tree of scene nodes. ExportDocument gathers top-level objects
 * and passes them to ConvertObjects, which sends block instances to ConvertInstanceObject and
 * everything else to ConvertObject. Instance definitions are converted once per definition cache
 * and reused, so a block placed many times shares one definition. Plain objects become mesh sets
 * built from their render meshes, or instance references when the injected instance cache maps
 * them to a block. The lights container from LightExporter is appended last, and the root node
 * carries the unit and axis transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using GlmSharp;

namespace Access
{
    public class SceneExporter
    {
        readonly LightExporter lightExporter;
        /// <summary>
        /// Decides which objects are emitted as references to a block instead of as meshes, and
        /// supplies the transform for those references.
        /// </summary>
        readonly IInstanceCache instanceCache;

        public SceneExporter(LightExporter lightExporter, IInstanceCache instanceCache)
        {
            this.lightExporter = lightExporter;
            this.instanceCache = instanceCache;
        }

        const MeshType MESHTYPE = MeshType.Render;

        /// <summary>
        /// Axis remap built from X, -Z and Y; every export shares it, and ComputeUnitTransform
        /// combines it with unit scaling.
        /// </summary>
        static readonly mat4 worldTransformation = new mat4(vec3.UnitX, -vec3.UnitZ, vec3.UnitY);
        public static mat4 WorldTransformation => worldTransformation;

        public SceneNode ConvertObject(RhinoObject rhinoObject)
        {
            SceneContent itemContent;
            mat4 contentTransformation = mat4.Identity;
            // When the cache maps the object to a block, the content is a reference to that block
            // id and the transform comes from the cache applied to the identity; otherwise the
            // object's render meshes are converted.
            if (this.instanceCache.TryGetObjectBlocks(rhinoObject, out Guid blockGuid))
            {
                itemContent = new InstanceReference(blockGuid);
                contentTransformation = this.instanceCache.GetBlockTransformation(contentTransformation);
            }
            else
            {
                itemContent = CreateMeshObject(rhinoObject);
            }

            // CreateMeshObject returns null when no usable mesh exists, and ConvertObjects then
            // leaves the object out.
            if (itemContent == null)
                return null;

            var idstruct = new SceneDefinition()
            {
                Id = new ObjectId(rhinoObject.Id),
                Content = itemContent
            };

            var layer = rhinoObject.Document.Layers[rhinoObject.Attributes.LayerIndex];

            return new SceneNode()
            {
                Id = new ObjectId(rhinoObject.Id),
                IsVisible = !rhinoObject.IsHidden,
                IsLayerVisible = layer.IsVisible,
                Layer = new ObjectId(layer.Id),
                Definition = idstruct,
                Transformation = contentTransformation,
            };
        }

        private MeshSet CreateMeshObject(RhinoObject rhinoObject)
        {
            // The front material is read with backside adjustment and the back material without
            // it; every mesh of the object shares both.
            var materialFront = ConvertMaterial(rhinoObject.GetMaterial(true));
            var materialBack = ConvertMaterial(rhinoObject.GetMaterial(adjustForBacksideVisibility: false));
            var solidList = new List<MeshContent>();

            int index = 0;
            // The index counts only meshes that are kept, so mesh ids run (objectId,0),
            // (objectId,1) and so on without gaps, even when null or empty meshes are skipped.
            foreach (Mesh mesh in rhinoObject.GetMeshes(MESHTYPE))
            {
                if (mesh == null)
                    continue;
                if (mesh.Vertices.Count == 0)
                    continue;

                // Convert geometry
                var points = mesh.Vertices.Select(v => GeometryConverter.ToGlm(v)).ToArray();
                var normals = mesh.Normals.Select(v => GeometryConverter.ToGlm(v)).ToArray();
                // UVs are used only when there is exactly one per vertex; otherwise every vertex
                // gets (0,0), so the array always has the same length as points.
                var uvsFront = (mesh.TextureCoordinates.Count == mesh.Vertices.Count ? mesh.TextureCoordinates.Select(v => GeometryConverter.ToGlm(v)) : Enumerable.Repeat(vec2.Zero, mesh.Vertices.Count)).ToArray();

                // Extract mesh triangles
                var triangleIndices = new List<int>();

                foreach (var face in mesh.Faces)
                {
                    triangleIndices.AddRange(new[] { face.A, face.B, face.C });
                    // Quads are split along the A-C diagonal: a quad with vertices 0,1,2,3 yields
                    // triangles 0,1,2 and 0,2,3.
                    if (face.IsQuad)
                        triangleIndices.AddRange(new[] { face.A, face.C, face.D });
                }

                var meshGeometry = new MeshContent
                {
                    Id = new ObjectId(new CompositeKey<Guid, int>(rhinoObject.Id, index)),
                    MaterialFront = materialFront,
                    MaterialBack = materialBack,
                    Points = points,
                    Normals = normals,
                    UvsFront = uvsFront,
                    TriangleIndices = triangleIndices.ToArray(),
                    IsVisible = true,
                    IsLayerVisible = true
                };
                solidList.Add(meshGeometry);
                index++;
            }

            // An object without any non-empty render mesh produces null rather than an empty set.
            if (solidList.Count == 0)
                return null;

            return new MeshSet
            {
                Faces = solidList.ToArray(),
            };
        }

        public SceneNode ExportDocument(RhinoDoc rhinoDocument)
        {
            // Instance definition geometry is excluded here; it is reached only through the
            // instance objects that place it, via ConvertInstanceDefinition.
            var objects = rhinoDocument.Objects.AllObjectsSince(0)
                .Where(ro => !ro.IsDeleted && !ro.IsInstanceDefinitionGeometry)
                .ToList();

#pragma warning disable 618
            var meshInstances = RhinoObject.GetRenderMeshes(objects, true, false);
#pragma warning restore 618

            var transformation = ComputeUnitTransform(rhinoDocument);

            // A fresh DefinitionCache for each export means definitions are shared within one
            // export only.
            var rootDefinition = ConvertObjects(new DefinitionCache(), objects);
            var lightsDefinition = this.lightExporter.ConvertLights(rhinoDocument);

            // Lights are appended after all object nodes, so the lights container is always the
            // last child of the root.
            rootDefinition.SubInstances = rootDefinition.SubInstances.Concat(new[] { lightsDefinition }).ToArray();

            // ConvertObjects leaves the id unset, so the root definition receives its special id
            // here.
            rootDefinition.Id = ObjectId.SpecialRootDefinition;

            return new SceneNode
            {
                Id = ObjectId.SpecialRootInstance,
                Definition = rootDefinition,
                Transformation = transformation,
                IsVisible = true,
                IsLayerVisible = true,
            };
        }

        /// <summary>
        /// Multiplies the model-to-meter scale factor by the axis remap, e.g. a millimetre document
        /// scales by 0.001. Because the scale is uniform, its order relative to the remap doesn't
        /// change the result.
        /// </summary>
        public mat4 ComputeUnitTransform(RhinoDoc rhinoDocument)
            => mat4.Scale((float)Rhino.RhinoMath.UnitScale(rhinoDocument.ModelUnitSystem, UnitSystem.Meters)) * WorldTransformation;

        /// <summary>
        /// Create a <see cref="SceneDefinition"/> object out of an arbitrary instance definition
        /// using the appropriate steps and caching.
        /// </summary>
        /// <param name="store">Instance definition information storage.</param>
        public SceneDefinition ConvertInstanceDefinition(IDefinitionCache store, InstanceDefinition definition)
        {
            var definitionId = new ObjectId(definition.Id);
            // A cache hit returns the same definition object, so every placement of a block shares
            // it.
            if (store.TryGetDefinition(definitionId, out SceneDefinition resultDefinition))
                return resultDefinition;

            resultDefinition = ConvertObjects(store, definition.GetObjects());
            resultDefinition.Id = definitionId;
            // The definition is stored only after its objects are converted; any nested blocks
            // inside it are converted and cached first through ConvertObjects.
            store[definitionId] = resultDefinition;

            return resultDefinition;
        }

        /// <summary>
        /// Create a <see cref="SceneDefinition"/> object out of an arbitrary collection of
        /// <see cref="RhinoObject"/> instances, handling sub instances appropriately.
        /// </summary>
        /// <param name="store">Instance definition information storage.</param>
        public SceneDefinition ConvertObjects(IDefinitionCache store, IEnumerable<RhinoObject> objects)
        {
            var contentList = new List<SceneNode>();

            foreach (RhinoObject rhinoObject in objects)
            {
                switch (rhinoObject)
                {
                    // Instance objects are always added, since ConvertInstanceObject never returns
                    // null; other objects are added only when they produce content.
                    case InstanceObject instanceObject:
                        contentList.Add(ConvertInstanceObject(store, instanceObject));
                        break;
                    default:
                        var instance = ConvertObject(rhinoObject);
                        if (instance != null)
                            contentList.Add(instance);
                        break;
                }
            }

            // The definition's id is left for the caller to set.
            return new SceneDefinition
            {
                SubInstances = contentList.ToArray(),
            };
        }

        /// <summary>
        /// Create a <see cref="SceneNode"/> object out of an arbitrary <see cref="InstanceObject"/>,
        /// handling sub instances appropriately, including transformations.
        /// </summary>
        /// <param name="store">Instance definition information storage.</param>
        public SceneNode ConvertInstanceObject(IDefinitionCache store, InstanceObject instanceObject)
        {
            var layer = instanceObject.Document.Layers[instanceObject.Attributes.LayerIndex];

            return new SceneNode
            {
                Id = new ObjectId(instanceObject.Id),
                Definition = ConvertInstanceDefinition(store, instanceObject.InstanceDefinition),
                Transformation = GeometryConverter.ToGlm(instanceObject.InstanceXform),
                IsVisible = !instanceObject.IsHidden,
                IsLayerVisible = layer.IsVisible,
                Layer = new ObjectId(layer.Id),
            };
        }

        public Dictionary<Guid, Guid[]> CollectTextureMappings(RhinoDoc rhinoDocument)
        {
            var textureDependencies = new Dictionary<Guid, Guid[]>();

            // Unlike ExportDocument, this query also includes instance definition geometry.
            var objects = rhinoDocument.Objects.AllObjectsSince(0)
                .Where(ro => !ro.IsDeleted);
            foreach (var rhinoObject in objects)
                SetTextureDependency(rhinoObject, ref textureDependencies);

            return textureDependencies;
        }

        static ObjectId ConvertMaterial(Material material)
        {
            // Missing materials, and materials with an empty id, map to ObjectId.Empty.
            if (material == null || material.Id == Guid.Empty)
                return ObjectId.Empty;
            return new ObjectId(material.Id);
        }

        private static void SetTextureDependency(RhinoObject rhinoObject, ref Dictionary<Guid, Guid[]> textureDependencies)
        {
            var textureIds = new List<Guid>();

            // Channels whose mapping is null are skipped, so an object with no mappings still gets
            // an entry holding an empty array.
            foreach (int textureChannel in rhinoObject.GetTextureChannels())
            {
                var texture = rhinoObject.GetTextureMapping(textureChannel);
                if (texture != null)
                    textureIds.Add(texture.Id);
            }

            // Entries are keyed by object id, and a later write for the same id replaces the
            // earlier array.
            textureDependencies[rhinoObject.Id] = textureIds.ToArray();
        }
    }
}
