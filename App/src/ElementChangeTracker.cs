using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace App
{
    public class ElementChangeTracker
    {
        public ElementChangeTracker() : this(new HashSet<ElementId>(), new HashSet<ElementId>(), new HashSet<ElementId>())
        {

        }

        public ElementChangeTracker(HashSet<ElementId> addedElementIds, HashSet<ElementId> modifiedElementIds, HashSet<ElementId> deletedElementIds)
        {
            this.addedElementIds = addedElementIds;
            this.modifiedElementIds = modifiedElementIds;
            this.deletedElementIds = deletedElementIds;
        }
        public bool NeedsFullExport { get; set; }

        public HashSet<ElementId> AddedElementIds
        {
            get { return this.addedElementIds; }
        }

        public HashSet<ElementId> ModifiedElementIds
        {
            get { return this.modifiedElementIds; }
        }

        public HashSet<ElementId> DeletedElementIds
        {
            get { return this.deletedElementIds; }
        }

        public bool HasChanges
        {
            // True when any of the three sets holds an id.
            get { return this.AddedElementIds.Any() || this.ModifiedElementIds.Any() || this.DeletedElementIds.Any(); }
        }

        /// <summary>
        /// An id first deleted and then added again ends as modified, not added, since the consumer
        /// still holds the old element for it.
        /// </summary>
        public void RecordAdded(IEnumerable<ElementId> addedIds)
        {
            foreach (var addedId in addedIds)
            {
                if (this.DeletedElementIds.Remove(addedId))
                {
                    // Revit reused the element id: Even if id deleted before this somehow might have changed
                    this.ModifiedElementIds.Add(addedId);
                }
                else
                {
                    this.AddedElementIds.Add(addedId);
                }
            }
        }

        /// <summary>
        /// Ids already pending as added are left out, because the add will carry the current state
        /// anyway.
        /// </summary>
        public void RecordModified(IEnumerable<ElementId> modifiedIds)
        {
            foreach (var modifiedId in modifiedIds)
            {
                if (this.AddedElementIds.Contains(modifiedId))
                {
                    // Since the element was added to export data earlier, it doesn't need to be explicitly tracked as mofified
                    continue;
                }

                this.ModifiedElementIds.Add(modifiedId);
            }
        }

        /// <summary>
        /// Deleting an id that was only added in this batch cancels out completely. A modified id
        /// moves to deleted.
        /// </summary>
        public void RecordDeleted(IEnumerable<ElementId> removedIds)
        {
            foreach (var removedId in removedIds)
            {
                if (this.ModifiedElementIds.Remove(removedId))
                {
                    // Revit reused the element id: An additional delete notification indicates that the id is free again
                }
                else if (this.AddedElementIds.Remove(removedId))
                {
                    // Element was added in the export data before and now does not exist too much more: Shouldn't need to be tracked
                    continue;
                }

                this.DeletedElementIds.Add(removedId);
            }
        }

        /// <summary>
        /// A pending full export absorbs everything, and a full export in the other tracker clears
        /// the three sets here. With pending changes, the other's ids are replayed through the
        /// Record methods so the rules above still hold; when this tracker is empty, a plain union
        /// is enough.
        /// </summary>
        public void MergeFrom(ElementChangeTracker other)
        {
            if (this.NeedsFullExport)
            {
                return;
            }

            if (other.NeedsFullExport)
            {
                this.NeedsFullExport = true;
                this.AddedElementIds.Clear();
                this.ModifiedElementIds.Clear();
                this.DeletedElementIds.Clear();
                return;
            }

            if ((this.AddedElementIds.Count > 0) || (this.ModifiedElementIds.Count > 0) || (this.DeletedElementIds.Count > 0))
            {
                RecordAdded(other.addedElementIds);
                RecordModified(other.modifiedElementIds);
                RecordDeleted(other.deletedElementIds);
            }
            else
            {
                this.AddedElementIds.UnionWith(other.AddedElementIds);
                this.ModifiedElementIds.UnionWith(other.ModifiedElementIds);
                this.DeletedElementIds.UnionWith(other.DeletedElementIds);
            }
        }

        private readonly HashSet<ElementId> addedElementIds;
        private readonly HashSet<ElementId> modifiedElementIds;
        private readonly HashSet<ElementId> deletedElementIds;
    }
}
