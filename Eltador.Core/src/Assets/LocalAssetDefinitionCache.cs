/*
 * Keeps parsed asset definitions in memory, keyed by asset id. Each entry also stores the file
 * path the definition came from and that file's last write time when the entry was added. A lookup
 * succeeds only while the file's current last write time still equals the stored one, so editing
 * the file makes the entry stale without any explicit eviction. Stale entries stay in the
 * dictionary until AddDefinitionEntry overwrites them.
 */
using System;
using System.Collections.Generic;
using Eltador.FileSystem;

namespace Eltador.Assets
{
    public class LocalAssetDefinitionCache
    {
        private readonly Dictionary<Guid, CacheEntry> _cache = new Dictionary<Guid, CacheEntry>();
        private readonly IFileSystemProvider _fileSystemProvider;

        public LocalAssetDefinitionCache(IFileSystemProvider fileSystemProvider)
        {
            _fileSystemProvider = fileSystemProvider;
        }

        public void AddDefinitionEntry(AssetDefinition assetDefinition, string assetDefinitionPath)
        {
            CacheEntry newCacheEntry = new CacheEntry(
                assetDefinition: assetDefinition,
                lastWriteTime: _fileSystemProvider.GetFileInfo(assetDefinitionPath).LastWriteTime,
                assetDefinitionPath: assetDefinitionPath
            );
            // Assigning through the indexer replaces any earlier entry with the same id, so adding
            // again after a file change refreshes the stored write time.
            _cache[assetDefinition.Id] = newCacheEntry;
        }

        public bool TryGetDefinition(Guid identifier, out AssetDefinition assetDefinition)
        {
            // Every cache hit costs one file-info query, and a stale entry is left in place when
            // false is returned.
            if (_cache.TryGetValue(identifier, out var cacheEntry) &&
                IsUnchanged(cacheEntry))
            {
                assetDefinition = cacheEntry.AssetDefinition;
                return true;
            }

            assetDefinition = null;
            return false;
        }

        private bool IsUnchanged(CacheEntry entry)
        {
            // Exact equality, not ordering: a write time that moves earlier also counts as a
            // change.
            return _fileSystemProvider.GetFileInfo(entry.AssetDefinitionPath).LastWriteTime == entry.LastWriteTime;
        }

        private class CacheEntry
        {
            public AssetDefinition AssetDefinition { get; }

            public DateTime LastWriteTime { get; }

            public string AssetDefinitionPath { get; }

            public CacheEntry(AssetDefinition assetDefinition, DateTime lastWriteTime, string assetDefinitionPath)
            {
                AssetDefinition = assetDefinition;
                LastWriteTime = lastWriteTime;
                AssetDefinitionPath = assetDefinitionPath;
            }
        }
    }
}
