/*
 * Keeps, for each decal type id, the material id it was first registered with and the set of
 * elements painted with it; AddPaintedElement fills the map, and the getters query it either by
 * decal type or by material.
 */
namespace App
{
   using Autodesk.Revit.DB;
   using System.Collections.Generic;
   using System.Linq;

   public class DecalRegistry
   {
      private readonly Dictionary<ElementId, DecalEntry> _decalToInfoMap = new Dictionary<ElementId, DecalEntry>();

      public DecalRegistry()
      {
      }

      public void RemoveDecal( ElementId decalTypeId )
      {
         _decalToInfoMap.Remove( decalTypeId );
      }

      public void AddPaintedElement( ElementId decalTypeId, ElementId materialId, ElementId paintedElement )

      {
         // Only the first call for a decal type creates its entry, so later calls keep the
         // original material id even if they pass another.
         if ( !_decalToInfoMap.TryGetValue( decalTypeId, out DecalEntry info ) )
         {
            _decalToInfoMap[decalTypeId] = info = new DecalEntry( materialId );
         }

         // The set ignores an element already recorded for this decal type.
         bool isNew = info.PaintedElements.Add( paintedElement );
      }

      public IEnumerable<ElementId> GetDecalElements( ElementId materialId ) =>
         _decalToInfoMap.Where( kv => kv.Value.DecalTypeId == materialId ).Select( kv => kv.Key );

      /// <summary>
      /// Returns the entry's own set rather than a snapshot, so later additions show through to
      /// callers holding it.
      /// </summary>
      public IEnumerable<ElementId> GetPaintedElements( ElementId decalTypeId )
      {
         if ( _decalToInfoMap.TryGetValue( decalTypeId, out DecalEntry info ) )
         {
            return info.PaintedElements;
         }

         return Enumerable.Empty<ElementId>();
      }

      private class DecalEntry
      {
         private readonly ElementId _decalTypeId;
         private readonly HashSet<ElementId> _paintedElements = new HashSet<ElementId>();

         public DecalEntry( ElementId decalTypeId )
         {
            _decalTypeId = decalTypeId;
         }

         public ElementId DecalTypeId => _decalTypeId;
         public HashSet<ElementId> PaintedElements => _paintedElements;
      }
   }
}
