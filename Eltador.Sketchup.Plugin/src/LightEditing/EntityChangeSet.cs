/*
 * Collects entities in three lists: added and modified ones as NodeChildren, and removed ones as
 * TargetChildren. Each getter returns the same list instance for the object's lifetime, so callers
 * fill these lists in place and nothing here copies, clears or deduplicates them.
 */
using Eltador.VideoRecording;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;

namespace LightEditing
{
    public class EntityChangeSet
    {
        private readonly List<NodeChildren> addedEntities = new List<NodeChildren>();
        private readonly List<NodeChildren> modifiedEntities = new List<NodeChildren>();
        private readonly List<TargetChildren> removedEntityIds = new List<TargetChildren>();

        public List<NodeChildren> AddedEntities
        {
            get { return addedEntities; }
        }

        public List<NodeChildren> ModifiedEntities
        {
            get { return modifiedEntities; }
        }

        public List<TargetChildren> RemovedEntityIds
        {
            get { return removedEntityIds; }
        }
    }
}
