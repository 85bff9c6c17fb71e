using System.Text;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Exceptions;
using Eltador.Archicad.Plugin.Documents;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Threading;

namespace Eltador.Archicad.Plugin.EmbeddedData;

/// <summary>
/// Archicad implementation of <see cref="ICadEmbeddedDataObjects"/>.
/// </summary>
public class ArchicadEmbeddedDataObjects : ICadEmbeddedDataObjects
{
    private const char ScopeSeparator = '.';
    /// <summary>
    /// The delete call returns this code when nothing is stored under the key. It is treated as
    /// "nothing removed", not as a failure.
    /// </summary>
    private const HostApiErrCode StoredDataNotFoundErrorCode = HostApiErrCode.APIERR_NOMODULEDATA;

    private readonly IHostApi _hostApi;
    private readonly string _prefix;
    private readonly ICadDispatcher _dispatcher;
    private readonly ISynchronizedEventQueue _eventQueue;
    private readonly ILogger _logger;

    // There is no event handling for data changes.
    // Since the user won't make changes in the Archicad document using Eltador,
    // we can simply cache the data as Archicad is unlikely to make modifications,
    // so we only reduce the necessary number of API calls.
    // This dictionary is the data cache.
    private Dictionary<DataObjectIdentifier, string> _cachedData;
    /// <summary>
    /// Guards _cachedData and _currentDocument, which are always replaced together.
    /// </summary>
    private readonly ReaderWriterLockSlim _dataLock = new();
    private ICadDocument? _currentDocument;

    public event EventHandler<DataObjectsModifiedEventArgs>? DataObjectsModified;

    public ArchicadEmbeddedDataObjects(
        IHostApi hostApi,
        ICadDispatcher dispatcher,
        IArchicadDocuments documents,
        EmbeddedDataObjectConfiguration configuration,
        ISynchronizedEventQueue eventQueue,
        ILogger logger)
    {
        _hostApi = hostApi;
        _dispatcher = dispatcher;
        _prefix = configuration.Prefix;
        _eventQueue = eventQueue;
        _logger = logger;

        // Subscribes before loading the document that is already open, so that document is also
        // cached. SingleOrDefault throws if more than one document is returned.
        documents.DocumentOpening += OnDocumentOpening;
        var document = documents.GetAllDocuments().SingleOrDefault();
        if (document != null)
            OnDocumentOpening(this, new DocumentOpenedEventArgs { Document = document });
    }

    /// <summary>
    /// Replaces the whole cache, so data from the previous document is dropped.
    /// </summary>
    private void OnDocumentOpening(object? sender, DocumentOpenedEventArgs e)
    {
        // This will be executed on the UI thread from the document opened event handler.
        // We'll read all the data before acquiring the lock to minimize lock contention.
        var data = ReadAllData();
        
        _dataLock.EnterWriteLock();
        try
        {
            (_currentDocument, _cachedData) = (e.Document, data);
        }
        finally
        {
            _dataLock.ExitWriteLock();
        }
    }

    /// <inheritdoc />
    public DataObject[] GetAllStoredData(ICadDocument document)
    {
        _dataLock.EnterReadLock();
        try
        {
            // The access check runs before the cache is touched. A closed document, or one other
            // than the current one, throws.
            VerifyAccess(document);
            // Returns new DataObjects, so callers hold no view into the cache.
            return _cachedData.Select(x => new DataObject(x.Key, x.Value)).ToArray();
        }
        finally
        {
            _dataLock.ExitReadLock();
        }
    }

    /// <inheritdoc />
    public DataObject? GetStoredData(ICadDocument document, DataObjectIdentifier identifier)
    {
        _dataLock.EnterReadLock();
        try
        {
            VerifyAccess(document);
            return _cachedData.TryGetValue(identifier, out var data) ?
                new DataObject(identifier, data) :
                null;
        }
        finally
        {
            _dataLock.ExitReadLock();
        }
    }

    /// <inheritdoc />
    public Task ExecuteOperationsAsync(ICadDocument document, CadEmbeddedDataOperation[] operations) =>
        _dispatcher.InvokeAndFlushAsync(
            _eventQueue,
            () => ExecuteOperations(document, operations), DispatchSource.Internal);

    /// <summary>
    /// The write lock is held for the whole batch, including any rollback, so readers never see a
    /// half-applied batch.
    /// </summary>
    private void ExecuteOperations(ICadDocument document, CadEmbeddedDataOperation[] operations)
    {
        // This will be called from the UI thread and invoked through the Archicad APIs.

        // When removing data, Archicad won't notify us, so it's safe to hold this lock
        // the whole time. There shouldn't be any reentrancy through the Archicad API.
        _dataLock.EnterWriteLock();

        // Try to rollback changes we've made on exceptions.
        List<Action> rollbackActions = [];
        try
        {
            VerifyAccess(document);

            // Sort the operations, so we only process settings that need to change.
            // Without this, in case of mixed set/delete, we might end up setting
            // data that would be deleted afterwards, leading to unnecessary calls into
            // Archicad.
            var effectiveOperations = CadEmbeddedDataOperationsUtils.GetEffectiveOperations(
                _cachedData.Keys.ToArray(),
                operations);

            List<DataObject> added = [];
            List<DataObject> modified = [];
            List<DataObjectIdentifier> removed = [];

            foreach (var operation in effectiveOperations)
            {
                switch (operation)
                {
                    case SetEmbeddedDataOperation set:
                        SetEmbeddedData(set.DataObject, added, modified, rollbackActions);
                        break;
                    case DeleteEmbeddedDataOperation delete:
                        DeleteEmbeddedData(delete.Identifier, removed, rollbackActions);
                        break;
                }
            }
            
            // Reached only when every operation succeeded. A failed batch reports no changes.
            CadEmbeddedDataOperationsUtils.InvokeDataObjectsModified(
                document,
                added.ToArray(),
                modified.ToArray(),
                removed.ToArray(),
                _eventQueue,
                DataObjectsModified,
                this);
        }
        catch (Exception)
        {
            // Rollback when a single operation fails.
            // We don't want to do a partial write if possible.
            foreach (var rollback in rollbackActions)
            {
                // Undo actions run in the order the changes were made. They pass throwOnError
                // false, so a failed undo is logged and the remaining undos still run.
                rollback();
            }

            // Rethrows the original failure after the rollback.
            throw;
        }
        finally
        {
            _dataLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// An unchanged value is skipped without an API call. The undo is registered before writing, so
    /// it also runs when this write is the one that fails.
    /// </summary>
    private void SetEmbeddedData(
        DataObject dataObject,
        List<DataObject> added,
        List<DataObject> modified,
        List<Action> rollbackActions)
    {
        // The old value is captured here so the undo can store it again.
        if (_cachedData.TryGetValue(dataObject.Identifier, out var oldData))
        {
            // No need to perform an API call if the data didn't change.
            if (oldData == dataObject.Data)
                return;

            // Otherwise, this is a modification to an existing data object.
            modified.Add(dataObject);

            // Prepare an undo action for the setting in case it fails later.
            rollbackActions.Add(() => StoreInProjectAndCache(dataObject.Identifier, oldData, false));
        }
        else
        {
            // This is an addition of a new data object.
            added.Add(dataObject);

            // Prepare an undo action for the setting in case it fails later.
            rollbackActions.Add(() => DeleteFromProjectAndCache(dataObject.Identifier, out _, false));
        }

        // Store the new data.
        StoreInProjectAndCache(dataObject.Identifier, dataObject.Data, true);
    }

    private void DeleteEmbeddedData(
        DataObjectIdentifier identifier,
        List<DataObjectIdentifier> removed,
        List<Action> rollbackActions)
    {
        // Only an entry that actually existed is reported as removed and gets an undo that
        // restores its old value.
        if (DeleteFromProjectAndCache(identifier, out var oldData, true))
        {
            // This is a removal of an object.
            removed.Add(identifier);

            // Prepare an undo action for the setting in case it fails later.
            rollbackActions.Add(() => StoreInProjectAndCache(identifier, oldData, false));
        }
    }

    /// <summary>
    /// When throwOnError is false, an API error is only logged and the cache still takes the new
    /// value.
    /// </summary>
    private void StoreInProjectAndCache(
        DataObjectIdentifier identifier,
        string data,
        bool throwOnError)
    {
        var dataKey = FormatIdentifier(identifier);
        // Stored as UTF-8, which matches the decoding in ReadAllData.
        var newBinaryData = Encoding.UTF8.GetBytes(data);
        var err = _hostApi.ACWAPI_StoreDataInProject(dataKey, newBinaryData);
        if (err != HostApiErrCode.NoError)
        {
            var exception = new ArchicadInternalException(err, "Failed to store data into Archicad document.");
            _logger.LogException(exception);
            if (throwOnError)
                throw exception;
        }

        // Cache the data
        _cachedData[identifier] = data;
    }

    private bool DeleteFromProjectAndCache(
        DataObjectIdentifier identifier,
        out string data,
        bool throwOnError)
    {
        var dataKey = FormatIdentifier(identifier);
        var err = _hostApi.ACWAPI_DeleteStoredData(dataKey);

        // Leaves the cache unchanged and returns false, so the caller records no removal.
        if (err == StoredDataNotFoundErrorCode)
        {
            data = string.Empty;
            return false;
        }

        if (err != HostApiErrCode.NoError)
        {
            var exception = new ArchicadInternalException(err, "Failed to delete data from Archicad document.");
            _logger.LogException(exception);
            if (throwOnError)
                throw exception;
        }

        // The removed value is returned through data for use by the undo.
        _cachedData.Remove(identifier, out data);

        return true;
    }

    private void VerifyAccess(ICadDocument document)
    {
        document.VerifyAccess();
        // Compares references, so only the exact instance that was opened is accepted.
        if (document != _currentDocument)
            throw new DocumentInaccessibleException(document);
    }

    /// <summary>
    /// Called before the lock is taken. If the count cannot be read, the result is an empty cache.
    /// </summary>
    private Dictionary<DataObjectIdentifier, string> ReadAllData()
    {
        Dictionary<DataObjectIdentifier, string> cache = [];

        // Get the count
        if (_hostApi.ACWAPI_GetStoredDataCount(out var count) is not HostApiErrCode.NoError)
            return cache;

        // Fill up the cache
        for (uint i = 0; i < count; i++)
        {
            // A failure on one entry skips only that entry, and the rest are still read.
            try
            {
                var nameString = _hostApi.ACWAPI_GetStoredDataNameAt(i);

                // Keys from other collections, or keys without a valid Guid after the prefix, are
                // ignored.
                if (!TryParseIdentifier(nameString, out var identifier))
                    continue;

                var data = _hostApi.ACWAPI_GetStoredData(nameString);
                string stringData = Encoding.UTF8.GetString(data);
                
                cache[identifier] = stringData;
            }
            catch (ArchicadInternalException)
            {
                // This should be a very rare occasion where the document got 
                // modified while we were fetching the data.
                // For now we just continue without the current datum.
            }
        }

        return cache;
    }

    /// <summary>
    /// With the prefix "Eltador.EmbeddedSettings." and the scope "a", the key is the prefix, the
    /// id, ".a". An empty scope leaves out the separator.
    /// </summary>
    private string FormatIdentifier(DataObjectIdentifier identifier)
    {
        var id = identifier.Id;
        var scope = identifier.Scope;
        return scope is not "" ?
            $"{_prefix}{id}{ScopeSeparator}{scope}" : 
            $"{_prefix}{id}";
    }

    private bool TryParseIdentifier(string dataKey, out DataObjectIdentifier identifier)
    {
        if (!dataKey.StartsWith(_prefix))
        {
            identifier = default;
            return false;
        }

        // Splits at the first separator only, so a scope such as "a.b" survives the round trip
        // intact.
        var parts = dataKey[_prefix.Length..].Split([ScopeSeparator], 2);
        if (!Guid.TryParse(parts[0], out var id))
        {
            identifier = default;
            return false;
        }

        // No separator means an empty scope, which matches what FormatIdentifier writes for an
        // empty scope.
        if (parts.Length is 1)
        {
            identifier = new DataObjectIdentifier(id, string.Empty);
            return true;
        }

        identifier = new DataObjectIdentifier(id, parts[1]);
        return true;
    }
}
