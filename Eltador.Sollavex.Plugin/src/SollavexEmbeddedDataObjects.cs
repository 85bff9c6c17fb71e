/*
 * Keeps per-document in-memory caches of embedded data objects of one data tag type and writes
 * changes back through the host embedded-data API. The caches are built when a document opens and
 * dropped when it closes, and reads are answered from the string cache alone. StoreDataAsync and
 * DeleteDataAsync run Set or Clear on the CAD dispatcher for the document. Each wraps its host
 * calls in one undo step, then rebuilds the entry caches from the host and updates the string
 * cache. The resulting DataObjectsModified event is raised after the dispatcher call returns.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Api.Delegates;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Dispatching;
using Eltador.Sollavex.Plugin.Models;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Localization;
using DataObjectIdentifier = Eltador.Sollavex.Plugin.Models.DataObjectIdentifier;
using DataObjectMetadata = Eltador.Sollavex.Plugin.Models.DataObjectMetadata;

namespace Eltador.Sollavex.Plugin
{
    public partial class SollavexEmbeddedDataObjects : Disposable, ICadEmbeddedDataObjects
    {
        /// <summary>
        /// Raised with the created, modified or removed objects after a store or delete; a store
        /// that leaves the value unchanged raises nothing.
        /// </summary>
        public event EventHandler<DataObjectsModifiedEventArgs> DataObjectsModified;

        private readonly IWrappedHostApiEmbeddedData _embeddedDataApi;
        private readonly ISollavexDocuments _documents;
        private readonly ICadDispatcher _cadDispatcher;
        private readonly IWrappedUndoApi _undoApi;
        private readonly EltadorDataTagTypes _dataType;
        private readonly ILogger _logger;
        private readonly IWrappedApplicationEvents _applicationEvents;
        /// <summary>
        /// Current string value per identifier, per document. It holds only entries whose newest
        /// version is not deleted, so it decides what reads and DeleteDataAsync treat as existing.
        /// </summary>
        private readonly ConcurrentDictionary<ICadDocument, Dictionary<DataObjectIdentifier, string>> _dataCache =
            new ConcurrentDictionary<ICadDocument, Dictionary<DataObjectIdentifier, string>>();

        /// <summary>
        /// Newest metadata per identifier, per document, deleted versions included; Set and Clear
        /// use it to find the host object to change.
        /// </summary>
        private readonly Dictionary<ICadDocument, Dictionary<DataObjectIdentifier, DataObjectMetadata>> _activeEntriesCache =
            new Dictionary<ICadDocument, Dictionary<DataObjectIdentifier, DataObjectMetadata>>();

        /// <summary>
        /// Every host entry per identifier, per document, so older shared copies with the same
        /// identifier can be found and deleted.
        /// </summary>
        private readonly Dictionary<ICadDocument, ILookup<DataObjectIdentifier, DataObjectMetadata>> _allEntriesCache = new Dictionary<ICadDocument, ILookup<DataObjectIdentifier, DataObjectMetadata>>();

        public SollavexEmbeddedDataObjects(EltadorDataTagTypes dataType, IWrappedHostApiEmbeddedData embeddedDataApi, ISollavexDocuments documents, ICadDispatcher cadDispatcher, IWrappedApplicationEvents applicationEvents, IWrappedUndoApi undoApi, ILogger logger)
        {
            _dataType = dataType;
            _embeddedDataApi = embeddedDataApi;
            _documents = documents;
            _cadDispatcher = cadDispatcher;
            _undoApi = undoApi;
            _logger = logger;
            _applicationEvents = applicationEvents;

            // Caches exist only between document opening and closing, so reads for any other
            // document fail on the dictionary indexer with KeyNotFoundException.
            documents.DocumentOpening += (sender, args) => LoadEmbeddedData(args.Document);
            documents.DocumentClosing += (sender, args) => UnloadEmbeddedData(args.Document);
            // Host edits and worksharing refreshes go to OnPossibleChange; Dispose removes these
            // two subscriptions.
            applicationEvents.Edit += OnPossibleChange;
            applicationEvents.WorksharingRefreshed += OnPossibleChange;
        }

        protected override void Dispose(bool disposing)
        {
            _applicationEvents.Edit -= OnPossibleChange;
            _applicationEvents.WorksharingRefreshed -= OnPossibleChange;
        }

        private void LoadEmbeddedData(ICadDocument document)
        {
            // Order matters: active entries are derived from the full lookup, and only non-deleted
            // active entries are read into the string cache.
            _allEntriesCache[document] = GetAllEntries();
            _activeEntriesCache[document] = GetActiveEntries(_allEntriesCache[document]);
            _dataCache[document] = new Dictionary<DataObjectIdentifier, string>();

            foreach (var entry in _activeEntriesCache[document].Where(entry => !entry.Value.IsDeleted))
            {
                // Shared and local objects are read through different host calls, chosen by the
                // newest entry's flag.
                var value = entry.Value.IsShared
                    ? _embeddedDataApi.GetShared(entry.Value.ObjectId)
                    : _embeddedDataApi.GetLocal(entry.Value.ObjectId);

                _dataCache[document][entry.Key] = value;
            }
        }

        private ILookup<DataObjectIdentifier, DataObjectMetadata> GetAllEntries()
        {
            return _embeddedDataApi.GetAllEntries(_dataType)
                .ToLookup(entry => entry.Id, entry => entry.Metadata);
        }

        private Dictionary<DataObjectIdentifier, DataObjectMetadata> GetActiveEntries(
            ILookup<DataObjectIdentifier, DataObjectMetadata> entryLookup)
        {
            // Keeps, per identifier, the entry with the greatest Timestamp, even if it is marked
            // deleted; entries stamped T1 and a later T2 yield the T2 entry. ToLookup yields no
            // empty groups, so First cannot throw.
            return entryLookup.ToDictionary(e => e.Key, e => e.OrderByDescending(x => x.Timestamp).First());
        }

        private void UnloadEmbeddedData(ICadDocument document)
        {
            _dataCache.TryRemove(document, out _);
            _activeEntriesCache.Remove(document);
        }

        public DataObject[] GetAllStoredData(ICadDocument document)
        {
            ((ISollavexDocument)document).VerifyAccess();

            // Keys are converted back to the public identifier form using the document; the cast
            // above throws if the document is not an ISollavexDocument.
            return _dataCache[document]
                .Select(e => new DataObject(e.Key.ToDataObjectId(document), e.Value))
                .ToArray();
        }

        public bool HasStoredData(ICadDocument document, Cad.EmbeddedData.DataObjectIdentifier dataObjectId)
        {
            // The public identifier is paired with this instance's data tag type, so only objects
            // of that type match.
            return _dataCache[document].ContainsKey(new DataObjectIdentifier(dataObjectId, _dataType));
        }

        public DataObject GetStoredData(ICadDocument document, Cad.EmbeddedData.DataObjectIdentifier dataObjectId)
        {
            ((ISollavexDocument)document).VerifyAccess();

            // Returns null when the identifier has no cached value, which includes objects whose
            // newest entry is marked deleted.
            return _dataCache[document].TryGetValue(new DataObjectIdentifier(dataObjectId, _dataType), out var value)
                ? new DataObject(dataObjectId, value)
                : null;
        }

        public async Task StoreDataAsync(ICadDocument document, DataObject dataObject)
        {
            // Set runs on the CAD dispatcher for the document; the event is raised afterwards
            // through InvokeAndCatchAsync, with the logger passed along.
            var modifiedArgs = await _cadDispatcher.InvokeAsync(document, () => Set(document, dataObject));

            if (modifiedArgs != null)
            {
                await DataObjectsModified.InvokeAndCatchAsync(this, modifiedArgs, _logger);
            }
        }

        private DataObjectsModifiedEventArgs Set(ICadDocument document, DataObject dataObject)
        {
            var id = new DataObjectIdentifier(dataObject.Identifier, _dataType);
            // Captured before the undo scope because the caches are rebuilt after it; an unknown
            // identifier leaves activeEntry null.
            _activeEntriesCache[document].TryGetValue(id, out var activeEntry);

            // With cached "a" and new data "a" this is true; with no cached value it is false.
            var unchanged = _dataCache[document].TryGetValue(id, out string previousValue) &&
                            previousValue == dataObject.Data;

            _undoApi.ExecuteInUndoScope(Localization.Sollavex.EmbeddedData_EditUndoStep_Name,
                () =>
                {
                    if (activeEntry != null)
                    {
                        if (activeEntry.IsShared)
                        {
                            // We don't want to risk having multiple shared data objects with same ID because we already saw a
                            // case that it leads to a crash. So we must delete all other shared data objects with shared data
                            // object ID. We got to do this because of the following case:
                            // - Non Worksharing: Try to delete shared data object in Dialog. (Document is stored in file.)
                            // - Turn on Worksharing.
                            // - Go back to dialog and save it again. Old data is still stored (not deleted). Data is getting
                            // overwritten, so that it is not outdated, but there are 2 old instances with same ID lingering around.
                            foreach (var objectId in _allEntriesCache[document][id].Select(e => e.ObjectId))
                            {
                                // Only the newest entry survives. The ModifyShared call below
                                // passes false as its last argument, so the rewritten entry is not
                                // deleted even when the newest entry was.
                                if (activeEntry.ObjectId != objectId)
                                    _embeddedDataApi.DeleteEntry(objectId); // Delete non-active entries.
                            }
                            // Existing shared data object. Modify by cloning into new, not deleted instance & overwriting the data.
                            _embeddedDataApi.ModifyShared(activeEntry.ObjectId, id, dataObject.Data, DateTime.UtcNow, false);
                        }
                        else
                        {
                            // Existing local data object. Since we can't modify local data objects, recreate them
                            // while overwriting the data.
                            _embeddedDataApi.DeleteEntry(activeEntry.ObjectId);
                            // The recreated local object gets a new host object id, which the
                            // cache rebuild after the undo scope picks up.
                            _embeddedDataApi.CreateLocal(id, dataObject.Data);
                        }
                    }
                    else
                    {
                        // New data object.
                        if (string.IsNullOrEmpty(dataObject.Identifier.Scope))
                        {
                            // A null or empty scope makes a new object local; any other scope
                            // makes it shared.
                            _embeddedDataApi.CreateLocal(id, dataObject.Data);
                        }
                        else
                        {
                            _embeddedDataApi.CreateShared(id, dataObject.Data, DateTime.UtcNow, false);
                        }
                    }

                    return UndoResult.Ok;
                });

            // Host entries are re-read so the caches hold the object ids just created or modified,
            // while the string cache takes the stored data directly.
            _allEntriesCache[document] = GetAllEntries();
            _activeEntriesCache[document] = GetActiveEntries(_allEntriesCache[document]);
            _dataCache[document][id] = dataObject.Data;

            // No newest entry, or a deleted one, is reported as a creation. A live entry with a
            // different value is reported as a modification. The same value returns null, and no
            // event is raised.
            return (activeEntry == null || activeEntry.IsDeleted)
                ? new DataObjectsModifiedEventArgs(document, [dataObject], [], [])
                : !unchanged ? new DataObjectsModifiedEventArgs(document, [], [dataObject], []) : null;
        }

        public async Task DeleteDataAsync(ICadDocument document, Cad.EmbeddedData.DataObjectIdentifier dataObjectId)
        {
            var modifiedArgs = await _cadDispatcher.InvokeAsync(document, () =>
            {
                // Only identifiers in the string cache can be deleted, so deleting an object whose
                // newest entry is already marked deleted throws here.
                if (!_dataCache[document].TryGetValue(new DataObjectIdentifier(dataObjectId, _dataType), out _))
                    throw new ArgumentException("Embedded object doesn't exist and can't be deleted.", nameof(dataObjectId));

                return Clear(document, dataObjectId);
            });

            if (modifiedArgs != null)
            {
                await DataObjectsModified.InvokeAndCatchAsync(this, modifiedArgs, _logger);
            }
        }

        private DataObjectsModifiedEventArgs Clear(ICadDocument document, Cad.EmbeddedData.DataObjectIdentifier dataObjectIdentifier)
        {
            var id = new DataObjectIdentifier(dataObjectIdentifier, _dataType);
            // The indexer throws KeyNotFoundException when the identifier has no active entry.
            var activeEntry = _activeEntriesCache[document][id];

            _undoApi.ExecuteInUndoScope(Localization.Sollavex.EmbeddedData_EditUndoStep_Name,
                () =>
                {
                    if (activeEntry != null)
                    {
                        if (!activeEntry.IsShared)
                        {
                            _embeddedDataApi.DeleteEntry(activeEntry.ObjectId); // Local
                        }
                        else
                        {
                            // See comment for multiple shared entries described in Set() method above.
                            if (string.IsNullOrEmpty(id.Scope)) // Shared or Shared Document
                            {
                                // With an empty scope the shared object stays in the host as a
                                // single entry, rewritten with empty data and marked deleted.
                                foreach (var objectId in _allEntriesCache[document][id].Select(e => e.ObjectId))
                                {
                                    if (activeEntry.ObjectId != objectId)
                                        _embeddedDataApi.DeleteEntry(objectId); // Delete non-active entries.
                                }

                                // Existing shared data object. Modify by cloning into new, not deleted instance & overwriting the data.
                                _embeddedDataApi.ModifyShared(activeEntry.ObjectId, id, string.Empty, DateTime.UtcNow, true);
                            }
                            else // Shared Scene
                            {
                                // Delete all old & the new data now.
                                foreach (var objectId in _allEntriesCache[document][id].Select(e => e.ObjectId))
                                {
                                    // With a scope, every entry for the identifier, the newest
                                    // included, is removed from the host.
                                    _embeddedDataApi.DeleteEntry(objectId);
                                }
                            }
                        }
                    }
                    else
                    {
                        // This case should never ever happen because we would have fired an ArgumentException
                        // earlier.
                        throw new InvalidOperationException($"This case does not exist because we already throw for it in {nameof(DeleteDataAsync)}.");
                    }

                    return UndoResult.Ok;
                });

            // Whichever path ran, the identifier leaves the string cache, so later reads and
            // deletes treat it as absent.
            _allEntriesCache[document] = GetAllEntries();
            _activeEntriesCache[document] = GetActiveEntries(_allEntriesCache[document]);
            _dataCache[document].Remove(id);

            // A successful delete always reports the public identifier as removed.
            return new DataObjectsModifiedEventArgs(document, [], [], [dataObjectIdentifier]);
        }
    }
}
