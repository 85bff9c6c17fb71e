/*
 * Records which decal elements paint which elements, keyed by decal id and storing each decal's
 * type. This lets callers look up the decals of a type and the elements a given decal paints.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.Export
{
    public class DecalCache
    {
        private readonly Dictionary<ElementId, DecalInstance> _decals = new Dictionary<ElementId, DecalInstance>();

        private class DecalInstance
        {
            public DecalInstance(ElementId decalTypeId)
            {
                DecalTypeId = decalTypeId;
            }

            public ElementId DecalTypeId { get; }

            public HashSet<ElementId> PaintedElements { get; } = new HashSet<ElementId>();
        }

        public void Remove(ElementId decalId)
        {
            _decals.Remove(decalId);
        }

        /// <summary>
        /// The type is stored only when a decal is first seen; later calls that pass a different
        /// type keep the first one. The set absorbs repeated element ids.
        /// </summary>
        public void Add(ElementId decalId, ElementId decalTypeId, ElementId elementId)
        {
            if (!_decals.TryGetValue(decalId, out var instance))
            {
                _decals[decalId] = instance = new DecalInstance(decalTypeId);
            }

            instance.PaintedElements.Add(elementId);
        }

        /// <summary>
        /// A linear, lazily evaluated scan: results reflect the cache at enumeration time, and
        /// adding or removing entries while enumerating makes the dictionary throw.
        /// </summary>
        public IEnumerable<ElementId> GetDecalsOfType(ElementId decalTypeId)
        {
            return _decals.Where(x => x.Value.DecalTypeId == decalTypeId).Select(x => x.Key);
        }

        public IEnumerable<ElementId> GetElementsWithDecal(ElementId decalId)
        {
            if (_decals.TryGetValue(decalId, out var instance))
            {
                // Returns the live set, so later Add calls show up in it. An unknown decal id
                // yields an empty sequence.
                return instance.PaintedElements;
            }

            return Enumerable.Empty<ElementId>();
        }
    }
}
