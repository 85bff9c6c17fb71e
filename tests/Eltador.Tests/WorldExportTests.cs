using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.WorldExport;
using GlmSharp;

namespace Eltador.Tests;

public class WorldExportTests
{
    /// <summary>
    /// Identity transform and full visibility, so only the edits below make instances differ.
    /// </summary>
    private static ExportedModelInstance Instance(string id, ExportedModelDefinition definition) => new()
    {
        Id = new ExportId(id),
        Definition = definition,
        Transformation = dmat4.Identity,
        IsVisible = true,
        IsLayerVisible = true,
    };

    private static ExportedModelDefinition Box(string id) => new()
    {
        Id = new ExportId(id),
        Content = new ExportedGeometry
        {
            Faces =
            [
                new ExportedFace
                {
                    // Face ids are derived from the definition id so each box's face id is
                    // distinct.
                    Id = new ExportId(id + "-face"),
                    Points = [vec3.Zero, vec3.UnitX, vec3.UnitY],
                    TriangleIndices = [0, 1, 2],
                    IsVisible = true,
                    IsLayerVisible = true,
                },
            ],
        },
    };

    [Fact]
    public async Task TreeEditsAreReportedAsDifferencesOfTheExportedWorld()
    {
        var chair = Instance("chair", Box("chair-def"));
        var table = Instance("table", Box("table-def"));
        var lamp = Instance("lamp", Box("lamp-def"));
        var tree = new ModifiableWorldTree(Instance("root", new ExportedModelDefinition
        {
            Id = ExportId.SpecialRootDefinition,
            SubInstances = [chair, table, lamp],
        }));
        var context = new FlatWorldContext();
        var baseHandle = new FlatWorldHandle(new ExportedWorld { Geometry = tree.RootInstance, Materials = [] }, context);
        var baseSnapshot = await baseHandle.GetWorldSnapshotAsync();
        // Kept before the edits; Replace builds a new root (asserted below), so this still holds
        // the unedited tree to diff against.
        var oldRoot = tree.RootInstance;

        tree.Replace(chair, chair with { Transformation = dmat4.Translate(1, 0, 0) });
        tree.Replace(lamp, lamp with { IsVisible = false });

        Assert.Equal(3, baseSnapshot.Instances.Count);
        Assert.NotSame(oldRoot, tree.RootInstance);
        Assert.True(tree.TryGetParentOfInstance(tree.GetInstance(new ExportId("chair")), out var parent));
        Assert.Same(tree.RootInstance.Definition, parent);
        // The untouched table instance is kept by reference in the new tree.
        Assert.Same(table, tree.GetInstance(new ExportId("table")));

        var differences = new TreeDifferences(oldRoot, tree.RootInstance);
        // The moved chair and the hidden lamp both count as removed; only the chair is added back,
        // since the lamp is now invisible.
        Assert.Equal(["chair", "lamp"], differences.RemovedPaths.Select(p => p.InstanceId.ToString()).Order());
        var added = Assert.Single(differences.AddedModels);
        Assert.Equal("chair", added.Path.InstanceId.ToString());
        // m30 is column 3, row 0, the x translation from Translate(1, 0, 0).
        Assert.Equal(1, added.EvaluatedPath.Transform.m30);

        var newHandle = new FlatWorldHandle(new ExportedWorld { Geometry = tree.RootInstance, Materials = [] }, context);
        var delta = await newHandle.GetWorldDeltaFromAsync(baseHandle);
        // Two removed and one new instance: 3 - 2 + 1 = 2 after applying to the base snapshot.
        Assert.Equal(2, delta.RemovedInstances.Length);
        Assert.Single(delta.NewSnapshot.Instances);
        Assert.Equal(2, delta.ApplyTo(baseSnapshot).Instances.Count);
        // A base handle from a different FlatWorldContext cannot be diffed against and is refused.
        await Assert.ThrowsAsync<ArgumentException>(() => newHandle.GetWorldDeltaFromAsync(
            new FlatWorldHandle(new ExportedWorld { Geometry = oldRoot, Materials = [] }, new FlatWorldContext())));
    }
}
