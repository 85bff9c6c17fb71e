/*
 * Stores materials exported for the render queue under export ids, and groups the source material
 * instances by name so one named material can be replaced or renamed across all its instances.
 * Every public method takes one lock; Rename calls Add and Remove on the same thread, which works
 * because C# locks are re-entrant. Adding needs the id to be absent, so callers remove an existing
 * id first. The members of the general IModifiableMaterialsCollection interface that this type
 * does not serve throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Material.Conversion;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using Eltador.WorldExport;

namespace Eltador.Sollavex.Plugin.RenderQueue.Transaction
{
    public sealed class SollavexModifiableMaterialsCollection :
        ISollavexModifiableMaterialsCollection, IModifiableMaterialsCollection
    {
        /// <summary>
        /// The converted material for each export id, from which snapshots are made.
        /// </summary>
        private readonly Dictionary<ExportId, WorldGraphMaterial> _exportedMaterials = new();
        /// <summary>
        /// Source instances per material name; each instance's id is also a key of
        /// _exportedMaterials.
        /// </summary>
        private readonly Dictionary<string, List<RenderQueueMaterialBase>> _materialInstances = new();
        private readonly object _lock = new();
        private readonly ILogger _logger;

        public SollavexModifiableMaterialsCollection(ILogger logger)
        {
            _logger = logger;
        }

        public WorldGraphMaterials CreateSnapshot()
        {
            lock (_lock)
            {
                return new WorldGraphMaterials(_exportedMaterials);
            }
        }

        private Dictionary<ExportId, WorldGraphMaterial> GetMaterials()
        {
            lock (_lock)
            {
                // Returns a separate dictionary, so later changes to the collection do not show in
                // it.
                return new Dictionary<ExportId, WorldGraphMaterial>(_exportedMaterials);
            }
        }

        public void Add(RenderQueueMaterialBase material)
        {
            lock (_lock)
            {
                AddToCache(material, MaterialConverter.ConvertRenderQueueMaterialBaseToCadMaterial(material));
            }
        }

        public void Replace(string materialName, Cad.Materials.Material material)
        {
            lock (_lock)
            {
                // Each instance under the name gets the new material converted with that
                // instance's own colour, so instances sharing a name can keep different colours.
                if (_materialInstances.TryGetValue(materialName, out var materialInstances))
                {
                    foreach (var instance in materialInstances)
                    {
                        _exportedMaterials[GetExportId(instance)] = new WorldGraphMaterial { MainMaterial = MaterialConverter.ConvertCadMaterialForOverwrite(
                            material,
                            instance.Color.rgb
                        ) };
                    }

                    return;
                }
            }

            // Reached only when the name is unknown, after the lock is released.
            _logger.LogWarning("No such material in _materialInstances with materialName: " + materialName);
        }

        public bool Rename(string oldName, string newName)
        {
            lock (_lock)
            {
                if (!_materialInstances.ContainsKey(oldName)) return false;

                var keywordsChanged = false;
                // A copy is iterated because Remove and Add change the list held under oldName.
                var materialInstancesCopy = _materialInstances[oldName].ToList();
                foreach (var materialInstance in materialInstancesCopy)
                {
                    keywordsChanged |= HasPotentialKeywordChanges(materialInstance);
                    Remove(materialInstance.Id);
                    var renamedInstance = SetName(materialInstance, newName);
                    Add(renamedInstance);
                }

                // True if any renamed instance could have changed keywords, otherwise false; an
                // unknown oldName also returns false.
                return keywordsChanged;
            }
        }

        private static bool HasPotentialKeywordChanges(RenderQueueMaterialBase materialInstance) =>
            materialInstance is RenderQueueMaterial { AttachedNativeMaterial: null or { Attached: null } };

        public void Remove(VgsId id)
        {
            lock (_lock)
            {
                if (!Contains(id))
                {
                    return;
                }

                var exportId = new ExportId(id);
                _exportedMaterials.Remove(exportId);
                // Finds the name whose list holds the id, removes that instance, and drops the
                // name once its list is empty.
                var materialEntry = _materialInstances.First(m => m.Value.Any(l => GetExportId(l) == exportId));
                materialEntry.Value.RemoveAll(l => GetExportId(l) == exportId);
                if (materialEntry.Value.Count == 0)
                {
                    _materialInstances.Remove(materialEntry.Key);
                }
            }
        }

        public void Clear()
        {
            throw new NotSupportedException($"Material collection is created per export session in Sollavex, so it should never be cleared.");
        }

        public bool Contains(VgsId id)
        {
            lock (_lock)
            {
                return _exportedMaterials.ContainsKey(new ExportId(id));
            }
        }

        public bool Contains(ExportId entityId)
        {
            lock (_lock)
            {
                return _exportedMaterials.ContainsKey(entityId);
            }
        }

        private static RenderQueueMaterialBase SetName(RenderQueueMaterialBase materialInstance, string newName)
        {
            if (materialInstance is RenderQueueMaterial { AttachedNativeMaterial: not null } renderQueueMaterial)
            {
                // The attached native material is renamed in place, so the new name also shows
                // through any other reference to that object.
                renderQueueMaterial.AttachedNativeMaterial.Name = newName;
            }

            // Returns a record copy carrying the new name, and leaves the original instance
            // unchanged.
            return materialInstance with { Name = newName };
        }

        private void AddToCache(RenderQueueMaterialBase materialInstance, Cad.Materials.Material material)
        {
            if (!_materialInstances.TryGetValue(materialInstance.Name, out var instances))
            {
                instances = new List<RenderQueueMaterialBase>();
                _materialInstances.Add(materialInstance.Name, instances);
            }

            instances.Add(materialInstance);
            // Dictionary.Add throws if the export id is already present, so an id must be removed
            // before it is added again.
            _exportedMaterials.Add(GetExportId(materialInstance), new WorldGraphMaterial { MainMaterial = material });
        }

        private static ExportId GetExportId(RenderQueueMaterialBase renderQueueMaterial) => new(renderQueueMaterial.Id);

        public void AddOrUpdate(ExportId entityId, WorldGraphMaterial material) => throw new NotSupportedException();

        public void Remove(ExportId entityId) => throw new NotSupportedException();

        public void Set(IDictionary<ExportId, WorldGraphMaterial> materials) => throw new NotSupportedException();
    }
}
