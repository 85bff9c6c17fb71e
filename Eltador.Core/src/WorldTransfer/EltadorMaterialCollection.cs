/*
 * Maps CAD export material ids to integer material ids drawn from an IdManager, caching each
 * mapping in a concurrent dictionary so repeated lookups of one id return the same number. GetId
 * handles special ids first, allocates on first sight and raises MaterialAdded only for new
 * mappings. Clear empties the cache, resets the allocator and draws the default material's id,
 * which SendDefaultMaterials then passes to the world API; until Clear runs, that id is 0.
 */
using System;
using Eltador.Cad.ExportedWorld;
using Eltador.Materials;
using Eltador.RendererApi;
using System.Collections.Concurrent;

namespace Eltador.WorldTransfer
{
    public class EltadorMaterialCollection : IEltadorMaterialCollection
    {
        /// <summary>
        /// Holds material ids given to materials by Eltador.
        /// </summary>
        private readonly IdManager _idManager = new IdManager();
        /// <summary>
        /// Cache for mapping CAD-Id <=> Eltador Id.
        /// The key is the CAD Id, the value is the Eltador Id.
        /// UseParentMaterial is implicitly reserved for objects that do not have/specify materials,
        /// so it must not be used by users.
        /// </summary>
        private readonly ConcurrentDictionary<ExportId, int> _registeredMaterials = new ConcurrentDictionary<ExportId, int>();
        private int _defaultId;

        public int GetId(ExportId materialId)
        {
            // Special ids are handled before the HasValue test and the cache, so they never
            // receive an allocated id.
            if (materialId == ExportId.UseParentMaterial)
                throw new ArgumentException($"Root instance cannot have a parent material", nameof(materialId));

            if (materialId == ExportId.NoMaterial)
                return -1;

            // Every id without a value shares the default material's id and raises no event.
            if (!materialId.HasValue)
                return _defaultId;

            var wasAdded = GetOrAddId(materialId, out var id);
            if (wasAdded)
                MaterialAdded?.Invoke(this, new MaterialAddedEventArgs(materialId, id));

            return id;
        }

        private bool GetOrAddId(ExportId materialId, out int id)
        {
            var newValue = false;
            // newValue is set inside the factory, so it is true only when the factory ran during
            // this call.
            id = _registeredMaterials.GetOrAdd(materialId, key =>
            {
                newValue = true;
                return _idManager.GetId();
            });
            return newValue;
        }

        public bool HasId(ExportId materialId, out int eltadorId)
        {
            // An id without a value reports no mapping and 0 here, although GetId maps it to the
            // default id.
            if (!materialId.HasValue)
            {
                eltadorId = 0;
                return false;
            }
            return _registeredMaterials.TryGetValue(materialId, out eltadorId);
        }

        public bool RemoveId(ExportId materialId, out int eltadorId)
        {
            if (!materialId.HasValue)
            {
                eltadorId = 0;
                return false;
            }
            return _registeredMaterials.TryRemove(materialId, out eltadorId);
        }

        public void SendDefaultMaterials(IEltadorWorldApi worldApi)
        {
            var defaultMaterial = GetDefaultMaterial();
            var materialParams = defaultMaterial.Material;
            var textureParams = defaultMaterial.Texture;

            // Sends the id drawn by the last Clear, with roughness 1 and specular 0.
            worldApi.AddMaterial(_defaultId, ref materialParams, ref textureParams);
        }

        private ExportedMaterial GetDefaultMaterial()
        {
            var materialParams = MaterialParameter.Default;
            materialParams.roughness = 1f;
            materialParams.specular = 0f;

            return new ExportedMaterial(null, materialParams, TextureParams.Default);
        }

        public void Clear()
        {
            _registeredMaterials.Clear();
            // Resetting before drawing the default id makes it the fresh allocator's first id.
            _idManager.Reset();
            _defaultId = _idManager.GetId();
        }

        public event EventHandler<MaterialAddedEventArgs> MaterialAdded;
    }
}
