/*
 * Stores and reads serialized payloads for one CAD document through the Strategy storage object,
 * and keeps a cache from id to embedded name. The public overloads use the empty scope, while the
 * protected ones let subclasses choose a scope. The cache is replaced only by Update, so SetAsync
 * and RenameAsync show up in names only after Update runs again. A reset point snapshots all
 * stored data, and restoring writes that snapshot back, deleting newly created entries if a write
 * fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Eltador
{
    public abstract class EmbeddedDataProviderBase<TPayload> : IEmbeddedDataProvider<TPayload>,
                                                               INotifyPropertyChanged
    {
        private readonly IEmbeddedDataSerializer<TPayload> _serializer;
        private readonly ILogger _logger;
        /// <summary>
        /// Maps id to embedded name. Update replaces it as a whole and never edits it in place.
        /// </summary>
        private Dictionary<Guid, string> _metadata = new Dictionary<Guid, string>();

        /// <summary>
        /// Only one reset point exists at a time. Creating another replaces both the snapshot and
        /// the token, so an older token no longer matches.
        /// </summary>
        private IList<KeyValuePair<Guid, string>> _resetPointData;
        private IEmbeddedDataResetPointToken _resetToken;

        [NotNull]
        public Eltador.Cad.Documents.ICadDocument Document { get; }

        [NotNull]
        public Cad.EmbeddedData.ICadEmbeddedDataObjects Strategy { get; }

        protected EmbeddedDataProviderBase(
            [NotNull] Eltador.Cad.Documents.ICadDocument document,
            [NotNull] IEmbeddedDataSerializer<TPayload> serializer,
            [NotNull] ILogger logger,
            [NotNull] Cad.EmbeddedData.ICadEmbeddedDataObjects strategy)
        {
            Document = document;
            _serializer = serializer;
            _logger = logger;
            Strategy = strategy;
        }

        /// <summary>
        /// An empty class that serves only as an identity, which restore compares by reference.
        /// </summary>
        private class EmbeddedDataResetPointToken : IEmbeddedDataResetPointToken
        {
        }

        public Task SetAsync(Guid id, EmbeddedData<TPayload> payload)
        {
            return SetAsync(id, payload, string.Empty);
        }

        /// <summary>
        /// The payload is serialized first and then written as a single set operation under the id
        /// and scope.
        /// </summary>
        protected async Task SetAsync(Guid id, EmbeddedData<TPayload> payload, string scope)
        {
            var data  = _serializer.Serialize(payload);
            await Strategy.ExecuteOperationsAsync(Document, [new Cad.EmbeddedData.SetEmbeddedDataOperation { DataObject = new Cad.EmbeddedData.DataObject(new Cad.EmbeddedData.DataObjectIdentifier(id, scope), data) }]);
        }

        public virtual async Task DeleteAsync(Guid id)
        {
            // Always targets the empty scope, so entries stored under another scope are not
            // deleted by this method.
            await Strategy.ExecuteOperationsAsync(Document, [new Cad.EmbeddedData.DeleteEmbeddedDataOperation { Identifier = new Cad.EmbeddedData.DataObjectIdentifier(id, string.Empty) }]);
        }

        public bool TryGetPayload(Guid id, out EmbeddedData<TPayload> payload)
        {
            return TryGetPayload(id, out payload, string.Empty);
        }

        /// <summary>
        /// Returns false with payload null when nothing is stored under that id and scope, or when
        /// reading or deserializing throws. In the second case the exception is logged, not
        /// rethrown.
        /// </summary>
        protected bool TryGetPayload(Guid id, out EmbeddedData<TPayload> payload, string scope)
        {
            payload = null;

            try
            {
                var data = Strategy.GetStoredData(Document, new Cad.EmbeddedData.DataObjectIdentifier(id, scope));
                if (data != null)
                {
                    payload = _serializer.Deserialize(data.Data);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Uses the cache for name checks, and the stored object itself for the payload. With cache
        /// {A:"x", B:"y"}, renaming A to "x" returns without writing, renaming A to "y" throws, and
        /// renaming A to "z" rewrites A with the same payload under the new name.
        /// </summary>
        public virtual async Task RenameAsync(Guid id, string newName)
        {
            if (_metadata.TryGetValue(id, out string oldName) && oldName == newName)
            {
                //name is already up to date, no need to save it
                return;
            }

            if (_metadata.ContainsValue(newName))
            {
                throw new Exception("Name already used");
            }

            var storedData = Strategy.GetStoredData(Document, new Cad.EmbeddedData.DataObjectIdentifier(id, string.Empty));

            if (storedData == null)
            {
                throw new InvalidOperationException("Embedded object doesn't exist.");
            }

            var payload = _serializer.Deserialize(storedData.Data).Payload;

            var newContent = new EmbeddedData<TPayload>(newName, payload);
            await SetAsync(id, newContent);
        }

        /// <remarks>
        /// Called by the factory only
        /// </remarks>
        public void Update(IReadOnlyDictionary<Guid, string> storedData)
        {
            // A new map is built so that a failed extraction only drops that one id, which is
            // logged, instead of aborting the whole update.
            var metadata = new Dictionary<Guid, string>();
            foreach (var obj in storedData)
            {
                try
                {
                    metadata[obj.Key] = _serializer.ExtractEmbeddedName(obj.Value);
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex, $"Couldn't deserialize embedded Data {obj.Key}");
                }
            }

            // With the same count and every new pair found unchanged in the old map, nothing has
            // changed. For example, old {A:"x"} and new {A:"x"} raise no event, while new {A:"y"}
            // or {A:"x", B:"z"} does.
            if (metadata.Count == _metadata.Count && metadata.All(x => _metadata.TryGetValue(x.Key, out string oldName) && oldName == x.Value))
            {
                return;
            }

            _metadata = metadata;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AllMetadata)));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns entries from every scope as id and raw data, unlike the factory, which keeps
        /// only empty-scope entries.
        /// </summary>
        public IList<KeyValuePair<Guid, string>> GetAllStoredData()
        {
            return Strategy.GetAllStoredData(Document)
                           .Select(x => new KeyValuePair<Guid, string>(x.Identifier.Id, x.Data))
                           .ToList();
        }

        public bool ContainsName(string name)
        {
            return _metadata.ContainsValue(name);
        }

        public bool ContainsId(Guid id)
        {
            return _metadata.ContainsKey(id);
        }

        public Task<IEmbeddedDataResetPointToken> CreateResetPointAsync()
        {
            // The snapshot is taken synchronously, and the method returns an already completed
            // task.
            _resetPointData = GetAllStoredData();
            _resetToken = new EmbeddedDataResetPointToken();
            return Task.FromResult(_resetToken);
        }

        public Task<bool> RestoreDataFromResetPointAsync(IEmbeddedDataResetPointToken resetPointToken)
        {
            // The token is compared by reference, so only the token from the latest
            // CreateResetPointAsync is accepted.
            if (_resetToken != resetPointToken)
            {
                throw new ArgumentException("Non-matching reset token.");
            }

            if (_resetPointData == null)
            {
                throw new InvalidOperationException("No reset data available.");
            }

            // The checks above throw directly to the caller, because this method is not async and
            // does not wrap them in the returned task.
            return RestoreDataInternal();
        }

        private async Task<bool> RestoreDataInternal()
        {
            var storedIds = new List<Guid>();
            try
            {
                foreach (var dataEntry in _resetPointData)
                {
                    // Existence is checked before the write, so only ids created by this restore
                    // are recorded for removal.
                    var existed = Strategy.GetStoredData(Document, new Cad.EmbeddedData.DataObjectIdentifier(dataEntry.Key, string.Empty)) != null;
                    await Strategy.ExecuteOperationsAsync(Document, [new Cad.EmbeddedData.SetEmbeddedDataOperation { DataObject = new Cad.EmbeddedData.DataObject(new Cad.EmbeddedData.DataObjectIdentifier(dataEntry.Key, string.Empty), dataEntry.Value) }]);
                    if (!existed)
                    {
                        storedIds.Add(dataEntry.Key);
                    }
                }

                // The snapshot is kept, so the same token can restore again later.
                return true;
            }
            catch (Exception ex)
            {
                // Deletes only the ids that this restore created. Ids that were already in the
                // document are left, with the value the restore wrote.
                foreach (var storedId in storedIds)
                {
                    await DeleteAsync(storedId);
                }

                _logger.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Builds a new list on each access, in dictionary enumeration order.
        /// </summary>
        public virtual IReadOnlyCollection<EmbeddedMetadata> AllMetadata =>
            _metadata.Select(x => new EmbeddedMetadata(x.Key, x.Value)).ToList();
    }
}
