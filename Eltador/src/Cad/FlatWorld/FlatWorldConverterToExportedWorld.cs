/*
 * Turns flat-world snapshots or deltas into an ExportedWorld shaped as a two-level tree: a root
 * instance whose definition lists every flat instance as a direct child. A delta is applied onto
 * an optional base world by collecting its materials, definitions and instances, removing the
 * listed ids, then adding the new snapshot's entries. Flat ids become ExportId values, with
 * sentinel ids mapped to ExportId specials, and ToEntityPath and ToInstanceId convert between an
 * instance id and its root-relative path.
 */
using Eltador.Cad.ExportedWorld;
using Eltador.WorldExport;

namespace Eltador.Cad.FlatWorld;

public static class FlatWorldConverterToExportedWorld
{
    /// <summary>
    /// A full snapshot is handled as a delta from no base world with nothing removed.
    /// </summary>
    public static ExportedWorld.ExportedWorld CreateWorld(FlatWorldSnapshot snapshot)
        => CreateWorld(
            null,
            new FlatWorldDelta
            {
                RemovedMaterials = [],
                RemovedContents = [],
                RemovedInstances = [],
                NewSnapshot = snapshot
            });

    public static ExportedWorld.ExportedWorld CreateWorld(
        ExportedWorld.ExportedWorld? baseWorld,
        FlatWorldDelta data)
    {
        var materials = new WorldGraphMaterials(baseWorld?.Materials ?? []);
        // Removals run before additions, so an id that is both removed and re-sent ends up with
        // the new value.
        foreach (var material in data.RemovedMaterials)
        {
            materials.Remove(new ExportId(material));
        }

        foreach (var (key, value) in data.NewSnapshot.Materials)
        {
            materials.Add(new ExportId(key), value);
        }

        // Base definitions are recovered from the instances that use them; Distinct works by
        // reference, so a definition shared by several instances appears once.
        var baseSubInstances = baseWorld?.Geometry.Definition.SubInstances ?? [];

        var definitions = baseSubInstances
            .Select(x => x.Definition)
            .Distinct()
            .ToDictionary(x => (FlatWorldContentId)x.Id.Id);

        foreach (var id in data.RemovedContents)
        {
            definitions.Remove(id);
        }

        foreach (var (key, value) in data.NewSnapshot.Contents)
        {
            // Add throws on an id still present, so a changed content must also appear in
            // RemovedContents.
            definitions.Add(key, Convert(value, key));
        }

        var instances = baseSubInstances.ToDictionary(x => (FlatWorldContentInstanceId)x.Id.Id);

        foreach (var id in data.RemovedInstances)
        {
            instances.Remove(id);
        }

        // Instances are added after definitions because Convert looks up
        // definitions[instance.Content], which throws when that content is absent.
        foreach (var (key, value) in data.NewSnapshot.Instances)
        {
            instances.Add(key, Convert(value, key, definitions));
        }

        // Children follow the instance dictionary's enumeration order.
        var rootDefinition = new ExportedModelDefinition
        {
            Id = ExportId.SpecialRootDefinition,
            SubInstances = [.. instances.Values]
        };
        var rootInstance = new ExportedModelInstance
        {
            Id = ExportId.SpecialRootInstance,
            Definition = rootDefinition,
            IsVisible = true,
            IsLayerVisible = true,
            Transformation = GlmSharp.dmat4.Identity
        };

        ExportedWorld.ExportedWorld world = new()
        {
            Materials = materials,
            Geometry = rootInstance
        };
        return world;
    }

    /// <summary>
    /// Example: instance id X becomes the path X under SpecialRootInstance, which ToInstanceId
    /// reverses.
    /// </summary>
    public static EntityPath ToEntityPath(FlatWorldContentInstanceId id)
        => new(new ExportId(id), new EntityPath(ExportId.SpecialRootInstance));

    /// <summary>
    /// Only a two-level path, a flat instance id directly under the special root, is accepted;
    /// anything else throws ArgumentException.
    /// </summary>
    public static FlatWorldContentInstanceId ToInstanceId(EntityPath path)
    {
        if (path.InstanceId.Id is FlatWorldContentInstanceId id)
        {
            var parent = path.Parent;
            if (parent is not null
                && parent.InstanceId == ExportId.SpecialRootInstance
                && parent.Parent is null)
            {
                return id;
            }
        }

        throw new ArgumentException("Invalid path for converted world", nameof(path));
    }

    public static FlatWorldContentInstanceId ToInstanceId(TreePath path)
        => ToInstanceId(EntityPath.CreateFromTreePath(path));

    private static ExportedModelInstance Convert(
        FlatWorldContentInstance instance,
        FlatWorldContentInstanceId id,
        Dictionary<FlatWorldContentId, ExportedModelDefinition> definitions) =>
        new()
        {
            Id = new ExportId(id),
            PersistentId = instance.PersistentId,
            SceneHierarchyPath = instance.SceneHierarchyPath,
            GroupId = Convert(instance.Group),
            Definition = definitions[instance.Content],
            Transformation = instance.Transformation,
            FrontMaterial = Convert(instance.FrontMaterial),
            BackMaterial = Convert(instance.BackMaterial),
            LayerName = instance.LayerName,
            IsLayerVisible = true,
            IsVisible = true,
            IsReadonly = instance.IsReadonly,
            FamilyClass = instance.FamilyClass,
            AssetParametricOptionsData = instance.AssetParametricOptionsData,
        };

    private static ExportedModelDefinition Convert(
        ExportedModelContent content,
        FlatWorldContentId id) =>
        new()
        {
            Id = new ExportId(id),
            Content = Convert(content),
            SubInstances = []
        };

    /// <summary>
    /// Only FlatWorldGeometry is rebuilt as ExportedGeometry; other content is returned as the same
    /// object.
    /// </summary>
    private static ExportedModelContent Convert(ExportedModelContent content)
    {
        if (content is FlatWorldGeometry geometry)
        {
            return new ExportedGeometry
            {
                BillboardConfiguration = geometry.BillboardConfiguration,
                Faces = Array.ConvertAll(geometry.Faces, Convert),
            };
        }

        return content;
    }

    /// <summary>
    /// Arrays are assigned, not duplicated, so the exported face shares its points, normals, UVs
    /// and indices with the flat face; Id and Layer keep their defaults.
    /// </summary>
    private static ExportedFace Convert(FlatWorldFace face) =>
        new()
        {
            Points = face.Points,
            Normals = face.Normals,
            UvsFront = face.UvsFront,
            UvsBack = face.UvsBack,
            TriangleIndices = face.TriangleIndices,
            IsVisible = true,
            IsLayerVisible = true,
            MaterialFront = Convert(face.MaterialFront),
            MaterialBack = Convert(face.MaterialBack),
            Decals = [.. face.Decals.Select(Convert)]
        };

    /// <summary>
    /// NoGroup maps to ExportId.Empty.
    /// </summary>
    private static ExportId Convert(FlatWorldAssetGroupId id)
    {
        if (id == FlatWorldAssetGroupId.NoGroup)
            return ExportId.Empty;

        return new ExportId(id);
    }

    /// <summary>
    /// Sentinels map to specials: unassigned to Empty, hidden side to NoMaterial, parent material
    /// to UseParentMaterial.
    /// </summary>
    private static ExportId Convert(FlatWorldMaterialId id)
    {
        if (id == FlatWorldMaterialId.NoMaterialAssigned)
            return ExportId.Empty;
        if (id == FlatWorldMaterialId.HideThisSideOfFace)
            return ExportId.NoMaterial;
        if (id == FlatWorldMaterialId.UseParentMaterial)
            return ExportId.UseParentMaterial;

        return new ExportId(id);
    }

    private static ExportedDecal Convert(FlatWorldDecal decal) =>
        new()
        {
            Material = Convert(decal.Material),
            Position = decal.Position
        };
}
