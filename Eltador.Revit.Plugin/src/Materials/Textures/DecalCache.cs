/*
 * Keeps an in-memory index from each decal's element id to its decal type and the set of elements
 * it is painted on. Add builds entries and Remove deletes them. Lookups work either by decal id or
 * by scanning for every decal of a given type.
 */
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.Materials.Textures
{
    public class DecalCache
    {
        private readonly Dictionary<ElementId, DecalInstance> _decals = new Dictionary<ElementId, DecalInstance>();

        public void Remove(ElementId decalId)
        {
            _decals.Remove(decalId);
        }

        /// <summary>
        /// The first Add for a decal fixes its type. Later calls only add elements and ignore any
        /// different decalTypeId. The HashSet drops repeated element ids.
        /// </summary>
        public void Add(ElementId decalId, ElementId decalTypeId, ElementId elementId)
        {
            if (!_decals.TryGetValue(decalId, out DecalInstance instance))
            {
                _decals[decalId] = instance = new DecalInstance(decalTypeId);
            }

            instance.PaintedElements.Add(elementId);
        }

        /// <summary>
        /// This is a lazy linear scan over all entries. Changing the cache while the result is
        /// being enumerated throws.
        /// </summary>
        public IEnumerable<ElementId> GetDecalsOfType(ElementId decalTypeId)
        {
            return _decals.Where(x => x.Value.DecalTypeId == decalTypeId).Select(x => x.Key);
        }

        public IEnumerable<ElementId> GetElementsWithDecal(ElementId decalId)
        {
            if (_decals.TryGetValue(decalId, out var decal))
            {
                // The live set is returned, not a copy, so later Add calls show up in it.
                return decal.PaintedElements;
            }

            return Enumerable.Empty<ElementId>();
        }

        private class DecalInstance
        {
            public DecalInstance(ElementId decalTypeId)
            {
                DecalTypeId = decalTypeId;
            }

            public HashSet<ElementId> PaintedElements { get; } = new HashSet<ElementId>();
            public ElementId DecalTypeId { get; }
        }
    }
}
