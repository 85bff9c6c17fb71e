/*
 * Accumulates the element ids that Revit transactions changed into added, modified and deleted
 * sets, plus flags for a full export and a linked-project check. Each new change is folded into
 * the existing sets by rules that cancel or convert earlier entries. Include merges another
 * accumulation by replaying its sets through Add, Modify and Delete, unless a full export makes
 * the sets irrelevant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public class RevitTransaction
    {
        #region Properties

        public bool NeedsFullExport { get; set; }

        public bool NeedsLinkedProjectCheck { get; set; }

        public HashSet<ElementId> AddedElementIds { get; }

        public HashSet<ElementId> ModifiedElementIds { get; }

        public HashSet<ElementId> DeletedElementIds { get; }

        #endregion

        #region CreationAndDestruction

        public RevitTransaction()
        {
            AddedElementIds = new HashSet<ElementId>();
            ModifiedElementIds = new HashSet<ElementId>();
            DeletedElementIds = new HashSet<ElementId>();
        }

        /// <summary>
        /// Keeps the given sets themselves, so changes made through this object show up in the
        /// caller's sets.
        /// </summary>
        public RevitTransaction(
            HashSet<ElementId> added, HashSet<ElementId> modified, HashSet<ElementId> deleted)
        {
            AddedElementIds = added;
            ModifiedElementIds = modified;
            DeletedElementIds = deleted;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Looks only at the sets; the flags are not counted.
        /// </summary>
        public bool IsEmpty => !AddedElementIds.Any() && !ModifiedElementIds.Any() && !DeletedElementIds.Any();

        public void Add(IEnumerable<ElementId> ids)
        {
            foreach (var elementId in ids)
            {
                // Deleted and then added again counts as modified, e.g. deleted {7} followed by
                // Add(7) leaves modified {7} and deleted empty.
                if (DeletedElementIds.Remove(elementId))
                {
                    ModifiedElementIds.Add(elementId);
                    continue;
                }

                AddedElementIds.Add(elementId);
            }
        }

        public void Modify(IEnumerable<ElementId> ids)
        {
            foreach (var elementId in ids)
            {
                // An id added earlier stays reported only as added.
                if (!AddedElementIds.Contains(elementId))
                {
                    ModifiedElementIds.Add(elementId);
                }
            }
        }

        public void Delete(IEnumerable<ElementId> ids)
        {
            foreach (var elementId in ids)
            {
                // Deleting a modified id moves it to deleted. Deleting an id added here drops it
                // entirely, e.g. added {3} followed by Delete(3) leaves every set empty. Any other
                // id is recorded as deleted.
                if (ModifiedElementIds.Remove(elementId) || ! AddedElementIds.Remove(elementId))
                {
                    DeletedElementIds.Add(elementId);
                }
            }
        }

        public void Include(RevitTransaction otherTransaction)
        {
            // Once a full export is pending, nothing more needs tracking.
            if (NeedsFullExport)
            {
                return;
            }

            if (otherTransaction.NeedsFullExport)
            {
                // A full export covers every id, so the sets are cleared.
                NeedsFullExport = true;
                AddedElementIds.Clear();
                ModifiedElementIds.Clear();
                DeletedElementIds.Clear();
                return;
            }

            if (otherTransaction.NeedsLinkedProjectCheck)
            {
                NeedsLinkedProjectCheck = true;
            }

            // An empty target copies the other sets directly, skipping the merge rules.
            if (AddedElementIds.Count == 0 && ModifiedElementIds.Count == 0 && DeletedElementIds.Count == 0)
            {
                AddedElementIds.UnionWith(otherTransaction.AddedElementIds);
                ModifiedElementIds.UnionWith(otherTransaction.ModifiedElementIds);
                DeletedElementIds.UnionWith(otherTransaction.DeletedElementIds);
                return;
            }

            Add(otherTransaction.AddedElementIds);
            Modify(otherTransaction.ModifiedElementIds);
            Delete(otherTransaction.DeletedElementIds);
        }

        #endregion
    }
}
