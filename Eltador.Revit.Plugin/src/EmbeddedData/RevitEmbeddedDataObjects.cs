/*
 * Keeps an in-memory cache of the embedded data objects held in each open document's DataStorage
 * elements, and raises DataObjectsModified with the differences whenever that cache changes. A
 * snapshot is built when a document opens and dropped when it closes. It is fully reread after a
 * successful sync with central or reload, and patched one storage at a time from DocumentChanged.
 * Reads take the snapshot's read lock. Writes run on the dispatcher inside a transaction group
 * under the write lock; each write step updates the snapshot itself while the change ignorer is
 * active, so OnDocumentChanged skips those changes. Every path compares the combined data before
 * and after to find added, changed and deleted objects.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.RenderingSync;
using Eltador.Threading;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DocumentOpenedEventArgs = Eltador.Cad.Documents.DocumentOpenedEventArgs;
using DocumentClosedEventArgs = Eltador.Cad.Documents.DocumentClosedEventArgs;

namespace Eltador.Revit.Plugin.EmbeddedData
{
    public class RevitEmbeddedDataObjects : ICadEmbeddedDataObjects
    {
        /// <summary>
        /// Limits the added and modified ids taken in OnDocumentChanged to DataStorage elements,
        /// which is what lets those results be cast to DataStorage.
        /// </summary>
        private static readonly ElementClassFilter DataStorageFilter = new ElementClassFilter(typeof(DataStorage));

        private readonly RevitDocuments _revitDocuments;
        private readonly ICadDispatcher _dispatcher;
        private readonly DocumentChangeIgnorer _documentChangeIgnorer;

        private readonly EmbeddedDataObjectConfiguration _configuration;
        private readonly ISynchronizedEventQueue _eventQueue;
        private readonly ILogger _logger;

        /// <summary>
        /// Holds one snapshot per tracked document, from DocumentOpening until DocumentClosing.
        /// Handlers that index it directly throw KeyNotFoundException for an untracked document,
        /// while the public readers use TryGetValue and throw DocumentClosedException instead.
        /// </summary>
        private readonly ConcurrentDictionary<ICadDocument, EmbeddedDataSnapshotOfDocument> _snapshots = new ConcurrentDictionary<ICadDocument, EmbeddedDataSnapshotOfDocument>();

        public event EventHandler<DataObjectsModifiedEventArgs> DataObjectsModified;

        public RevitEmbeddedDataObjects(
            RevitDocuments revitDocuments,
            ICadDispatcher dispatcher,
            UIApplication uiApplication,
            DocumentChangeIgnorer documentChangeIgnorer,
            EmbeddedDataObjectConfiguration configuration,
            ISynchronizedEventQueue eventQueue,
            ILogger logger)
        {
            _revitDocuments = revitDocuments;
            _dispatcher = dispatcher;
            _documentChangeIgnorer = documentChangeIgnorer;

            _configuration = configuration;
            _eventQueue = eventQueue;
            _logger = logger;

            // Both sync with central and reload latest go to the same full reread, which only runs
            // for a succeeded status.
            uiApplication.Application.DocumentChanged += OnDocumentChanged;
            uiApplication.Application.DocumentSynchronizedWithCentral += (sender, args) => OnDocumentWorksharingSync(args.Document, args.Status);
            RevitMultiVersion.SubscribeDocumentReloadedLatest(uiApplication.Application, (sender, args) => OnDocumentWorksharingSync(args.Document, args.Status));

            _revitDocuments.DocumentOpening += OnDocumentOpening;
            _revitDocuments.DocumentClosing += OnDocumentClosing;
        }

        private void OnDocumentOpening(object sender, DocumentOpenedEventArgs args)
        {
            var document = (RevitDocument)args.Document;
            // Storages that fail to read are logged and left out, so they start absent from the
            // cache.
            _snapshots[document] = new EmbeddedDataSnapshotOfDocument(ReadStorageSnapshots(document.Document));
        }

        private void OnDocumentClosing(object sender, DocumentClosedEventArgs args)
        {
            _snapshots.TryRemove(args.Document, out _);
        }

        /// <summary>
        /// Individual storages come first, then legacy ones. The sequence is lazy LINQ, so storages
        /// are read only when the consumer enumerates it, and again on every enumeration.
        /// </summary>
        private IEnumerable<EmbeddedDataSnapshotOfStorage> ReadStorageSnapshots(Document document)
        {
            var individualDataSnapshots =
                _configuration.IndividualStorageAccess.GetDataStorages(document).Select(
                    x => ReadStorageSnapshotIfPossible(x, _configuration.IndividualStorageAccess)).Where(x => x != null);

            var legacyDataSnapshots =
                _configuration.LegacyAccess.GetDataStorages(document).Select(
                    x => ReadStorageSnapshotIfPossible(x, _configuration.LegacyAccess)).Where(x => x != null);

            return individualDataSnapshots.Concat(legacyDataSnapshots);
        }

        /// <summary>
        /// Catches all exceptions so that one unreadable storage does not stop the others from
        /// loading. Callers drop the null result or, in OnDocumentChanged, treat it as a storage
        /// that holds no data of ours.
        /// </summary>
        private EmbeddedDataSnapshotOfStorage ReadStorageSnapshotIfPossible(DataStorage storage, IEmbeddedDataAccess access)
        {
            try
            {
                return access.ReadSnapshot(storage);
            }
            catch (Exception exception)
            {
                _logger.LogException(exception, $"Failed to read embedded data in {storage.Document.Title}/{storage.Name}/{storage.Id}");
                return null;
            }
        }

        private void OnDocumentWorksharingSync(Document document, RevitAPIEventStatus status)
        {
            // A failed or cancelled sync leaves the cache as it was and raises no event.
            if (status != RevitAPIEventStatus.Succeeded)
            {
                return;
            }

            var revitDocument = _revitDocuments.Get(document);
            // Throws KeyNotFoundException if the document has no snapshot.
            var snapshot = _snapshots[revitDocument];

            Dictionary<DataObjectIdentifier, string> oldData;
            Dictionary<DataObjectIdentifier, string> newData;

            // The write lock covers the old state, the reread and the new state, so readers never
            // see a half-initialized snapshot. The event is raised only after the lock is
            // released.
            snapshot.Lock.EnterWriteLock();
            try
            {
                oldData = snapshot.CombineStorages();

                var storageSnapshots = ReadStorageSnapshots(document);
                snapshot.Initialize(storageSnapshots);

                newData = snapshot.CombineStorages();
            }
            finally
            {
                snapshot.Lock.ExitWriteLock();
            }

            InvokeDataObjectsModified(oldData, newData, revitDocument);
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs args)
        {
            // This is set while this class writes its own changes; AddData, ModifyData and
            // DeleteData update the snapshot themselves, so rereading here would duplicate that
            // work.
            if (_documentChangeIgnorer.IsIgnoring)
            {
                return;
            }

            var document = args.GetDocument();
            var revitDocument = _revitDocuments.Get(document);
            if (revitDocument == null)
            {
                return; // Closing document
            }

            // Deleted ids are not filtered by class, because deleted elements can no longer be
            // inspected; they are matched against cached storage ids instead.
            var deletedElementIds = args.GetDeletedElementIds().ToArray();
            // Each modified or added storage is reread here, before the lock is taken. A null
            // snapshot means neither access recognises the storage or its read failed.
            var modifiedData = args
                .GetModifiedElementIds(DataStorageFilter)
                .Select(document.GetElement)
                .Cast<DataStorage>()
                .Select(x => (Storage: x, Snapshot: ReadStorageSnapshotIfExists(x)))
                .ToArray();

            var addedData = args
                .GetAddedElementIds(DataStorageFilter)
                .Select(document.GetElement)
                .Cast<DataStorage>()
                .Select(x => (Storage: x, Snapshot: ReadStorageSnapshotIfExists(x)))
                .ToArray();

            var snapshot = _snapshots[revitDocument];
            snapshot.Lock.EnterWriteLock();

            Dictionary<DataObjectIdentifier, string> oldData;
            Dictionary<DataObjectIdentifier, string> newData;

            try
            {
                // A modified storage counts when it now reads as ours or was cached before. For
                // example, a cached storage that now reads null is a change, because it will be
                // removed. An added storage counts only if it reads as ours. Returning here still
                // runs the finally block, so the lock is released.
                var hasChanges =
                    deletedElementIds.Any(x => snapshot.Storages.ContainsKey(x)) ||
                    modifiedData.Any(x => x.Snapshot != null || snapshot.Storages.ContainsKey(x.Storage.Id)) ||
                    addedData.Any(x => x.Snapshot != null);

                if (!hasChanges)
                {
                    return;
                }

                oldData = snapshot.CombineStorages();

                foreach (var deletedElementId in deletedElementIds)
                {
                    snapshot.Storages.Remove(deletedElementId);
                }

                foreach (var (storage, storageSnapshot) in modifiedData)
                {
                    if (storageSnapshot != null)
                    {
                        snapshot.Storages[storage.Id] = storageSnapshot;
                    }
                    else
                    {
                        // A cached storage that no longer parses, or no longer matches an access,
                        // drops out of the cache.
                        snapshot.Storages.Remove(storage.Id);
                    }
                }

                foreach (var (storage, storageSnapshot) in addedData)
                {
                    if (storageSnapshot != null)
                    {
                        snapshot.Storages[storage.Id] = storageSnapshot;
                    }
                }

                newData = snapshot.CombineStorages();
            }
            finally
            {
                snapshot.Lock.ExitWriteLock();
            }

            InvokeDataObjectsModified(oldData, newData, revitDocument);
        }

        /// <summary>
        /// Legacy is checked first, so a storage matching both accesses is read as legacy. The
        /// method returns null when neither matches.
        /// </summary>
        private EmbeddedDataSnapshotOfStorage ReadStorageSnapshotIfExists(DataStorage storage)
        {
            if (_configuration.LegacyAccess.IsCorrespondingStorage(storage))
            {
                return ReadStorageSnapshotIfPossible(storage, _configuration.LegacyAccess);
            }

            if (_configuration.IndividualStorageAccess.IsCorrespondingStorage(storage))
            {
                return ReadStorageSnapshotIfPossible(storage, _configuration.IndividualStorageAccess);
            }

            return null;
        }

        private void InvokeDataObjectsModified(Dictionary<DataObjectIdentifier, string> oldData, Dictionary<DataObjectIdentifier, string> newData, ICadDocument document)
        {
            // The three sets are materialised here, while both dictionaries are still unchanged.
            var difference = CalculateDictionaryDifferences(oldData, newData);

            var addedDataObjects = difference.Added.Select(x => new DataObject(x.Key, x.Value)).ToArray();
            var changedDataObjects = difference.Changed.Select(x => new DataObject(x.Key, x.Value)).ToArray();
            var deletedDataObjectIdentifiers = difference.Deleted.ToArray();

            CadEmbeddedDataOperationsUtils.InvokeDataObjectsModified(document, addedDataObjects, changedDataObjects, deletedDataObjectIdentifiers, _eventQueue, DataObjectsModified, this);
        }

        /// <summary>
        /// Example: before {A:"1", B:"2"} and after {B:"3", C:"4"} give Added C:"4", Changed B:"3"
        /// and Deleted A. Equals compares the values, so an unchanged string is not reported. The
        /// results are lazy queries over the two dictionaries.
        /// </summary>
        private static (IEnumerable<KeyValuePair<TKey, TValue>> Added, IEnumerable<KeyValuePair<TKey, TValue>> Changed, IEnumerable<TKey> Deleted)
            CalculateDictionaryDifferences<TKey, TValue>(IDictionary<TKey, TValue> before, IDictionary<TKey, TValue> after)
        {
            var added = after.Where(x => !before.ContainsKey(x.Key));
            var deleted = before.Keys.Except(after.Keys);
            var changed = after.Where(x => before.TryGetValue(x.Key, out var item) && !Equals(item, x.Value));
            return (added, changed, deleted);
        }

        /// <summary>
        /// Access is verified before the lookup, and a missing snapshot means the document has
        /// closed.
        /// </summary>
        public DataObject[] GetAllStoredData(ICadDocument document)
        {
            ((RevitDocument) document).VerifyAccess();
            if (!_snapshots.TryGetValue(document, out var snapshot))
            {
                throw new DocumentClosedException(document);
            }

            snapshot.Lock.EnterReadLock();

            try
            {
                return snapshot.CombineStorages().Select(kvp => new DataObject(kvp.Key, kvp.Value)).ToArray();
            }
            finally
            {
                snapshot.Lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns null when no storage holds the identifier. The value is read under the read
        /// lock, and the lock is released before returning.
        /// </summary>
        public DataObject GetStoredData(ICadDocument document, DataObjectIdentifier identifier)
        {
            ((RevitDocument) document).VerifyAccess();
            if (!_snapshots.TryGetValue(document, out var snapshot))
            {
                throw new DocumentClosedException(document);
            }

            snapshot.Lock.EnterReadLock();
            try
            {
                var snapshotOfStorage = snapshot.FindSnapshot(identifier);

                if (snapshotOfStorage != null)
                {
                    return new DataObject(identifier, snapshotOfStorage.Snapshot[identifier]);
                }
            }
            finally
            {
                snapshot.Lock.ExitReadLock();
            }

            return null;
        }

        /// <summary>
        /// Runs on the dispatcher. If anything fails, the whole snapshot is reread from the
        /// document, because earlier steps may already have put into the cache data from
        /// transactions the group did not keep. The error is then rethrown wrapped. A document with
        /// no snapshot throws before this handling applies.
        /// </summary>
        public async Task ExecuteOperationsAsync(ICadDocument document, CadEmbeddedDataOperation[] operations)
        {
            await _dispatcher.InvokeAndFlushAsync(_eventQueue, () =>
            {
                RevitDocument revitDocument = (RevitDocument) document;
                revitDocument.VerifyAccess();

                var snapshot = _snapshots[document];
                try
                {
                    // Assimilate merges the transactions that each add, modify or delete step
                    // commits into this one group.
                    using (var transactionGroup = new TransactionGroup(revitDocument.Document, _configuration.TransactionName))
                    {
                        snapshot.Lock.EnterWriteLock();
                        try
                        {
                            transactionGroup.Start();

                            ExecuteOperations(document, operations, revitDocument, snapshot);

                            transactionGroup.Assimilate();
                        }
                        finally
                        {
                            snapshot.Lock.ExitWriteLock();
                        }
                    }
                }
                catch (Exception e)
                {
                    snapshot.Initialize(ReadStorageSnapshots(revitDocument.Document));
                    throw new EmbeddedDataException(e);
                }
            });
        }

        private void ExecuteOperations(ICadDocument document, CadEmbeddedDataOperation[] operations, RevitDocument revitDocument, EmbeddedDataSnapshotOfDocument snapshot)
        {
            var embeddedDataBefore = snapshot.CombineStorages();
            // The operations are filtered by GetEffectiveOperations against the identifiers
            // present before the batch. Operation types other than set and delete are skipped by
            // the switch.
            foreach (var operation in CadEmbeddedDataOperationsUtils.GetEffectiveOperations(embeddedDataBefore.Keys.ToArray(), operations))
            {
                switch (operation)
                {
                    case SetEmbeddedDataOperation setOperation:
                        SetEmbeddedData(revitDocument.Document, setOperation.DataObject, snapshot);
                        break;
                    case DeleteEmbeddedDataOperation deleteOperation:
                        DeleteEmbeddedData(revitDocument.Document, deleteOperation.Identifier, snapshot);
                        break;
                }
            }

            var embeddedDataAfter = snapshot.CombineStorages();
            // One event covers the whole batch, and it is raised while the write lock is still
            // held.
            InvokeDataObjectsModified(embeddedDataBefore, embeddedDataAfter, document);
        }

        private void SetEmbeddedData(Document document, DataObject dataObject, EmbeddedDataSnapshotOfDocument snapshot)
        {
            try
            {
                // Nothing is written when the stored value is already equal, since string ==
                // compares by value. Writing to data held in a legacy storage moves it: the
                // identifier is deleted from every storage holding it, then the data is added to
                // an individual storage. Data not in a legacy storage is modified where it is.
                var storageSnapshot = snapshot.FindSnapshot(dataObject.Identifier);

                if (storageSnapshot == null)
                {
                    AddData(document, dataObject, snapshot);
                }
                else
                {
                    var valueBefore = storageSnapshot.Snapshot[dataObject.Identifier];
                    if (valueBefore == dataObject.Data)
                    {
                        return;
                    }

                    if (storageSnapshot.Access is LegacyEmbeddedDataAccess)
                    {
                        var snapshotsToMigrate = snapshot.FindSnapshots(dataObject.Identifier).ToArray();
                        MigrateData(document, dataObject, snapshot, snapshotsToMigrate);
                    }
                    else
                    {
                        ModifyData(document, dataObject, snapshot, storageSnapshot);
                    }
                }
            }
            catch (Exception e)
            {
                throw new EmbeddedDataException($"Identifier: {dataObject.Identifier}", e);
            }
        }

        private void DeleteEmbeddedData(Document document, DataObjectIdentifier identifier, EmbeddedDataSnapshotOfDocument snapshot)
        {
            try
            {
                var storageSnapshots = snapshot.FindSnapshots(identifier).ToArray();
                if (storageSnapshots.Length == 0)
                {
                    return;
                }

                DeleteData(document, identifier, snapshot, storageSnapshots);
            }
            catch (Exception e)
            {
                throw new EmbeddedDataException($"Identifier: {identifier}", e);
            }
        }

        /// <summary>
        /// New data always goes through the individual storage access.
        /// </summary>
        private void AddData(Document document, DataObject dataObject, EmbeddedDataSnapshotOfDocument documentSnapshot)
        {
            using (_documentChangeIgnorer.StartIgnoring())
            using (var safeTransaction = new SafeTransaction(document, _configuration.TransactionName))
            {
                var access = _configuration.IndividualStorageAccess;
                var storage = access.Add(document, dataObject);
                // The commit runs inside the ignorer's scope, so the DocumentChanged raised for
                // this write is skipped and the cache is updated by the next line instead.
                safeTransaction.Commit();

                // Transactions don't invalidate the document cache and it's not publicly accessible, so we explicitly update the documentSnapshot itself.
                documentSnapshot.Storages[storage.Id] = access.ReadSnapshot(storage);
            }
        }

        private void ModifyData(Document document, DataObject dataObject, EmbeddedDataSnapshotOfDocument documentSnapshot, EmbeddedDataSnapshotOfStorage storageSnapshot)
        {
            using (_documentChangeIgnorer.StartIgnoring())
            using (var safeTransaction = new SafeTransaction(document, _configuration.TransactionName))
            {
                var access = storageSnapshot.Access;
                // The storage is looked up again by id, because the snapshot holds only the id.
                var storage = (DataStorage) document.GetElement(storageSnapshot.StorageId);
                access.Modify(storage, dataObject);
                safeTransaction.Commit();

                // Transactions don't invalidate the document cache and it's not publicly accessible, so we explicitly update the documentSnapshot itself.
                documentSnapshot.Storages[storage.Id] = access.ReadSnapshot(storage);
            }
        }

        /// <summary>
        /// The delete and the add each commit their own transaction, and the group merges them, so
        /// the move shows up as a single step.
        /// </summary>
        private void MigrateData(Document document, DataObject dataObject, EmbeddedDataSnapshotOfDocument documentSnapshot, EmbeddedDataSnapshotOfStorage[] storageSnapshots)
        {
            using (_documentChangeIgnorer.StartIgnoring())
            using (var transactionGroup = new TransactionGroup(document, _configuration.TransactionName))
            {
                transactionGroup.Start();

                DeleteData(document, dataObject.Identifier, documentSnapshot, storageSnapshots);
                AddData(document, dataObject, documentSnapshot);

                transactionGroup.Assimilate();
            }
        }

        /// <summary>
        /// All removals share one transaction; the cache is updated only after it commits.
        /// </summary>
        private void DeleteData(Document document, DataObjectIdentifier identifier, EmbeddedDataSnapshotOfDocument documentSnapshot, EmbeddedDataSnapshotOfStorage[] storageSnapshots)
        {
            using (_documentChangeIgnorer.StartIgnoring())
            using (var safeTransaction = new SafeTransaction(document, _configuration.TransactionName))
            {
                foreach (var storageSnapshot in storageSnapshots)
                {
                    var storage = (DataStorage) document.GetElement(storageSnapshot.StorageId);
                    storageSnapshot.Access.Delete(storage, identifier);
                }

                safeTransaction.Commit();
            }

            // Each affected storage is reread after the commit. GetElement returns null for a
            // storage that Delete removed once it was empty, and that entry is then taken out of
            // the cache.
            foreach (var storageSnapshot in storageSnapshots)
            {
                var storage = (DataStorage) document.GetElement(storageSnapshot.StorageId);
                if (storage != null)
                {
                    documentSnapshot.Storages[storageSnapshot.StorageId] = storageSnapshot.Access.ReadSnapshot(storage);
                }
                else
                {
                    // Storage was deleted and it's now empty
                    documentSnapshot.Storages.Remove(storageSnapshot.StorageId);
                }
            }
        }
    }
}
