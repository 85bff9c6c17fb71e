/*
 * Holds the embedded-data snapshots of one document, with one entry per storage element, and
 * answers lookups across them. Both FindSnapshot and CombineStorages resolve an identifier found
 * in several storages in favour of the storage with the lowest element id. Lock is exposed for
 * callers to guard access; no method here takes it.
 */
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.EmbeddedData;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    public class EmbeddedDataSnapshotOfDocument
    {
        public ReaderWriterLockSlim Lock { get; } = new ReaderWriterLockSlim();

        public EmbeddedDataSnapshotOfDocument(IEnumerable<EmbeddedDataSnapshotOfStorage> storageSnapshots)
        {
            Initialize(storageSnapshots);
        }

        public Dictionary<ElementId, EmbeddedDataSnapshotOfStorage> Storages { get; private set; }

        public void Initialize(IEnumerable<EmbeddedDataSnapshotOfStorage> storageSnapshots)
        {
            // Replaces the whole map rather than merging into it; ToDictionary throws if two
            // snapshots share a StorageId.
            Storages = storageSnapshots.ToDictionary(x => x.StorageId);
        }

        public IEnumerable<EmbeddedDataSnapshotOfStorage> FindSnapshots(DataObjectIdentifier identifier)
        {
            var matchingStorages = Storages.Values.Where(snapshot => snapshot.Snapshot.ContainsKey(identifier));
            return matchingStorages;
        }

        public EmbeddedDataSnapshotOfStorage FindSnapshot(DataObjectIdentifier identifier)
        {
            // Ascending order makes the lowest matching storage id come first; returns null when
            // no storage holds the identifier.
            return FindSnapshots(identifier).OrderBy(snapshot => snapshot.StorageId, ElementIdComparer).FirstOrDefault();
        }

        public Dictionary<DataObjectIdentifier, string> CombineStorages()
        {
            var allData = new Dictionary<DataObjectIdentifier, string>();

            // Descending order writes the lowest id last so it wins: if storages 9 and 5 both hold
            // X, 9's value is written first and then overwritten by 5's.
            foreach (var kvp in Storages.Values.OrderByDescending(kvp => kvp.StorageId, ElementIdComparer))
            {
                foreach (var data in kvp.Snapshot)
                {
                    allData[data.Key] = data.Value;
                }
            }

            return allData;
        }

        /// <summary>
        /// Delegates ordering to ElementId.Compare.
        /// </summary>
        private static readonly System.Collections.Generic.Comparer<ElementId> ElementIdComparer = System.Collections.Generic.Comparer<ElementId>.Create((a, b) => a.Compare(b));
    }
}
