/*
 * Tracks, per decal element id, its decal type id and the set of element ids it paints. Entries
 * are built up through Add and queried either by decal type or by decal.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.Materials.Textures;

public class DecalCache
{
    private readonly Dictionary<ElementId, DecalInstance> _decals = new();

    public void Remove(ElementId decalId)
    {
        _decals.Remove(decalId);
    }

    public void Add(ElementId decalId, ElementId decalTypeId, ElementId elementId)
    {
        if (!_decals.TryGetValue(decalId, out var decal))
        {
            // The type id is recorded only when a decal is first added; later Adds with a
            // different type id keep the first one.
            _decals[decalId] = decal = new DecalInstance(decalTypeId);
        }

        decal.PaintedElements.Add(elementId);
    }

    public IEnumerable<ElementId> GetDecalsOfType(ElementId decalTypeId)
    {
        return _decals.Where(x => x.Value.DecalTypeId == decalTypeId).Select(x => x.Key);
    }

    public IEnumerable<ElementId> GetElementsWithDecal(ElementId decalId)
    {
        if (_decals.TryGetValue(decalId, out var decal))
        {
            // Returns the live HashSet, so later Add calls for this decal show through it.
            return decal.PaintedElements;
        }

        return Enumerable.Empty<ElementId>();
    }

    private class DecalInstance
    {
        public ElementId DecalTypeId { get; }
        public HashSet<ElementId> PaintedElements { get; } = new();

        public DecalInstance(ElementId decalTypeId)
        {
            DecalTypeId = decalTypeId;
        }
    }
}
