/*
 * Caches one store's Archicad stored-data entries for the open document and serves them to other
 * threads. When a document opens, every host entry whose key starts with the store's prefix is
 * read, decoded as UTF-8 and keyed by (Guid, scope); the finished dictionary then replaces the
 * cache and current document together under the write lock. Reads take the read lock and reject
 * any document other than the cached one, while store and delete requests are passed to the
 * Archicad dispatcher.
 */
using System.Text;

namespace Eltador.Archicad.Plugin
{
    public partial class ArchicadEmbeddedDataObjects : ICadEmbeddedDataObjects
    {
        #region Construction

        public ArchicadEmbeddedDataObjects(IHostApi hostApi, ICadDispatcher archicadApiDispatcher, ICadDocuments documents, EmbeddedDataObjectConfiguration configuration, ILogger logger)
        {
            _hostApi = hostApi;
            _archicadApiDispatcher = archicadApiDispatcher;

            _prefix = configuration.Prefix;
            _logger = logger;

            // Each later DocumentOpened rebuilds the whole cache with a fresh read of the host
            // storage.
            documents.DocumentOpened += OnDocumentOpened;

            // Defensive default initialization for models that are already opened,
            // e.g., during plugin initialization.
            ICadDocument document = documents.GetAllDocuments().SingleOrDefault();
            // SingleOrDefault throws if more than one document is open; with none, the cache stays
            // null until the first DocumentOpened.
            if (document is not null)
            {
                OnDocumentOpened(this, new DocumentOpenedEventArgs { Document = document });
            }
        }

        private void OnDocumentOpened(object? sender, DocumentOpenedEventArgs e)
        {
            // The host is queried before the write lock is taken, so readers are blocked only for
            // the two assignments, not the whole read.
            Dictionary<(Guid, string), string> cachedData = ReadAllData();

            _dataLock.EnterWriteLock();
            try
            {
                // Cache the current document and model data.
                _currentDocument = e.Document;
                _cachedData = cachedData;
            }
            finally
            {
                _dataLock.ExitWriteLock();
            }
        }

        #endregion

        #region Private Fields

        // Use a reader-writer lock to make the data source accessible from the Eltador task thread.
        private readonly ReaderWriterLockSlim _dataLock = new ReaderWriterLockSlim();

        private readonly IHostApi _hostApi;
        private readonly string _prefix;
        private readonly ILogger _logger;
        private readonly ICadDispatcher _archicadApiDispatcher;

        /// <summary>
        /// Null until the first document is opened; replaced as a whole, together with
        /// _currentDocument, under the write lock.
        /// </summary>
        private Dictionary<(Guid, string), string>? _cachedData;
        private ICadDocument? _currentDocument;
        private const char ScopeSeparator = '.';

        #endregion

        #region Public Methods

        #region ICadEmbeddedDataObjects

        public DataObject[] GetAllStoredData(ICadDocument document)
        {
            _dataLock.EnterReadLock();
            try
            {
                // Check the current document outside of the actual data access since the current document is only set
                // at the beginning or at the end of eltador tasks (when the document is closed).
                VerifyAccess(document);

                // Each cached entry becomes a DataObject tied to the caller's document;
                // VerifyAccess has already thrown if no document is cached, so _cachedData is
                // non-null here.
                return _cachedData.Select(x => new DataObject(new DataObjectIdentifier(document, x.Key.Item1, x.Key.Item2), x.Value)).ToArray();
            }
            finally
            {
                _dataLock.ExitReadLock();
            }
        }

        public DataObject? GetStoredData(DataObjectIdentifier dataObjectId)
        {
            _dataLock.EnterReadLock();
            try
            {
                VerifyAccess(dataObjectId.Document);

                // Lookup is by the exact (Id, Scope) pair; an unscoped entry is held under an
                // empty scope.
                if (_cachedData.TryGetValue((dataObjectId.Id, dataObjectId.Scope), out string dataString))
                {
                    return new DataObject(dataObjectId, dataString);
                }

                return null;
            }
            finally
            {
                _dataLock.ExitReadLock();
            }
        }

        public Task StoreDataAsync(DataObject dataObject)
        {
            // Post the store operation to the main thread.
            return _archicadApiDispatcher.InvokeAsync(() => StoreData(dataObject));
        }

        public Task DeleteDataAsync(DataObjectIdentifier dataObjectId)
        {
            // Post the delete operation to the main thread.
            return _archicadApiDispatcher.InvokeAsync(() => DeleteData(dataObjectId));
        }

        public event EventHandler<DataObjectsModifiedEventArgs>? DataObjectsModified;

        #endregion

        #endregion

        #region Private Methods

        private void VerifyAccess(ICadDocument document)
        {
            document.VerifyAccess();

            // Before any DocumentOpened _currentDocument is null, so every request fails here
            // rather than reaching the null cache.
            if (document != _currentDocument)
            {
                throw new DocumentInaccessibleException(document);
            }
        }

        private Dictionary<(Guid, string), string> ReadAllData()
        {
            Dictionary<(Guid, string), string> cachedData = new Dictionary<(Guid, string), string>();

            // If the count can't be read, an empty cache is returned and the document appears to
            // hold no stored data.
            HostApiErrCode errCode = _hostApi.ACWAPI_GetStoredDataCount(out uint count);
            if (errCode != HostApiErrCode.NoError)
            {
                return cachedData;
            }

            // Read entries from the data storage.
            for (uint iIndex = 0; iIndex < count; iIndex++)
            {
                // Get the key name.
                errCode = _hostApi.ACWAPI_GetStoredDataNameAt(iIndex, out string dataKey);
                // A failing entry is skipped so one bad key doesn't drop the rest.
                if (errCode != HostApiErrCode.NoError)
                {
                    continue;
                }

                // Skip entries not controlled by Eltador.
                if (!TryParseScopedId(dataKey, out (Guid, string) scopedId))
                {
                    continue;
                }

                // Read and cache the string object.
                errCode = _hostApi.ACWAPI_GetStoredData(dataKey, out byte[] dataBytes);
                if (errCode != HostApiErrCode.NoError)
                {
                    continue;
                }

                string dataString = Encoding.UTF8.GetString(dataBytes);
                // The indexer overwrites, so two keys parsing to the same pair keep the later one,
                // e.g. "<prefix><guid>" and "<prefix><guid>." both give an empty scope.
                cachedData[scopedId] = dataString;
            }

            return cachedData;
        }

        private string FormatScopedId(Guid id, string scope)
        {
            // Inverse of TryParseScopedId: with prefix Eltador.EmbeddedSettings. and scope "a" the
            // key is Eltador.EmbeddedSettings.<guid>.a; an empty scope drops the separator.
            return scope == string.Empty ? $"{_prefix}{id}" : $"{_prefix}{id}{ScopeSeparator}{scope}";
        }

        private bool TryParseScopedId(string dataKey, out (Guid Id, string Scope) scopedId)
        {
            if (!dataKey.StartsWith(_prefix))
            {
                scopedId = default;
                return false;
            }

            // Scoped ids follow the format <prefix><id>, optionally followed by .<scope>.
            string[] errorAndId = dataKey.Substring(_prefix.Length).Split(new[] { ScopeSeparator }, 2);

            // The split keeps at most two parts, so a scope may contain dots: "<guid>.a.b" gives
            // scope "a.b"; a first part that isn't a Guid rejects the key.
            if (!Guid.TryParse(errorAndId[0], out Guid id))
            {
                scopedId = default;
                return false;
            }

            if (errorAndId.Length == 1)
            {
                scopedId = (id, string.Empty);
                return true;
            }

            scopedId = (id, errorAndId[1]);
            return true;
        }

        #endregion
    }
}
