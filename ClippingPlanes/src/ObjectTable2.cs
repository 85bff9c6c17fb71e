/*
 * Tracks pending changes to items keyed by Guid in three disjoint sets: newly created entries,
 * changed entries that already existed, and removed keys. SetEntry, UpdateEntry and DeleteEntry
 * move an id between these sets, so each id sits in at most one of them. Misordered call sequences
 * are logged through ErrorReporter with the caller's member name instead of throwing. Readers use
 * AllEntries for every live item, SecondaryEntries for changed pre-existing items only, and
 * AllKeys for ids that were either changed or removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ClippingPlanes
{
    public class ObjectTable2<TableItem>
    {
        private readonly Dictionary<Guid, TableItem> createdEntries =
           new Dictionary<Guid, TableItem>();

        private readonly HashSet<Guid> deletedKeys = new HashSet<Guid>();

        private readonly Dictionary<Guid, TableItem> persistedEntries =
          new Dictionary<Guid, TableItem>();

        public ObjectTable2()
        {
        }

        /// <summary>
        /// True even when only deletions are pending, since a removal alone is still a change.
        /// </summary>
        public bool HasEntries =>
 createdEntries.Count > 0 ||
 persistedEntries.Count > 0 ||
 deletedKeys.Count > 0;

        public IEnumerable<TableItem> AllEntries =>
            createdEntries.Values.Concat(persistedEntries.Values);

        public IEnumerable<TableItem> SecondaryEntries =>
            persistedEntries.Values;

        /// <summary>
        /// Created keys are excluded; only ids in the deleted or persisted sets appear.
        /// </summary>
        public IEnumerable<Guid> AllKeys => deletedKeys.Concat(persistedEntries.Keys);

        public void SetEntry(Guid id, TableItem item, ExportLog log, [CallerMemberName] string callerName = null)
        {
            // If we are to modify something marked for deletion, it becomes persistent
            if (deletedKeys.Remove(id)) {
                persistedEntries[id] = item;
            } else {
                // An id that is already created stays in createdEntries with the new item.
                if (createdEntries.Remove(id)) {
                    ErrorReporter.LogDebug(log, callerName + " - A disappeared instance was modified as if it persisted before. Switching it to persist instance to be consistent.");
                    createdEntries[id] = item;
                } else {
                    if (persistedEntries.Remove(id)) {
                        ErrorReporter.LogDebug(log, callerName + " - A persisting instance is modified, but is already marked as persist. Nothing will change, but call sequence is wrong");
                        persistedEntries[id] = item;
                    } else {
                        // Only an id found in none of the three sets is treated as new.
                        createdEntries[id] = item;
                    }
                }
            }
        }

        public void UpdateEntry(Guid id, TableItem item, ExportLog log, [CallerMemberName] string callerName = null)
        {
            // If we are to modify something marked for deletion, it becomes persistent
            if (deletedKeys.Remove(id)) {
                ErrorReporter.LogWarning(log, callerName + " - Trying to persist instance, but it was previously marked for deletion");
                persistedEntries[id] = item;
            } else {
                // If it is still in the temporary dictionary, it stays there
                if (createdEntries.Remove(id)) {
                    createdEntries[id] = item;
                } else {
                    persistedEntries[id] = item;
                }
            }
        }

        public void DeleteEntry(Guid id, ExportLog log, [CallerMemberName] string callerName = null)
        {
            // If an instance is already marked for deletion, just leave it marked for deletion.
            // If it is not marked for deletion yet, mark it for deletion
            if (deletedKeys.Contains(id)) {
                ErrorReporter.LogDebug(log, callerName + " - Changing an instance, which is marked for destruction - Doing nothing");
            } else {
                // Removing a created entry cancels it outright, and it is not added to
                // deletedKeys: for example, SetEntry followed by DeleteEntry on a fresh id leaves
                // no trace.
                if (!createdEntries.Remove(id)) {
                    persistedEntries.Remove(id);
                    deletedKeys.Add(id);
                }
            }
        }
    }
}
