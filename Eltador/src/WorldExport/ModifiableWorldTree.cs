/*
 * Indexes an exported world graph rooted at RootInstance by id and by parent, so that a change can
 * be pushed up through only the ancestors of the changed node. Add walks down from an instance
 * through its definition, faces and sub-instances, filling the id maps and the reverse links.
 * Remove undoes those links and drops a definition when its last instance goes. Replace for an
 * instance rebuilds the parent definition, and Replace for a definition redirects each of its
 * instances, so the two recurse into each other until the root is swapped.
 */
using System.Diagnostics.CodeAnalysis;
using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldExport;

/// <summary>
/// A hierarchical tree-like representation of a 3D world allowing efficient modifications.
/// </summary>
public class ModifiableWorldTree : IModifiableWorldTree
{
	// This datastructure allows efficient updating of the cross reference of entity ids using hash-based data structures 
	// while at the same time not changing any content if not required.
	internal Dictionary<ExportedModelInstance, ExportedModelDefinition> ParentOfInstances { get; } = new();
	/// <summary>
	/// Maps a definition to every instance that refers to it; when an instance removal empties a
	/// set, the definition itself is removed.
	/// </summary>
	internal Dictionary<ExportedModelDefinition, HashSet<ExportedModelInstance>> InstancesOfDefinitions { get; } = new();
	/// <summary>
	/// Records the owning definition of each face; Remove(definition) drops only faces still
	/// recorded against it, so a face already taken over by a newer definition stays.
	/// </summary>
	internal Dictionary<ExportedFace, ExportedModelDefinition> ParentOfFaces { get; } = new();
	
	public Dictionary<ExportId, ExportedFace> FacesById { get; } = new();
	public Dictionary<ExportId, ExportedModelDefinition> DefinitionsById { get; } = new();
	public Dictionary<ExportId, ExportedModelInstance> InstancesById { get; } = new();
	public ExportedModelInstance RootInstance { get; private set; } = new();

	public ModifiableWorldTree()
	{
	}

	/// <summary>
	/// For internal use only: Creates a rewriteable graph for a given root instance. This will become obsolete in the future.
	/// </summary>
	public ModifiableWorldTree(ExportedModelInstance rootInstance)
	{
		RootInstance = rootInstance;
		Add(RootInstance);
	}

	public void Set(ExportedModelInstance rootInstance)
	{
		// The maps are cleared first because Add only overwrites the keys it reaches, and entries
		// from the previous root would otherwise linger.
		Clear();

		RootInstance = rootInstance;
		Add(rootInstance);
	}
	
	public IComponentDefinitions CreateOverlayComponentDefinitions()
	{
		// The overlay reads DefinitionsById through the same dictionary reference, so it sees
		// later changes here, but its writes never reach this tree.
		return new OverlayComponentDefinitions(DefinitionsById);
	}

	/// <inheritdoc cref="IWorldGraphProvider.GetDefinition"/>
	public ExportedModelDefinition GetDefinition(ExportId id)
	{
		return DefinitionsById[id];
	}

	/// <inheritdoc cref="IWorldGraphProvider.TryGetDefinition"/>
	public bool TryGetDefinition(ExportId id, [NotNullWhen(true)] out ExportedModelDefinition? def)
	{
		return DefinitionsById.TryGetValue(id, out def);
	}

	/// <inheritdoc cref="IWorldGraphProvider.TryGetParentOfInstance"/>
	public bool TryGetParentOfInstance(ExportedModelInstance instance, [NotNullWhen(true)] out ExportedModelDefinition? parentDefinition)
	{
		return ParentOfInstances.TryGetValue(instance, out parentDefinition);
	}

	/// <inheritdoc cref="IWorldGraphProvider.GetInstance"/>
	public ExportedModelInstance GetInstance(ExportId id)
	{
		return InstancesById[id];
	}

	/// <inheritdoc cref="IWorldGraphProvider.TryGetInstance"/>
	public bool TryGetInstance(ExportId id, [NotNullWhen(true)] out ExportedModelInstance? inst)
	{
		return InstancesById.TryGetValue(id, out inst);
	}

	/// <inheritdoc cref="IWorldGraphProvider.Replace(ExportedModelDefinition, ExportedModelDefinition)"/>
	public void Replace(ExportedModelDefinition oldDefinition, ExportedModelDefinition newDefinition)
	{
		if (oldDefinition == newDefinition)
			return;

		// The new definition is indexed before the old one is removed, so faces and sub-instances
		// they share are re-parented first and survive the removal.
		Add(newDefinition);
		// The instance set is read before Remove deletes its entry; this lookup throws if the old
		// definition was never indexed.
		HashSet<ExportedModelInstance> instancesOfOldDefinition = InstancesOfDefinitions[oldDefinition];
		Remove(oldDefinition);

		// Redirect instances...
		foreach (ExportedModelInstance inst in instancesOfOldDefinition)
		{
			// Each instance is copied with the new definition, and Replace(instance) then rebuilds
			// its parent chain up to the root.
			ExportedModelInstance newInst = inst with { Definition = newDefinition };
			Replace(inst, newInst);
		}
	}
	
	/// <inheritdoc cref="IWorldGraphProvider.GetDefinitionsWithContentInLayer"/>
	public IEnumerable<ExportedModelDefinition> GetDefinitionsWithContentInLayer(ExportId layerId)
	{
		// A set, so a definition with several matching faces or instances is returned once.
		HashSet<ExportedModelDefinition> definitions = new();
		foreach (KeyValuePair<ExportedFace, ExportedModelDefinition> faceParentPair in ParentOfFaces)
		{
			if (faceParentPair.Key.Layer == layerId)
			{
				definitions.Add(faceParentPair.Value);
			}
		}
		
		foreach (KeyValuePair<ExportedModelInstance, ExportedModelDefinition> instanceParentPair in ParentOfInstances)
		{
			if (instanceParentPair.Key.Layer == layerId)
			{
				definitions.Add(instanceParentPair.Value);
			}
		}

		return definitions;
	}

	/// <inheritdoc cref="IWorldGraphProvider.UpdateAll"/>
	public void UpdateAll(
		Func<ExportedModelDefinition, ExportedModelDefinition> definitionFunction,
		Func<ExportedModelInstance, ExportedModelInstance> instanceFunc,
		Func<ExportedFace, ExportedFace> faceFunc)
	{
		// The definition callback ignores RewriteWorld's second argument; the indexes are rebuilt
		// only when the returned root differs from the current one.
		ExportedModelInstance new_root_instance = WorldGraphOperations.RewriteWorld(
			RootInstance,
			(updatedDefinition, _) => definitionFunction(updatedDefinition),
			instanceFunc,
			faceFunc);

		if (new_root_instance != RootInstance)
			Set(new_root_instance);
	}

	public virtual void Clear()
	{
		RootInstance = new ExportedModelInstance();
		ParentOfFaces.Clear();
		ParentOfInstances.Clear();
		InstancesOfDefinitions.Clear();
		FacesById.Clear();
		DefinitionsById.Clear();
		InstancesById.Clear();
	}

	private void Add(ExportedModelInstance instance)
	{
		// A later instance with the same Id overwrites the earlier one here, while both stay in
		// the reverse sets.
		InstancesById[instance.Id] = instance;
			
		if (!InstancesOfDefinitions.TryGetValue(instance.Definition, out var instances))
			InstancesOfDefinitions[instance.Definition] = instances = new HashSet<ExportedModelInstance>();

		instances.Add(instance);

		Add(instance.Definition);
	}

	private void Add(ExportedModelDefinition definition)
	{
		// Stops when an equal definition is already registered under this id, so shared
		// definitions and unchanged subtrees are walked only once.
		if (DefinitionsById.TryGetValue(definition.Id, out ExportedModelDefinition? oldDef) 
		    && oldDef == definition) 
			return;
		
		DefinitionsById[definition.Id] = definition;

		if (definition.Content is ExportedGeometry mesh)
		{
			foreach (var face in mesh.Faces)
			{
				Add(face, definition);
			}
		}
			
		foreach (var inst in definition.SubInstances)
		{
			// The parent link is written before recursing, so Replace can later find this
			// sub-instance's definition.
			ParentOfInstances[inst] = definition;
			Add(inst);
		}
	}

	private void Add(ExportedFace face, ExportedModelDefinition def)
	{
		FacesById[face.Id] = face;
		ParentOfFaces[face] = def;
	}

	public void Replace(ExportedModelInstance oldInstance, ExportedModelInstance newInstance)
	{
		if (oldInstance == newInstance)
			return;

		Add(newInstance);

		// The root has no parent definition, so it is swapped directly instead of being rebuilt
		// through an ancestor.
		if (oldInstance == RootInstance)
		{
			Remove(oldInstance);
			RootInstance = newInstance;
			return;
		}

		// The parent must be read before Remove deletes the ParentOfInstances entry.
		ExportedModelDefinition parent = ParentOfInstances[oldInstance];
		Remove(oldInstance);

		// Update all instances at once, to reduce the number of temporary objects.
		ExportedModelDefinition newParent = parent with
		{
			SubInstances = parent.SubInstances.Select(x => x == oldInstance ? newInstance : x).ToArray()
		};

		// Replacing the parent moves the change up one level per call. Example: after definition D
		// changes, its instance I1 is copied; its parent R is copied with the new I1; and the root
		// instance that uses R is then copied and becomes RootInstance.
		Replace(parent, newParent);
	}

	private void Remove(ExportedModelInstance instance)
	{
		// Remove from all the references
		if (InstancesById.TryGetValue(instance.Id, out ExportedModelInstance? actualInst) 
		    && actualInst == instance)
			InstancesById.Remove(instance.Id);

		ParentOfInstances.Remove(instance);
			
		ExportedModelDefinition definition = instance.Definition;
		if (InstancesOfDefinitions.TryGetValue(definition, out HashSet<ExportedModelInstance>? instances))
		{
			instances.Remove(instance);
			// Removing the last instance removes its definition, which in turn cascades to that
			// definition's own faces and sub-instances.
			if (instances.Count == 0)
			{
				Remove(definition);
			}
		}
	}

	private void Remove(ExportedModelDefinition definition)
	{
		// The id entry is dropped only if it still holds this definition, so a different
		// definition already registered under the same id by Add is kept.
		if (DefinitionsById.TryGetValue(definition.Id, out ExportedModelDefinition? actualDef) 
		    && actualDef == definition)
			DefinitionsById.Remove(definition.Id);

		InstancesOfDefinitions.Remove(definition);

		if (definition.Content is ExportedGeometry mesh)
		{
			foreach (var face in mesh.Faces)
			{
				if (ParentOfFaces[face] == definition)
				{
					Remove(face);
				}
			}
		}
			
		foreach (var inst in definition.SubInstances)
		{
			// Sub-instances already re-parented to a newer definition are left in place.
			if (ParentOfInstances.TryGetValue(inst, out actualDef) 
			    && actualDef == definition)
				Remove(inst);
		}
	}

	private void Remove(ExportedFace face)
	{
		if (FacesById.TryGetValue(face.Id, out ExportedFace? actualFace) 
		    && actualFace == face)
			FacesById.Remove(face.Id);

		ParentOfFaces.Remove(face);
	}

	/// <summary>
	/// Describes two dictionaries whereas values stored in the overlay dictionary have precedence over the base dictionary 
	/// </summary>
	private sealed class OverlayComponentDefinitions : IComponentDefinitions
	{
		private readonly IDictionary<ExportId, ExportedModelDefinition> _baseDictionary;
		private readonly Dictionary<ExportId, ExportedModelDefinition> _overlayDictionary = new();

		public OverlayComponentDefinitions(IDictionary<ExportId, ExportedModelDefinition> baseDictionary)
		{
			_baseDictionary = baseDictionary;
		}

		/// <inheritdoc cref="IReadOnlyComponentDefinitions.TryGetValue(ExportId, out ExportedModelDefinition)"/>
		public bool TryGetValue(ExportId id, [NotNullWhen(true)] out ExportedModelDefinition? definition)
		{
			// The overlay is checked first, and the base is consulted only on a miss, so an
			// overlay entry hides a base entry with the same id.
			return _overlayDictionary.TryGetValue(id, out definition) || _baseDictionary.TryGetValue(id, out definition);
		}

		/// <inheritdoc cref="IComponentDefinitions.this[ExportId]"/>
		public ExportedModelDefinition this[ExportId id]
		{
			get => _overlayDictionary.TryGetValue(id, out ExportedModelDefinition? def) ? def : _baseDictionary[id];
			// Writes go only to the overlay and leave the base dictionary unchanged.
			set => _overlayDictionary[id] = value;
		}
	}
}
