/*
 * Computes which content-bearing nodes of an exported model tree must be removed or added when a
 * new tree replaces an old one. Old and new instances are walked in parallel, with sub-instances
 * matched by Id, and two lists are built: removed paths, and added definitions with their path and
 * evaluated path. An instance whose definition Id changed is replaced wholesale, one that became
 * hidden is removed, and one that became visible is added. Otherwise inherited state is compared
 * and unchanged subtrees are skipped. Concat folds instance attributes into an EvaluatedEntityPath
 * while descending, and billboard geometry stops descent into sub-instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eltador.Cad.ExportedWorld;

using GlmSharp;

using FamilyClass = Eltador.Cad.ExportedWorld.FamilyClass;

namespace Eltador.WorldExport;
public class TreeDifferences
{
	private readonly List<PathedModelDefinition> _addedPaths = [];
	private readonly List<EntityPath> _removedPaths = [];

	/// <summary>
	/// With no old tree, every visible content-bearing node of the new tree is reported as added,
	/// starting from a null path.
	/// </summary>
	public TreeDifferences(ExportedModelInstance oldTree, ExportedModelInstance newTree)
	{
		if (oldTree == null)
		{
			Add(null, null, newTree);
		}
		else
		{
			Traverse(null, oldTree, newTree);
		}
	}

	public IEnumerable<PathedModelDefinition> AddedModels => _addedPaths;
	public IEnumerable<EntityPath> RemovedPaths => _removedPaths;

	internal static PathedModelDefinition GetPathed(ExportedModelInstance tree, EntityPath path)
	{
		// For a path built as root, A, B this yields B, A, root; after reversing and skipping, the
		// loop visits A then B, because the root id is the id of tree itself, whose state seeds
		// currentEvaluatedPath.
		IEnumerable<ExportId> extractedEntities = ExtractEntities(path);

		// These should be processed from root to leaf
		var entities = extractedEntities
			.Reverse()
			.Skip(1) // Skip the last entity since it belongs to the instance
			.ToList()
			;

		ExportedModelDefinition currentDefinition = tree.Definition;

		var currentEvaluatedPath = new EvaluatedEntityPath()
		{
			PersistentId = tree.PersistentId,
			SceneHierarchyPath = tree.SceneHierarchyPath,
			GroupId = tree.GroupId,
			Transform = tree.Transformation,
			FrontMaterial = tree.FrontMaterial,
			BackMaterial = tree.BackMaterial,
			FamilyClass = tree.FamilyClass,
			AssetParametricOptionsData = tree.AssetParametricOptionsData
		};

		foreach (ExportId entityId in entities)
		{
			// Single throws if the id is absent or repeated, so the path must have been built
			// against this tree.
			ExportedModelInstance subInstance = currentDefinition.SubInstances.Single(x => x.Id == entityId);
			currentEvaluatedPath = Concat(currentEvaluatedPath, subInstance);
			currentDefinition = subInstance.Definition;
		}

		var pathedDefinition = new PathedModelDefinition()
		{
			Definition = currentDefinition,
			Path = path,
			EvaluatedPath = currentEvaluatedPath
		};
		return pathedDefinition;
	}

	private static IEnumerable<ExportId> ExtractEntities(EntityPath path)
	{
		while (path != null)
		{
			yield return path.InstanceId;
			path = path.Parent;
		}
	}

	/// <summary>
	/// Paths are extended with the new instance's Id, and evaluated state is tracked separately for
	/// the old and new sides.
	/// </summary>
	private void Traverse(TraversalState state, ExportedModelInstance oldInstance, ExportedModelInstance newInstance)
	{
		ExportedModelDefinition oldDefinition = oldInstance.Definition;
		ExportedModelDefinition newDefinition = newInstance.Definition;
		// A different definition Id means the subtrees cannot be matched, so the old one is
		// removed and the new one added in full.
		if (oldDefinition.Id != newDefinition.Id)
		{
			Remove(state?.Path, oldInstance);
			Add(state?.Path, state?.NewEvaluated, newInstance);
			return;
		}
		bool oldVisible = oldInstance.IsVisible && oldInstance.IsLayerVisible;
		bool newVisible = newInstance.IsVisible && newInstance.IsLayerVisible;
		if (oldVisible && !newVisible)
		{
			Remove(state?.Path, oldInstance);
			return;
		}
		// An old hidden instance exported nothing, so the instance is added only if it is now
		// visible; if both are hidden, nothing happens.
		if (!oldVisible)
		{
			if (newVisible)
			{
				Add(state?.Path, state?.NewEvaluated, newInstance);
			}
			return;
		}
		EvaluatedEntityPath oldPath = Concat(state?.OldEvaluated, oldInstance);
		EvaluatedEntityPath newPath = Concat(state?.NewEvaluated, newInstance);
		// The same definition object with equal inherited state means nothing below changed. Layer
		// name, family class, ids and the read-only flag are not compared here.
		if (oldDefinition == newDefinition && Equals(oldPath, newPath))
		{
			return;
		}
		var childState = new TraversalState()
		{
			Path = new EntityPath(newInstance.Id, state?.Path),
			OldEvaluated = oldPath,
			NewEvaluated = newPath
		};
		Traverse(childState, oldDefinition, newDefinition);
	}

	private void Traverse(TraversalState state, ExportedModelDefinition oldDefinition, ExportedModelDefinition newDefinition)
	{
		CheckFaces(state, oldDefinition, newDefinition);
		CheckSubinstances(state, oldDefinition, newDefinition);
	}

	/// <summary>
	/// For billboard definitions, CheckSubinstances does not descend, so a change in their
	/// sub-instance set is reported here as a content change.
	/// </summary>
	private void CheckFaces(TraversalState state, ExportedModelDefinition oldDefinition, ExportedModelDefinition newDefinition)
	{
		if (Equals(state.OldEvaluated, state.NewEvaluated) && oldDefinition.Content == newDefinition.Content)
		{
			if (NeedsToFollowSubInstances(oldDefinition) || Equals(oldDefinition.SubInstances, newDefinition.SubInstances))
			{
				return;
			}
		}
		if (DefinitionHasContent(oldDefinition))
		{
			// Removal needs content in the old definition and addition needs it in the new one, so
			// a definition that gains content is only added.
			_removedPaths.Add(state.Path);
		}
		if (DefinitionHasContent(newDefinition))
		{
			var addedDefinition = new PathedModelDefinition()
			{
				Definition = newDefinition,
				Path = state.Path,
				EvaluatedPath = state.NewEvaluated
			};
			_addedPaths.Add(addedDefinition);
		}
	}

	/// <summary>
	/// True for non-geometry or null content and for non-billboard geometry; billboard geometry is
	/// a leaf whose sub-instances are not walked.
	/// </summary>
	private static bool NeedsToFollowSubInstances(ExportedModelDefinition definition)
	{
		var geometry = definition.Content as ExportedGeometry;
		return geometry == null || geometry.BillboardConfiguration == BillboardConfiguration.NoBillboard;
	}

	private static bool DefinitionHasContent(ExportedModelDefinition definition)
	{
		// Lights, sounds, RPCs, assets and visible non-empty geometry count directly.
		if (definition.Content is ExportedLight ||
			definition.Content is ExportedSound ||
			definition.Content is ExportedRpc ||
			definition.Content is ExportedAsset ||
			HasGeometryContent(definition.Content))
		{
			return true;
		}
		// The visited set stops revisits of shared or cyclic definitions, and only visible
		// sub-instances are searched.
		bool HasInnerContent(ExportedModelDefinition def, HashSet<ExportedModelDefinition> visited)
		{
			if (!visited.Add(def))
			{
				return false;
			}
			if (HasGeometryContent(def.Content))
			{
				return true;
			}
			foreach (ExportedModelInstance subInstance in def.SubInstances)
			{
				if (subInstance.IsVisible &&
					subInstance.IsLayerVisible &&
					HasInnerContent(subInstance.Definition, visited))
				{
					return true;
				}
			}
			return false;
		}
		// Only billboard definitions search nested sub-instances for geometry; other definitions
		// have their sub-instances reported separately.
		if (!NeedsToFollowSubInstances(definition))
		{
			var visited = new HashSet<ExportedModelDefinition>();
			return HasInnerContent(definition, visited);
		}
		return false;
	}

	private void CheckSubinstances(TraversalState state, ExportedModelDefinition oldDefinition, ExportedModelDefinition newDefinition)
	{
		// ToDictionary throws if the new sub-instances repeat an Id.
		var newDefinitions = newDefinition.SubInstances.ToDictionary(x => x.Id);
		if (!NeedsToFollowSubInstances(newDefinition))
		{
			newDefinitions.Clear();
		}
		if (NeedsToFollowSubInstances(oldDefinition))
		{
			foreach (ExportedModelInstance oldInstance in oldDefinition.SubInstances)
			{
				if (newDefinitions.TryGetValue(oldInstance.Id, out ExportedModelInstance newInstance))
				{
					// Removing matched entries leaves only new-only instances for the loop below;
					// e.g. old {1,2} and new {2,3} traverse 2, remove 1 and add 3.
					newDefinitions.Remove(oldInstance.Id);
					Traverse(state, oldInstance, newInstance);
				}
				else
				{
					Remove(state.Path, oldInstance);
				}
			}
		}
		foreach (ExportedModelInstance newInstance in newDefinitions.Values)
		{
			Add(state.Path, state.NewEvaluated, newInstance);
		}
	}

	/// <summary>
	/// Hidden instances are skipped together with their whole subtree.
	/// </summary>
	private void Add(EntityPath path, EvaluatedEntityPath evaluated, ExportedModelInstance instance)
	{
		if (!instance.IsVisible || !instance.IsLayerVisible)
			return;

		path = new EntityPath(instance.Id, path);
		evaluated = Concat(evaluated, instance);

		Add(path, evaluated, instance.Definition);
	}

	/// <summary>
	/// Records every content-bearing definition on the way down and descends through every
	/// definition except billboard ones.
	/// </summary>
	private void Add(EntityPath path, EvaluatedEntityPath evaluated, ExportedModelDefinition definition)
	{
		if (DefinitionHasContent(definition))
		{
			var pathedDefinition = new PathedModelDefinition()
			{
				Definition = definition,
				Path = path,
				EvaluatedPath = evaluated
			};
			_addedPaths.Add(pathedDefinition);
		}
		if (NeedsToFollowSubInstances(definition))
		{
			foreach (ExportedModelInstance subInstance in definition.SubInstances)
			{
				Add(path, evaluated, subInstance);
			}
		}
	}

	private void Remove(EntityPath path, ExportedModelInstance instance)
	{
		if (!instance.IsVisible || !instance.IsLayerVisible)
			return;

		path = new EntityPath(instance.Id, path);

		Remove(path, instance.Definition);
	}

	/// <summary>
	/// Mirrors Add, but records only paths.
	/// </summary>
	private void Remove(EntityPath path, ExportedModelDefinition definition)
	{
		if (DefinitionHasContent(definition))
		{
			_removedPaths.Add(path);
		}
		if (NeedsToFollowSubInstances(definition))
		{
			foreach (ExportedModelInstance subInstance in definition.SubInstances)
			{
				Remove(path, subInstance);
			}
		}
	}

	/// <summary>
	/// Compares arrays as sets of equal length, so [a,a,b] and [a,b,b] count as equal.
	/// </summary>
	private static bool Equals<T>(T[] arr1, T[] arr2)
	{
		if (arr1.Length != arr2.Length)
		{
			return false;
		}
		var hashSet = new HashSet<T>(arr1);
		return hashSet.SetEquals(arr2);
	}

	private static bool Equals(EvaluatedEntityPath path1, EvaluatedEntityPath path2)
	{
		return path1.GroupId == path2.GroupId &&
			path1.Transform == path2.Transform &&
			path1.FrontMaterial == path2.FrontMaterial &&
			path1.BackMaterial == path2.BackMaterial &&
			path1.AssetParametricOptionsData == path2.AssetParametricOptionsData;
	}

	/// <summary>
	/// Ids and scene paths append, transforms compose, and group, materials, layer, family and
	/// parametric data are inherited unless the instance sets its own. Read-only stays set once any
	/// ancestor sets it.
	/// </summary>
	private static EvaluatedEntityPath Concat(EvaluatedEntityPath path, ExportedModelInstance instance)
	{
		path ??= EvaluatedEntityPath.Default;

		static string[] Concatenate(string[] arr1, string[] arr2)
		{
			var newArr = new string[arr1.Length + arr2.Length];
			int offset = 0;
			new Span<string>(arr1).CopyTo(new Span<string>(newArr).Slice(offset, arr1.Length));
			offset += arr1.Length;
			new Span<string>(arr2).CopyTo(new Span<string>(newArr).Slice(offset, arr2.Length));
			offset += arr2.Length;
			return newArr;
		}

		// An empty array on the instance keeps the parent's array as is.
		string[] pId = instance.PersistentId is { Length: 0 } ? path.PersistentId : Concatenate(path.PersistentId, instance.PersistentId);

		string[] sHierPath = instance.SceneHierarchyPath is { Length: 0 } ? path.SceneHierarchyPath : Concatenate(path.SceneHierarchyPath, instance.SceneHierarchyPath);

		ExportId group = instance.GroupId == ExportId.Empty ? path.GroupId : instance.GroupId;

		// Parent transform on the left, accumulating down the path.
		dmat4 trans = path.Transform * instance.Transformation;
		ExportId frontMat = instance.FrontMaterial == ExportId.UseParentMaterial ? path.FrontMaterial : instance.FrontMaterial;
		ExportId backMat = instance.BackMaterial == ExportId.UseParentMaterial ? path.BackMaterial : instance.BackMaterial;
		string layerName = string.IsNullOrEmpty(instance.LayerName) ? path.LayerName : instance.LayerName;

		FamilyClass fCls = instance.FamilyClass == FamilyClass.UNDEFINED ? path.FamilyClass : instance.FamilyClass;

		bool readonlyVal = path.IsReadonly || instance.IsReadonly;

		string aData = string.IsNullOrEmpty(instance.AssetParametricOptionsData) ? path.AssetParametricOptionsData : instance.AssetParametricOptionsData;

		var newPath = new EvaluatedEntityPath()
		{
			PersistentId = pId,
			SceneHierarchyPath = sHierPath,
			GroupId = group,
			Transform = trans,
			FrontMaterial = frontMat,
			BackMaterial = backMat,
			LayerName = layerName,
			FamilyClass = fCls,
			IsReadonly = readonlyVal,
			AssetParametricOptionsData = aData
		};
		return newPath;
	}

	internal static bool HasGeometryContent(ExportedModelContent modelContent)
	{
		if (modelContent is ExportedGeometry geometry)
		{
			// Geometry counts only if it has at least one visible face on a visible layer with
			// triangle indices.
			return geometry.Faces.Any(
				face => face.IsVisible &&
						face.IsLayerVisible &&
						face.TriangleIndices.Length != 0);
		}
		return false;
	}

	/// <summary>
	/// Path locates the current definition in the new tree; the two evaluated paths carry inherited
	/// state for each side.
	/// </summary>
	private class TraversalState
	{
		public required EntityPath Path { get; init; }
		public required EvaluatedEntityPath OldEvaluated { get; init; }
		public required EvaluatedEntityPath NewEvaluated { get; init; }
	}
}
