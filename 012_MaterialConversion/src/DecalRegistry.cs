/*
 * Tracks which elements each decal has been painted onto, keyed by decal id, together with that
 * decal's type. Paint creates an entry the first time a decal id is seen. It adds the element to a
 * set, so painting the same element twice keeps one copy. Remove drops a decal along with all of
 * its painted elements. An unknown decal id yields an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace MaterialConversion
{
    public class DecalRegistry
    {
        private readonly Dictionary<ElementId, DecalEntry> decals = new Dictionary<ElementId, DecalEntry>();


        public void Remove(Autodesk.Revit.DB.ElementId decalId)
        {
            this.decals.Remove(decalId);
        }

        public void Paint(ElementId decalId, ElementId decalTypeId, ElementId elementId)
        {
            if (!decals.TryGetValue(decalId, out DecalEntry entry))
            {
                // The type id is recorded only when the entry is created. Later calls for the same
                // decal with a different type keep the first type.
                decals[decalId] = entry = new DecalEntry(decalTypeId);
            }

            bool newlyAdded = entry.PaintedElements.Add(elementId);
        }

        public IEnumerable<ElementId> GetElementsOfDecalType(ElementId decalTypeId)
        {
            // Yields the decal ids, not painted elements, whose entry has this type. The query is
            // lazy and scans every entry each time it is enumerated.
            return decals.Where(pair => pair.Value.DecalTypeId == decalTypeId).Select(pair => pair.Key);
        }

        public IEnumerable<ElementId> GetPaintedElements(ElementId decalId)
        {
            return decals.TryGetValue(decalId, out DecalEntry entry) ? entry.PaintedElements : Enumerable.Empty<ElementId>();
        }

        private class DecalEntry
        {
            private readonly ElementId decalTypeId;
            private readonly HashSet<ElementId> paintedElements = new HashSet<Autodesk.Revit.DB.ElementId>();


            public DecalEntry(ElementId decalTypeId)
            {
                this.decalTypeId = decalTypeId;
            }

            public ElementId DecalTypeId
            {
                get { return decalTypeId; }
            }

            public HashSet<Autodesk.Revit.DB.ElementId> PaintedElements
            {
                get { return paintedElements; }
            }
        }
    }
}
