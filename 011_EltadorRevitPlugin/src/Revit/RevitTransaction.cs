/*
 * Accumulates the ids of elements added, modified and deleted over several Revit document changes,
 * together with two flags. Add, Modify and Delete fold each new event into the existing sets so
 * that opposite events cancel or merge. Include merges another transaction, and a full-export
 * request overrides and clears all the sets.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.Revit
{
    public class RevitTransaction
    {
        public bool NeedsFullExport { get; set; }

        public bool NeedsLinkedProjectCheck { get; set; }

        public HashSet<ElementId> AddedElementIds { get; }

        public HashSet<ElementId> ModifiedElementIds { get; }

        public HashSet<ElementId> DeletedElementIds { get; }

        /// <summary>
        /// Looks only at the three sets; the two flags do not affect it.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (!AddedElementIds.Any() && !ModifiedElementIds.Any())
                {
                    return !DeletedElementIds.Any();
                }
                return false;
            }
        }

        public RevitTransaction()
        {
            AddedElementIds = new HashSet<ElementId>();
            ModifiedElementIds = new HashSet<ElementId>();
            DeletedElementIds = new HashSet<ElementId>();
        }

        /// <summary>
        /// The sets are stored by reference, so changes made here are seen by whoever passed them
        /// in.
        /// </summary>
        public RevitTransaction(HashSet<ElementId> added, HashSet<ElementId> modified, HashSet<ElementId> deleted)
        {
            AddedElementIds = added;
            ModifiedElementIds = modified;
            DeletedElementIds = deleted;
        }

        /// <summary>
        /// Re-adding a deleted id turns it into a modification. For example, if id 7 was deleted
        /// and is added again, it ends in ModifiedElementIds only.
        /// </summary>
        public void Add(IEnumerable<ElementId> ids)
        {
            foreach (ElementId id in ids)
            {
                if (DeletedElementIds.Remove(id))
                {
                    ModifiedElementIds.Add(id);
                }
                else
                {
                    AddedElementIds.Add(id);
                }
            }
        }

        /// <summary>
        /// Ids already in AddedElementIds stay in that set, since a newly added element is reported
        /// in full anyway.
        /// </summary>
        public void Modify(IEnumerable<ElementId> ids)
        {
            foreach (ElementId id in ids)
            {
                if (!AddedElementIds.Contains(id))
                {
                    ModifiedElementIds.Add(id);
                }
            }
        }

        /// <summary>
        /// A modified id moves to DeletedElementIds. An id that was only added disappears from all
        /// sets, because add then delete cancels out. An id in neither set is recorded as deleted.
        /// </summary>
        public void Delete(IEnumerable<ElementId> ids)
        {
            foreach (ElementId id in ids)
            {
                if (ModifiedElementIds.Remove(id) || !AddedElementIds.Remove(id))
                {
                    DeletedElementIds.Add(id);
                }
            }
        }

        /// <summary>
        /// Once NeedsFullExport is set, later changes are ignored. A full export requested by the
        /// other transaction clears all the sets. An empty transaction copies the other's sets
        /// directly. Otherwise the other's events are replayed in the order add, modify, delete, so
        /// an id this transaction added and the other deleted vanishes.
        /// </summary>
        public void Include(RevitTransaction otherTransaction)
        {
            if (NeedsFullExport)
            {
                return;
            }
            if (otherTransaction.NeedsFullExport)
            {
                NeedsFullExport = true;
                AddedElementIds.Clear();
                ModifiedElementIds.Clear();
                DeletedElementIds.Clear();
                return;
            }
            NeedsLinkedProjectCheck |= otherTransaction.NeedsLinkedProjectCheck;
            if (AddedElementIds.Count == 0 && ModifiedElementIds.Count == 0 && DeletedElementIds.Count == 0)
            {
                AddedElementIds.UnionWith(otherTransaction.AddedElementIds);
                ModifiedElementIds.UnionWith(otherTransaction.ModifiedElementIds);
                DeletedElementIds.UnionWith(otherTransaction.DeletedElementIds);
            }
            else
            {
                Add(otherTransaction.AddedElementIds);
                Modify(otherTransaction.ModifiedElementIds);
                Delete(otherTransaction.DeletedElementIds);
            }
        }
    }
}
