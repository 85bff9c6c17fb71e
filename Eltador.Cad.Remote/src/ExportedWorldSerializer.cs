/*
 * Turns exported worlds into flat lists of materials, model definitions and placed instances, and
 * writes them to a remote binary stream, either in full or as a diff against an earlier world.
 * Integer ids for definitions, instances, materials and groups come from counters and maps that
 * live as long as the serializer, so an object keeps its id across every world written. Each world
 * written also gets a record of which paths use materials from external documents, and how many
 * paths share each material set. A diff reads the base world's record and ids, so the base world
 * must have been written through this serializer before.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Eltador.Cad.ExportedWorld;
using Eltador.Remote;
using Eltador.WorldExport;
using GlmSharp;

namespace Eltador.Cad.Remote;

public class ExportedWorldSerializer
{
    /// <summary>
    /// Definition ids start at 1 and are handed out in the order definitions are first seen.
    /// </summary>
    private int _nextDefinitionId = 1;

    /// <summary>
    /// Keyed by definition object reference, so an equal but separate definition object gets a new
    /// id. An entry lasts only as long as its definition object is alive.
    /// </summary>
    private readonly ConditionalWeakTable<ExportedModelDefinition, DefinitionData> _definitions = new();

    /// <summary>
    /// Holds, for each world written, the external-material bookkeeping that a later diff against
    /// that world starts from.
    /// </summary>
    private readonly ConditionalWeakTable<ExportedWorld.ExportedWorld, ExtraWorldData> _extraWorldData = new();

    private int _nextInstanceId = 1;

    /// <summary>
    /// Paths are never removed from this map or its reverse, so a path that disappears and later
    /// comes back gets its old id again.
    /// </summary>
    private readonly Dictionary<EntityPath, FlatWorldInstanceId> _instanceIds = [];

    private readonly Dictionary<FlatWorldInstanceId, EntityPath> _instanceIdsReverse = [];

    private int _nextMaterialId = 1;

    private readonly Dictionary<ExportId, FlatWorldMaterialId> _materialIds = [];

    private int _nextGroupId = 1;

    private readonly Dictionary<ExportId, FlatWorldGroupId> _groupIds = [];

    /// <summary>
    /// ExternalMaterials maps each path to the material dictionary of its external-document
    /// content. ExternalMaterialRefCounts counts the paths per dictionary, keyed by dictionary
    /// reference because Dictionary does not override equality.
    /// </summary>
    private class ExtraWorldData
    {
        public required ImmutableDictionary<EntityPath, Dictionary<ExportId, WorldGraphMaterial>> ExternalMaterials { get; init; }
        public required ImmutableDictionary<Dictionary<ExportId, WorldGraphMaterial>, int> ExternalMaterialRefCounts { get; init; }
    }

    /// <summary>
    /// Writes a handle that pairs the world with this serializer instead of writing world data;
    /// null is written as a null reference.
    /// </summary>
    public void WriteWorldReference(RemoteBinaryWriter writer, ExportedWorld.ExportedWorld? world)
    {
        if (world is null)
        {
            writer.WriteReference<IExportedWorldHandle>(null);
            return;
        }

        var reference = new ExportedWorldHandle
        {
            World = world,
            Serializer = this
        };

        writer.WriteReference<IExportedWorldHandle>(reference);
    }

    public void WriteFullWorld(RemoteBinaryWriter writer, ExportedWorld.ExportedWorld world)
    {
        var data = GetFullWorldData(world);
        WriteData(writer, data);
    }

    /// <summary>
    /// Needs baseWorld to have been written earlier, since its instance ids, material ids and extra
    /// data are looked up, not created.
    /// </summary>
    public void WriteDiffWorld(RemoteBinaryWriter writer, ExportedWorld.ExportedWorld world,
        ExportedWorld.ExportedWorld baseWorld)
    {
        var data = GetDiffWorldData(world, baseWorld);
        WriteData(writer, data);
    }

    private FlatWorldData GetFullWorldData(ExportedWorld.ExportedWorld world)
    {
        // With a null base tree, every model in the geometry counts as added, which yields the
        // whole world.
        var models = new TreeDifferences(null, world.Geometry).AddedModels.ToArray();
        // Materials are registered here, before instances and definition content are written,
        // because SerializeMaterial only looks ids up and never creates them.
        var materials = world.Materials.Concat(CollectExternalMaterials(models)).Select(CreateFlatWorldMaterial).ToArray();

        var definitions = new List<FlatWorldDefinition>();
        // Only definitions seen for the first time are sent with content; a definition that
        // already has an id is referred to by id alone.
        foreach (var definition in models.Select(x => x.Definition))
        {
            if (!_definitions.TryGetValue(definition, out var definitionData))
            {
                var id = _nextDefinitionId++;
                definitionData = new DefinitionData { Id = (FlatWorldDefinitionId)id };
                _definitions.Add(definition, definitionData);

                definitions.Add(new FlatWorldDefinition
                {
                    Id = (FlatWorldDefinitionId)id,
                    Content = ProcessDefinitionContent(definition)
                });
            }
        }

        var instances = models.Select(CreateFlatWorldInstance).ToArray();

        // GetValue only runs the factory when the world has no record yet, so writing the same
        // world in full twice keeps the first record.
        _extraWorldData.GetValue(world, _ => CreateExtraWorldData(models));

        return new FlatWorldData
        {
            Materials = materials,
            Definitions = definitions.ToArray(),
            Instances = instances
        };
    }

    private ExtraWorldData CreateExtraWorldData(PathedModelDefinition[] models)
    {
        var externalMaterialsBuilder = ImmutableDictionary.CreateBuilder<EntityPath, Dictionary<ExportId, WorldGraphMaterial>>();
        var externalMaterialRefCountsBuilder = ImmutableDictionary.CreateBuilder<Dictionary<ExportId, WorldGraphMaterial>, int>();

        foreach (var pathedModel in models)
        {
            if (pathedModel.Definition.Content is ExportedGeometryFromExternalDocument content)
            {
                externalMaterialsBuilder[pathedModel.Path] = content.Materials;

                // A missing key leaves refCount at 0, so the first path using a material set
                // stores 1.
                externalMaterialRefCountsBuilder.TryGetValue(content.Materials, out int refCount);
                externalMaterialRefCountsBuilder[content.Materials] = refCount + 1;
            }
        }

        return new ExtraWorldData
        {
            ExternalMaterials = externalMaterialsBuilder.ToImmutable(),
            ExternalMaterialRefCounts = externalMaterialRefCountsBuilder.ToImmutable()
        };
    }

    /// <summary>
    /// Gets a unique instance ID for each node ever sent to the client. Unlike <see cref="TreePath"/>s, these IDs are
    /// stable across geometry changes.
    /// </summary>
    private FlatWorldInstanceId GetInstanceId(EntityPath path)
    {
        if (_instanceIds.TryGetValue(path, out FlatWorldInstanceId id))
            return id;
        id = (FlatWorldInstanceId)_nextInstanceId++;
        _instanceIds[path] = id;
        _instanceIdsReverse[id] = path;
        return id;
    }

    private FlatWorldGroupId GetGroupId(PathedModelDefinition model)
    {
        var groupId = model.EvaluatedPath.GroupId;
        // A model with no group maps to the default id (0) and uses no counter value.
        if (!groupId.HasValue) return default;
        if (_groupIds.TryGetValue(groupId, out var id))
            return id;
        id = (FlatWorldGroupId)_nextGroupId++;
        _groupIds[groupId] = id;
        return id;
    }

    private FlatWorldDiff GetDiffWorldData(ExportedWorld.ExportedWorld world,
        ExportedWorld.ExportedWorld baseWorld)
    {
        _extraWorldData.TryGetValue(baseWorld, out var baseExtraData);

        var tree = new TreeDifferences(baseWorld.Geometry, world.Geometry);

        // Every removed path must already have an instance id from an earlier write, or the
        // dictionary lookup throws KeyNotFoundException.
        var removedInstances = tree.RemovedPaths.Select(x => _instanceIds[x]).ToArray();
        var addedModels = tree.AddedModels.ToArray();
        var definitions = new List<FlatWorldDefinition>();

        foreach (var definition in addedModels.Select(x => x.Definition))
        {
            if (!_definitions.TryGetValue(definition, out var definitionData))
            {
                var id = _nextDefinitionId++;
                definitionData = new DefinitionData { Id = (FlatWorldDefinitionId)id };
                _definitions.Add(definition, definitionData);

                definitions.Add(new FlatWorldDefinition
                {
                    Id = (FlatWorldDefinitionId)id,
                    Content = ProcessDefinitionContent(definition)
                });
            }
        }

        // A material counts as removed when its key is gone or its object reference has changed. A
        // replaced material keeps its id, because ids are keyed by ExportId, so the same id
        // appears among both removals and new materials.
        var removedMaterials = baseWorld.Materials
            .Where(x => !world.Materials.TryGetValue(x.Key, out var material) || !ReferenceEquals(material, x.Value))
            .Select(x => _materialIds[x.Key])
            .ToArray();
        var changedNewMaterials = world.Materials
            .Where(x => !baseWorld.Materials.TryGetValue(x.Key, out var material) || !ReferenceEquals(material, x.Value))
            .Select(CreateFlatWorldMaterial)
            .ToArray();

        var newExtraDataExternalMaterials = baseExtraData.ExternalMaterials.ToBuilder();
        var newExtraDataExternalRefCounts = baseExtraData.ExternalMaterialRefCounts.ToBuilder();

        var changedNewExternalMaterials = new List<FlatWorldMaterial>();

        // Removals are counted down before additions are counted up. A material set whose count
        // drops to 0 here and is then reused by an added path is still in the map, so it is
        // neither sent again nor removed.
        foreach (var removedPath in tree.RemovedPaths)
        {
            if (newExtraDataExternalMaterials.TryGetValue(removedPath, out var removedMaterial))
            {
                newExtraDataExternalRefCounts[removedMaterial] -= 1;
                newExtraDataExternalMaterials.Remove(removedPath);
            }
        }

        foreach (var addedPath in tree.AddedModels)
        {
            if (addedPath.Definition.Content is ExportedGeometryFromExternalDocument content)
            {
                // Only a material set with no entry at all is sent in full. For example, counts
                // {A:1} with one path removed and one added path using A give A:0 and then A:1, so
                // nothing is sent.
                if (!newExtraDataExternalRefCounts.TryGetValue(content.Materials, out int refCount))
                {
                    changedNewExternalMaterials.AddRange(content.Materials.Select(CreateFlatWorldMaterial));
                }

                newExtraDataExternalRefCounts[content.Materials] = refCount + 1;

                newExtraDataExternalMaterials.Add(addedPath.Path, content.Materials);
            }
        }

        // Sets left at 0 after both passes have no path using them any more. Each of their
        // material ids is listed for removal, and the set is dropped from the counts.
        var removedExternalRefCounts = newExtraDataExternalRefCounts.Where(x => x.Value == 0).Select(x => x.Key)
            .ToList();
        newExtraDataExternalRefCounts.RemoveRange(removedExternalRefCounts);
        var removedExternalMaterials = removedExternalRefCounts.SelectMany(x => x).Select(x => _materialIds[x.Key])
            .ToList();

        // ConditionalWeakTable.Add throws when the key is present, so any earlier record for this
        // world is removed first.
        _extraWorldData.Remove(world);
        _extraWorldData.Add(world, new ExtraWorldData
        {
            ExternalMaterials = newExtraDataExternalMaterials.ToImmutable(),
            ExternalMaterialRefCounts = newExtraDataExternalRefCounts.ToImmutable()
        });


        var instances = addedModels.Select(CreateFlatWorldInstance).ToArray();

        return new FlatWorldDiff
        {
            RemovedMaterials = removedMaterials.Concat(removedExternalMaterials).ToArray(),
            RemovedInstances = removedInstances,
            NewData = new FlatWorldData
            {
                Materials = changedNewMaterials.Concat(changedNewExternalMaterials).ToArray(),
                Definitions = definitions.ToArray(),
                Instances = instances
            }
        };
    }

    private FlatWorldInstance CreateFlatWorldInstance(PathedModelDefinition model)
    {
        // The definition was registered by the loop above before instances are built, so the
        // lookup is expected to succeed.
        _definitions.TryGetValue(model.Definition, out var definitionData);

        var instanceId = GetInstanceId(model.Path);
        var groupId = GetGroupId(model);

        return new FlatWorldInstance
        {
            Id = instanceId,
            GroupId = groupId,
            Transformation = model.EvaluatedPath.Transform,
            DefinitionId = definitionData.Id,
            FrontMaterialId = SerializeMaterial(model.EvaluatedPath.FrontMaterial),
            BackMaterialId = SerializeMaterial(model.EvaluatedPath.BackMaterial),
            IsReadonly = model.EvaluatedPath.IsReadonly,
            FamilyClass = model.EvaluatedPath.FamilyClass,
            AssetParametricOptionsData = model.EvaluatedPath.AssetParametricOptionsData,
        };
    }

    /// <summary>
    /// Reuses the id for a known ExportId, so duplicate keys from world and external materials map
    /// to one id.
    /// </summary>
    private FlatWorldMaterial CreateFlatWorldMaterial(KeyValuePair<ExportId, WorldGraphMaterial> material)
    {
        if (!_materialIds.TryGetValue(material.Key, out var id))
        {
            id = (FlatWorldMaterialId)_nextMaterialId++;
            _materialIds.Add(material.Key, id);
        }

        return new FlatWorldMaterial
        {
            Id = id,
            Material = material.Value
        };
    }

    private ExportedModelContent ProcessDefinitionContent(ExportedModelDefinition definition)
    {
        // Only billboard geometry is flattened; all other content is sent as is, with its
        // sub-instances left out.
        if (definition.Content is ExportedGeometry geometry &&
            geometry.BillboardConfiguration != BillboardConfiguration.None)
            return FlattenGeometry(geometry, definition.SubInstances);
        return definition.Content;
    }

    /// <summary>
    /// Merges all nested sub-instance geometry into one face list in the definition's own space.
    /// The result carries only the billboard setting and faces.
    /// </summary>
    private ExportedGeometry FlattenGeometry(ExportedGeometry geometry, ExportedModelInstance[] subInstances)
    {
        var faces = geometry.Faces.ToList();

        void AddGeometry(ExportedGeometry innerGeometry, dmat4 parentTransformation, ExportId parentFrontMaterial,
            ExportId parentBackMaterial)
        {
            foreach (var face in innerGeometry.Faces)
            {
                // Points use w = 1 so translation applies; normals use w = 0 so only the linear
                // part applies.
                var points = face.Points
                    .Select(x => (vec3)(parentTransformation * new dvec4((dvec3)x, 1)).xyz).ToArray();
                var normals = face.Normals
                    ?.Select(x => (vec3)(parentTransformation * new dvec4((dvec3)x, 0)).xyz).ToArray();
                faces.Add(face with
                {
                    Points = points,
                    Normals = normals,
                    MaterialFront = (face.MaterialFront == ExportId.UseParentMaterial)
                        ? parentFrontMaterial
                        : face.MaterialFront,
                    MaterialBack = (face.MaterialBack == ExportId.UseParentMaterial)
                        ? parentBackMaterial
                        : face.MaterialBack,
                });
            }
        }

        void AddInstances(ExportedModelInstance[] instances, dmat4 transformation, ExportId parentFrontMaterial,
            ExportId parentBackMaterial)
        {
            foreach (var instance in instances)
            {
                var frontMaterial = instance.FrontMaterial == ExportId.UseParentMaterial
                    ? parentFrontMaterial
                    : instance.FrontMaterial;
                var backMaterial = instance.BackMaterial == ExportId.UseParentMaterial
                    ? parentBackMaterial
                    : instance.BackMaterial;
                // Transforms accumulate from the outside in. For example, instance A holding
                // instance B gives B's faces A.Transformation * B.Transformation.
                var innerTransformation = transformation * instance.Transformation;
                var definition = instance.Definition;
                if (definition.Content is ExportedGeometry innerGeometry)
                {
                    AddGeometry(innerGeometry, innerTransformation, frontMaterial, backMaterial);
                }

                // Recurses even when the content is not geometry, so geometry nested under
                // non-geometry definitions is still collected.
                AddInstances(definition.SubInstances, innerTransformation, frontMaterial, backMaterial);
            }
        }

        // Top-level parent materials are UseParentMaterial, so faces with nothing more specific
        // still defer to the material of the instance that places this definition.
        AddInstances(subInstances, dmat4.Identity, ExportId.UseParentMaterial, ExportId.UseParentMaterial);

        return new ExportedGeometry
        {
            BillboardConfiguration = geometry.BillboardConfiguration,
            Faces = faces.ToArray()
        };
    }

    private Dictionary<ExportId, WorldGraphMaterial> CollectExternalMaterials(PathedModelDefinition[] models)
    {
        var definitions = models.Select(x => x.Definition).Distinct();
        var contents = definitions.Select(x => x.Content);
        var geometry = contents.OfType<ExportedGeometryFromExternalDocument>();
        // Distinct here compares dictionary references, so each shared material set is flattened
        // once. ToDictionary throws ArgumentException if two sets contain the same key.
        var materials = geometry.Select(x => x.Materials).Distinct();
        return materials.SelectMany(x => x).ToDictionary(x => x.Key, x => x.Value);
    }

    private void WriteData(RemoteBinaryWriter writer, FlatWorldData data)
    {
        // Each section is a count followed by its entries. Material ids go to the main writer,
        // while material bodies go to the batch material stream.
        writer.Write(data.Materials.Length);
        var materialStream = writer.StartBatchMaterialOperations();
        foreach (var material in data.Materials)
        {
            writer.Write((int)material.Id);
            materialStream.Write(material.Material);
        }

        writer.Write(data.Definitions.Length);
        foreach (var definition in data.Definitions)
        {
            writer.Write((int)definition.Id);
            // Face material ids are mapped through SerializeMaterial, so every material referenced
            // by a face must already be registered.
            writer.Write(definition.Content, SerializeMaterial);
        }

        writer.Write(data.Instances.Length);
        foreach (var instance in data.Instances)
        {
            writer.Write((int)instance.Id);
            writer.Write((int)instance.GroupId);
            writer.Write((int)instance.DefinitionId);
            writer.Write(instance.Transformation);
            writer.Write((int)instance.FrontMaterialId);
            writer.Write((int)instance.BackMaterialId);
            writer.Write(instance.IsReadonly);
            writer.Write((int)instance.FamilyClass);
            // A null value is written as an empty string.
            writer.Write(instance.AssetParametricOptionsData ?? string.Empty);
        }
    }

    private void WriteData(RemoteBinaryWriter writer, FlatWorldDiff data)
    {
        // Removed material and instance ids come first as raw arrays, then the added data in the
        // same layout as a full write.
        writer.WriteBlittable(data.RemovedMaterials);
        writer.WriteBlittable(data.RemovedInstances);
        WriteData(writer, data.NewData);
    }

    private FlatWorldMaterialId SerializeMaterial(ExportId id)
    {
        if (id == ExportId.Empty)
            return FlatWorldMaterialId.Empty;
        if (id == ExportId.NoMaterial)
            return FlatWorldMaterialId.NoMaterial;
        if (id == ExportId.UseParentMaterial)
            return FlatWorldMaterialId.UseParentMaterial;
        // The three sentinel ids map to fixed values without a lookup; any other id must have been
        // registered by CreateFlatWorldMaterial, or the lookup throws.
        return _materialIds[id];
    }

    public FlatWorldInstanceId GetFlatWorldInstanceId(TreePath treePath)
    {
        var path = EntityPath.CreateFromTreePath(treePath);
        // Throws KeyNotFoundException for a path that has never been sent.
        return _instanceIds[path];
    }

    public TreePath GetOriginalTreePath(FlatWorldInstanceId flatWorldInstanceId)
    {
        // Reverses GetFlatWorldInstanceId through the map filled by GetInstanceId.
        return _instanceIdsReverse[flatWorldInstanceId].ToTreePath();
    }
}
