/*
 * Defines typed ids and the data of a flattened world snapshot: materials, model contents and
 * placed instances, each held in an immutable dictionary keyed by its id. A delta records how one
 * snapshot turns into another. CalculateBetween compares two snapshots key by key, and ApplyTo
 * rebuilds the later snapshot from the earlier one by removing the listed keys and then adding the
 * delta's entries. The three dictionaries are diffed and patched separately by the same generic
 * helpers.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using Eltador.Cad.ExportedWorld;
using GlmSharp;


namespace Eltador.Cad.FlatWorld;

[StructLayout(LayoutKind.Sequential)]
public record struct FlatWorldContentId(int Value)
{
	public static implicit operator int(FlatWorldContentId id) => id.Value;
}

[StructLayout(LayoutKind.Sequential)]
public record struct FlatWorldContentInstanceId(int Value)
{
	/// <summary>
	/// The value -1 marks an instance id that refers to no instance.
	/// </summary>
	public static FlatWorldContentInstanceId UnusedId => new(-1);
	public static implicit operator int(FlatWorldContentInstanceId id) => id.Value;
}

public class FlatWorldSnapshot
{
	public required ImmutableDictionary<FlatWorldMaterialId, WorldGraphMaterial> Materials { get; init; }
	public required ImmutableDictionary<FlatWorldContentId, ExportedModelContent> Contents { get; init; }
	public required ImmutableDictionary<FlatWorldContentInstanceId, FlatWorldContentInstance> Instances { get; init; }
}

public class FlatWorldDelta
{
	public required FlatWorldMaterialId[] RemovedMaterials { get; init; }
	public required FlatWorldContentId[] RemovedContents { get; init; }
	public required FlatWorldContentInstanceId[] RemovedInstances { get; init; }

	/// <summary>
	/// Holds only the entries that are new or changed relative to the base, not the whole later
	/// world, so it is meaningful only when passed through ApplyTo on that same base.
	/// </summary>
	public required FlatWorldSnapshot NewSnapshot { get; init; }

	public FlatWorldSnapshot ApplyTo(FlatWorldSnapshot baseWorld)
		=> new()
		   {
				 Materials = ApplyDelta(baseWorld.Materials, RemovedMaterials, NewSnapshot.Materials),
				 Contents = ApplyDelta(baseWorld.Contents, RemovedContents, NewSnapshot.Contents),
				 Instances = ApplyDelta(baseWorld.Instances, RemovedInstances, NewSnapshot.Instances)
		   };

	internal static ImmutableDictionary<TKey, TValue> ApplyDelta<TKey, TValue>(
		ImmutableDictionary<TKey, TValue>                 baseData,
		TKey[]                                            removedData,
		ImmutableDictionary<TKey, TValue>                 newData
	)
	{
		// Removal must come before adding, because a changed key appears both in removedData and
		// in newData, and the builder's AddRange rejects a key that is already present with a
		// different value.
		var builder = baseData.ToBuilder();
		builder.RemoveRange(removedData);
		builder.AddRange(newData);
		return builder.ToImmutable();
	}

	public static FlatWorldDelta CalculateBetween(FlatWorldSnapshot a, FlatWorldSnapshot b)
	{
		var materials = CalculateBetween(a.Materials,  b.Materials);
		var contents  = CalculateBetween(a.Contents,   b.Contents);
		var instances = CalculateBetween(a.Instances,  b.Instances);

		return new()
		{
			RemovedMaterials = materials.removedData,
			RemovedContents  = contents.removedData,
			RemovedInstances = instances.removedData,
			NewSnapshot = new ()
			{
				 Materials = materials.surplusData,
				 Contents  = contents.surplusData,
				 Instances = instances.surplusData,
			}
		};
	}

	/// <summary>
	/// Keys missing from newData, or mapped to an unequal value, go into removedData. surplusData
	/// is newData minus the keys whose value is unchanged, so a changed key lands in both outputs.
	/// Example: base {1:A, 2:B, 3:C} and new {2:B, 3:D, 4:E} give removed [1, 3] and surplus {3:D,
	/// 4:E}. ApplyDelta on the base then yields {2:B, 3:D, 4:E}.
	/// </summary>
	internal static (TKey[] removedData, ImmutableDictionary<TKey, TValue> surplusData) CalculateBetween<TKey, TValue>(
		ImmutableDictionary<TKey, TValue>                 baseData,
		ImmutableDictionary<TKey, TValue>                 newData
	)
	{
		var removedData = new List<TKey>();

		var surplusData = newData.ToBuilder();
		foreach (var (baseKey, baseValue) in baseData)
		{
			if (newData.TryGetValue(baseKey, out var newDataForBase))
			{
				// object.Equals defers to the value type's own Equals, so a type without value
				// equality counts as unchanged only when it is the same reference.
				if (Equals(newDataForBase, baseValue))
				{
					surplusData.Remove(baseKey);
				} else
				{
					removedData.Add(baseKey);
				}
			} else
			{
				removedData.Add(baseKey);
			}
		}

		return new(removedData.ToArray(), surplusData.ToImmutable());
	}
}

public class FlatWorldContentInstance
{
	public required FlatWorldContentId                    Content       { get; init; }
	public          string?                               LayerName     { get; init; }
	public required dmat4                                 Transformation{ get; init; }

	public FlatWorldMaterialId                            FrontMaterial        { get; init; } = FlatWorldMaterialId.NoMaterialAssigned;
	public FlatWorldMaterialId                            BackMaterial         { get; init; } = FlatWorldMaterialId.NoMaterialAssigned;

	public string[]                                       PersistentId          { get; init; } = [];
	public string[]                                       SceneHierarchyPath    { get; init; } = [];
	public FlatWorldAssetGroupId                          Group                 { get; init; } = FlatWorldAssetGroupId.NoGroup;
	public bool                                           IsReadonly            { get; init; } = false;
	public ExportedWorld.FamilyClass                      FamilyClass           { get; init; }
	public string                                         AssetParametricOptionsData { get; init; } = "";

}
