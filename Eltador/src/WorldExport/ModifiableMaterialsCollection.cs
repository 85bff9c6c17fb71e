/*
 * Holds a mutable map from entity id to material, where a repeated id replaces the earlier
 * material. WorldGraphMaterials objects are built from the current map on request.
 */
using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldExport;

public class ModifiableMaterialsCollection : IModifiableMaterialsCollection
{
	private readonly Dictionary<ExportId, WorldGraphMaterial> _allMaterials = new();

	/// <inheritdoc cref="IModifiableMaterialsCollection.CreateSnapshot"/>
	public WorldGraphMaterials CreateSnapshot() => new WorldGraphMaterials(_allMaterials);

	/// <inheritdoc cref="IModifiableMaterialsCollection.AddOrUpdate"/>
	public void AddOrUpdate(ExportId entityId, WorldGraphMaterial material) => _allMaterials[entityId] = material;

	/// <inheritdoc cref="IModifiableMaterialsCollection.Clear"/>
	public void Clear() => _allMaterials.Clear();

	/// <inheritdoc cref="IModifiableMaterialsCollection.Remove"/>
	public void Remove(ExportId entityId) => _allMaterials.Remove(entityId);

	/// <inheritdoc cref="IModifiableMaterialsCollection.Set"/>
	public void Set(IDictionary<ExportId, WorldGraphMaterial> materials)
	{
		// Set replaces the whole content, so any entry not in materials is dropped.
		_allMaterials.Clear();
		foreach (var keyValue in materials)
		{
			_allMaterials[keyValue.Key] = keyValue.Value;
		}
	}

	public bool Contains(ExportId entityId) => _allMaterials.ContainsKey(entityId);
}
