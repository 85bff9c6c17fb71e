/*
 * Turns an exported world's model tree into flat world data: a material table, converted contents
 * keyed by content id, and instances that point at those contents. The one-argument ConvertWorld
 * builds a full snapshot from scratch. The three-argument overload builds a delta against a base
 * world, using reference counts stored in ExtraData to decide which contents and external material
 * sets appear or disappear. Each pass stores fresh ExtraData on the world it converts, so that
 * world can serve as the base of the next delta. The FlatWorldContext is shared across calls for
 * id mapping and the cache of converted contents.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using GlmSharp;
using Eltador.WorldExport;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Cad.FlatWorld;

using ExportedWorld = Eltador.Cad.ExportedWorld.ExportedWorld;

public static class FlatWorldConverterFromExportedWorld {

    /// <summary>
    /// Builds a full snapshot by diffing the geometry against an empty tree, so every model counts
    /// as added. Materials and instances use Add, which throws on a duplicate id; contents use the
    /// indexer because several paths may share one definition.
    /// </summary>
    public static FlatWorldSnapshot ConvertWorld(ExportedWorld world, FlatWorldContext worldContext) {
        var materials = ImmutableDictionary.CreateBuilder<FlatWorldMaterialId, WorldGraphMaterial>();
        var contents = ImmutableDictionary.CreateBuilder<FlatWorldContentId, ExportedModelContent>();
        var instances = ImmutableDictionary.CreateBuilder<FlatWorldContentInstanceId, FlatWorldContentInstance>();

        // The array is materialized here because it feeds both CreateExtraWorldData and the loop
        // below.
        var models = new TreeDifferences(null, world.Geometry).AddedModels.ToArray();

        foreach (var mat in world.Materials)
            materials.Add(CreateFlatWorldMaterial(mat, worldContext));

        // Fills ExtraData only if it is still null, leaving the world ready to act as a delta
        // base. Each key is a whole material dictionary from an external document, and all of its
        // entries are added to the table.
        foreach (var d in (world.ExtraData ??= CreateExtraWorldData(models)).ExternalMaterialRefCounts.Keys)
        foreach (var mat in d)
            materials.Add(CreateFlatWorldMaterial(mat, worldContext));

        foreach (var model in models) {
            var c = ConvertFlatWorldContent(model.Definition, worldContext);
            
            // A shared definition yields the same id and cached content each time, so overwriting
            // is harmless.
            contents[c.Key] = c.Value;

            var i = CreateFlatWorldInstance(model, worldContext);

            instances.Add(i.Key, i.Value);
        }

        return new FlatWorldSnapshot {
            Materials = materials.ToImmutable(),
            Contents = contents.ToImmutable(),
            Instances = instances.ToImmutable()
        };
    }

    /// <summary>
    /// Counts how many paths use each definition and each external material dictionary. The delta
    /// overload later adjusts these counts. Dictionaries are keyed by object reference, so two
    /// separate dictionaries holding equal entries are counted separately.
    /// </summary>
    private static ExportedWorld.ExtraDataContainer CreateExtraWorldData(PathedModelDefinition[] models) {
        var definitions = ImmutableDictionary.CreateBuilder<EntityPath, ExportedModelDefinition>();
        var definitionRefCounts = ImmutableDictionary.CreateBuilder<ExportedModelDefinition, int>();
        var externalMaterials = ImmutableDictionary.CreateBuilder<Dictionary<ExportId, WorldGraphMaterial>, int>();

        foreach (var model in models) {
            definitions[model.Path] = model.Definition;
            definitionRefCounts.TryGetValue(model.Definition, out var refCount);
            definitionRefCounts[model.Definition] = refCount + 1;
            if (model.Definition.Content is ExportedGeometryFromExternalDocument geofromext) {
                var mats = geofromext.Materials;
                externalMaterials.TryGetValue(mats, out var refcount2);
                externalMaterials[mats] = refcount2 + 1;
            }
        }

        return new ExportedWorld.ExtraDataContainer {
            Definitions = definitions.ToImmutable(),
            DefinitionRefCounts = definitionRefCounts.ToImmutable(),
            ExternalMaterialRefCounts = externalMaterials.ToImmutable()
        };
    }

    /// <summary>
    /// Requires baseWorld to have been converted before, so that its ExtraData exists; otherwise
    /// this throws ArgumentException. Removed paths are processed before added models. If a
    /// definition used once is removed and then added again within the same delta, its count drops
    /// to 0 and returns to 1, so it is reported neither as removed nor as new.
    /// </summary>
    public static FlatWorldDelta ConvertWorld(ExportedWorld world, ExportedWorld baseWorld, FlatWorldContext worldContext) {
        var extraData = baseWorld.ExtraData ?? throw new ArgumentException("baseWorld must have been processed", nameof(baseWorld));
        
        var definitions = extraData.Definitions.ToBuilder();
        var definitionRefCounts = extraData.DefinitionRefCounts.ToBuilder();
        var externalMaterials = extraData.ExternalMaterialRefCounts.ToBuilder();


        var differences = new TreeDifferences(baseWorld.Geometry, world.Geometry);

        var models = differences.AddedModels.ToArray();

        var newContents = ImmutableDictionary.CreateBuilder<FlatWorldContentId, ExportedModelContent>();
        var newInstances = ImmutableDictionary.CreateBuilder<FlatWorldContentInstanceId, FlatWorldContentInstance>();

        var removedInstances = new List<FlatWorldContentInstanceId>();

        // Base materials that are missing from the new world, or whose value differs, are reported
        // as removed. Their ids are resolved through GetMaterialId.
        var newMaterials = baseWorld.Materials.Where(x => !(world.Materials.TryGetValue(x.Key, out var y) && y == x.Value))
            .Select(x => worldContext.GetMaterialId(x.Key))
            .ToList();
        // New or changed world materials are re-emitted in the snapshot. A changed material
        // therefore shows up in both the removed and the added lists.
        var added_materials = world.Materials.Where(x => !(baseWorld.Materials.TryGetValue(x.Key, out var y) && y == x.Value))
            .Select(x => CreateFlatWorldMaterial(x, worldContext))
            .ToList();
        var actual_added_materials = new Dictionary<FlatWorldMaterialId, WorldGraphMaterial>();

        foreach (var remp in differences.RemovedPaths) {
            // Throws KeyNotFoundException if the removed path was never recorded in the base
            // ExtraData.
            var rem = definitions[remp];
            definitions.Remove(remp);

            definitionRefCounts[rem]--;

            removedInstances.Add(worldContext.GetInstanceId(remp));
            if (rem.Content is ExportedGeometryFromExternalDocument geofromext) {
                var mats = geofromext.Materials;
                externalMaterials[mats]--;
            }
        }

        foreach (var model in models) {
            if (model.Definition.Content is ExportedGeometryFromExternalDocument geofromext) {
                var mats = geofromext.Materials;
                // Only a dictionary that is not tracked at all has its materials emitted. One
                // still present with count 0 after removals is reused as is.
                if (!externalMaterials.TryGetValue(mats, out var refcount2)) {
                    foreach (var x in mats) {
                        var mat = CreateFlatWorldMaterial(x, worldContext);
                        actual_added_materials.Add(mat.Key, mat.Value);
                    }
                }
                externalMaterials[mats] = refcount2 + 1;
            }

            var c = ConvertFlatWorldContent(model.Definition, worldContext);
            
            definitions[model.Path] = model.Definition;

            // Content is emitted only for a definition that no path references yet. For example, a
            // count of 2 becomes 1 after one removal and 2 after one addition, and nothing new is
            // sent.
            if (!definitionRefCounts.TryGetValue(model.Definition, out var refCount)) {
                newContents[c.Key] = c.Value;
            }

            definitionRefCounts[model.Definition] = refCount + 1;

            var i = CreateFlatWorldInstance(model, worldContext);

            newInstances[i.Key] = i.Value;
        }

        // Sets whose count reached zero are dropped, and all of their materials are reported as
        // removed.
        var blatedRefcountPaths = externalMaterials.Where(x => x.Value == 0).Select(x => x.Key).ToList();
        externalMaterials.RemoveRange(blatedRefcountPaths);
        var blatedMaterials = blatedRefcountPaths.SelectMany(x => x).Select(x => worldContext.GetMaterialId(x.Key)).ToList();

        // Definitions no longer referenced by any path become removed contents, with ids taken
        // from the context.
        var blatedRefcounts = definitionRefCounts.Where(x => x.Value == 0).Select(x => x.Key).ToList();
        definitionRefCounts.RemoveRange(blatedRefcounts);

        // The updated counts are stored on the new world so that it can be the base for the next
        // call.
        world.ExtraData = new ExportedWorld.ExtraDataContainer {
            Definitions = definitions.ToImmutable(),
            DefinitionRefCounts = definitionRefCounts.ToImmutable(),
            ExternalMaterialRefCounts = externalMaterials.ToImmutable()
        };

        return new FlatWorldDelta {
            RemovedMaterials = newMaterials.Concat(blatedMaterials).ToArray(),
            RemovedContents = blatedRefcounts.Select(worldContext.GetContentId).ToArray(),
            RemovedInstances = removedInstances.ToArray(),
            NewSnapshot = new FlatWorldSnapshot {
                Materials = added_materials.Concat(actual_added_materials).ToImmutableDictionary(x => x.Key, x => x.Value),
                Contents = newContents.ToImmutable(),
                Instances = newInstances.ToImmutable()
            }
        };
    }

    /// <summary>
    /// Three sentinel export ids map to flat-world sentinels; every other id is mapped through the
    /// context.
    /// </summary>
    private static FlatWorldMaterialId ConvertMaterialIdReference(ExportId id, FlatWorldContext worldContext) {
        if (id == ExportId.Empty)
            return FlatWorldMaterialId.NoMaterialAssigned;
        if (id == ExportId.NoMaterial)
            return FlatWorldMaterialId.HideThisSideOfFace;
        if (id == ExportId.UseParentMaterial)
            return FlatWorldMaterialId.UseParentMaterial;

        return worldContext.GetMaterialId(id);
    }

    /// <summary>
    /// An empty export id means no group and becomes group 0 without consulting the context.
    /// </summary>
    private static FlatWorldAssetGroupId ConvertAssetGroupId(ExportId id, FlatWorldContext worldContext) {
        if (id == ExportId.Empty)
            return new FlatWorldAssetGroupId(0);

        return worldContext.MapAssetGroupId(id);
    }

    private static FlatWorldContentInstanceId ConvertInstanceId(EntityPath id, FlatWorldContext worldContext) {
        return worldContext.MapInstanceId(id);
    }

    private static KeyValuePair<FlatWorldContentId, ExportedModelContent> ConvertFlatWorldContent(ExportedModelDefinition definition, FlatWorldContext worldContext) {
        var id = worldContext.MapContentId(definition);
        // The conversion is cached per definition in the context, so a definition shared by many
        // paths, or across calls, is flattened and converted once.
        var c = worldContext.ConvertedContents.GetOrAdd(definition, x => Convert(ProcessDefinitionContent(x), worldContext));

        return new KeyValuePair<FlatWorldContentId, ExportedModelContent>(id, c);
    }

    private static ExportedModelContent Convert(ExportedModelContent content, FlatWorldContext worldContext) {
        // Non-geometry content passes through unchanged.
        if (content is not ExportedGeometry geometry) return content;
        
        return new FlatWorldGeometry {
            BillboardConfiguration = geometry.BillboardConfiguration,
            Faces = geometry.Faces
                .Where(x => x.IsVisible && x.IsLayerVisible && x.TriangleIndices.Length != 0)
                .Select(face => Convert(face, worldContext))
                .ToArray(),
        };
    }

    private static FlatWorldFace Convert(ExportedFace face, FlatWorldContext worldContext) {
        return new FlatWorldFace {
            Points = face.Points,
            Normals = face.Normals,
            TriangleIndices = face.TriangleIndices,
            UvsFront = face.UvsFront,
            UvsBack = face.UvsBack,
            MaterialFront = ConvertMaterialIdReference(face.MaterialFront, worldContext),
            MaterialBack = ConvertMaterialIdReference(face.MaterialBack, worldContext),
            Decals = face.Decals.Select(decal => {
                return new FlatWorldDecal {
                    Material = ConvertMaterialIdReference(decal.Material, worldContext),
                    Position = decal.Position,
                };
            }).ToArray(),
        };
    }

    private static KeyValuePair<FlatWorldContentInstanceId, FlatWorldContentInstance> CreateFlatWorldInstance(PathedModelDefinition model, FlatWorldContext worldContext) {
        // Relies on the caller having run ConvertFlatWorldContent for this definition first, which
        // both ConvertWorld loops do.
        var convertedContent = worldContext.GetContentId(model.Definition);

        var convertedId = ConvertInstanceId(model.Path, worldContext);

        var pathdata = model.EvaluatedPath;

        var instance = new FlatWorldContentInstance {
            PersistentId = pathdata.PersistentId,
            SceneHierarchyPath = pathdata.SceneHierarchyPath,
            Content = convertedContent,
            Group = ConvertAssetGroupId(pathdata.GroupId, worldContext),
            FrontMaterial = ConvertMaterialIdReference(pathdata.FrontMaterial, worldContext),
            BackMaterial = ConvertMaterialIdReference(pathdata.BackMaterial, worldContext),
            LayerName = pathdata.LayerName,
            AssetParametricOptionsData = pathdata.AssetParametricOptionsData,
            IsReadonly = pathdata.IsReadonly,
            Transformation = pathdata.Transform,
            FamilyClass = pathdata.FamilyClass
        };

        return new KeyValuePair<FlatWorldContentInstanceId, FlatWorldContentInstance>(convertedId, instance);
    }

    private static KeyValuePair<FlatWorldMaterialId, WorldGraphMaterial> CreateFlatWorldMaterial(KeyValuePair<ExportId, WorldGraphMaterial> material, FlatWorldContext worldContext) {
        var convertedId = worldContext.MapMaterialId(material.Key);
        var convertedMaterial = material.Value;

        return new KeyValuePair<FlatWorldMaterialId, WorldGraphMaterial>(convertedId, convertedMaterial);
    }

    /// <summary>
    /// Only geometry with a billboard configuration other than NoBillboard is merged with its
    /// sub-instances. All other content is returned as is.
    /// </summary>
    private static ExportedModelContent ProcessDefinitionContent(ExportedModelDefinition definition) {
        if (definition.Content is not ExportedGeometry { BillboardConfiguration: var bbc } geometry || bbc == BillboardConfiguration.NoBillboard)
            return definition.Content;

        return FlattenGeometry(geometry, definition.SubInstances);
    }

    /// <summary>
    /// Returns the geometry's own faces followed by every nested sub-instance face in depth-first
    /// order, each moved into this geometry's coordinate space.
    /// </summary>
    private static ExportedGeometry FlattenGeometry(ExportedGeometry geometry, ExportedModelInstance[] subInstances) {
        var result = geometry.Faces.ToList();

        // The root starts with UseParentMaterial, so a face left unresolved along its whole chain
        // keeps that sentinel.
        FlattenInstances(subInstances, dmat4.Identity, ExportId.UseParentMaterial, ExportId.UseParentMaterial);

        return new ExportedGeometry {
            BillboardConfiguration = geometry.BillboardConfiguration,
            Faces = result.ToArray()
        };


        void FlattenInstance(ExportedGeometry innerGeometry, dmat4 parentTransformation,
                ExportId parentFrontMaterial, ExportId parentBackMaterial) {
            foreach (var face in innerGeometry.Faces) {
                // Points use w = 1 so translation applies. Normals below use w = 0, so translation
                // is ignored and the result is not renormalized. A null Normals array stays null.
                var newPoints = face.Points.Select(x => (vec3)(parentTransformation * new dvec4((dvec3)x, 1)).xyz).ToArray();
                var newNormals = face.Normals?.Select(x => (vec3)(parentTransformation * new dvec4((dvec3)x, 0)).xyz).ToArray();

                result.Add(face with {
                    Points = newPoints,
                    Normals = newNormals,
                    MaterialFront = face.MaterialFront == ExportId.UseParentMaterial ? parentFrontMaterial : face.MaterialFront,
                    MaterialBack = face.MaterialBack == ExportId.UseParentMaterial ? parentBackMaterial : face.MaterialBack,
                });
            }
        }

        void FlattenInstances(ExportedModelInstance[] instances, dmat4 transformation, ExportId parentFrontMaterial, ExportId parentBackMaterial) {
            foreach (var instance in instances) {
                var frontMaterial = instance.FrontMaterial == ExportId.UseParentMaterial ? parentFrontMaterial : instance.FrontMaterial;
                var backMaterial = instance.BackMaterial == ExportId.UseParentMaterial ? parentBackMaterial : instance.BackMaterial;
                
                // The parent matrix is on the left, so the child's local transform is applied
                // first. A parent translating by (5,0,0) over a child translating by (0,2,0) moves
                // the origin to (5,2,0).
                var worldTransformation = transformation * instance.Transformation;

                var definition = instance.Definition;

                if (definition.Content is ExportedGeometry instanceGeometry)
                    FlattenInstance(instanceGeometry, worldTransformation, frontMaterial, backMaterial);

                // Recursion happens whether or not this definition holds geometry, so an empty
                // level still passes its transform and materials down to its children.
                FlattenInstances(definition.SubInstances, worldTransformation, frontMaterial, backMaterial);
            }
        }
    }

}
