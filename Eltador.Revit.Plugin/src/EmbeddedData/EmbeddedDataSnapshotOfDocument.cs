/*
 * Holds the in-memory content of every embedded-data storage element in a document, keyed by
 * element id. When several storages contain the same identifier, both the lookups and the combined
 * view give priority to the storage with the lowest ElementId.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.EmbeddedData;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    public class EmbeddedDataSnapshotOfDocument
    {
        public EmbeddedDataSnapshotOfDocument(IEnumerable<EmbeddedDataSnapshotOfStorage> storageSnapshots)
        {
            Initialize(storageSnapshots);
        }

        /// <summary>
        /// Exposed so callers can guard reads and replacements of Storages. No method in this class
        /// takes it.
        /// </summary>
        public ReaderWriterLockSlim Lock { get; } = new ReaderWriterLockSlim();
        public Dictionary<ElementId, EmbeddedDataSnapshotOfStorage> Storages { get; private set; }

        public void Initialize(IEnumerable<EmbeddedDataSnapshotOfStorage> storageSnapshots)
        {
            // ToDictionary throws ArgumentException if two snapshots share a StorageId.
            Storages = storageSnapshots.ToDictionary(x => x.StorageId);
        }

        public IEnumerable<EmbeddedDataSnapshotOfStorage> FindSnapshots(DataObjectIdentifier identifier)
        {
            return Storages.Values.Where(snapshot => snapshot.Snapshot.ContainsKey(identifier));
        }

        public EmbeddedDataSnapshotOfStorage FindSnapshot(DataObjectIdentifier identifier)
        {
            // Picks the matching storage with the lowest ElementId, or null when no storage
            // contains the identifier.
            return FindSnapshots(identifier).OrderBy(snapshot => snapshot.StorageId, ElementIdComparer).FirstOrDefault();
        }

        public Dictionary<DataObjectIdentifier, string> CombineStorages()
        {
            Dictionary<DataObjectIdentifier, string> result = new Dictionary<DataObjectIdentifier, string>();

            // Storages are visited from highest to lowest id, so lower ids overwrite later and the
            // result matches FindSnapshot. For example, if storages 9 and 5 both hold key K, 9 is
            // written first and 5's value remains.
            foreach (EmbeddedDataSnapshotOfStorage storageSnapshot in Storages.Values.OrderByDescending(kvp => kvp.StorageId, ElementIdComparer))
            {
                foreach (KeyValuePair<DataObjectIdentifier, string> storageSnapshotEntry in storageSnapshot.Snapshot)
                {
                    result[storageSnapshotEntry.Key] = storageSnapshotEntry.Value;
                }
            }

            return result;
        }

        private static readonly System.Collections.Generic.Comparer<Autodesk.Revit.DB.ElementId> ElementIdComparer = System.Collections.Generic.Comparer<Autodesk.Revit.DB.ElementId>.Create((a, b) => a.Compare(b));
    }
}
