/*
 * Loads asset definitions from local files. A definition is looked up in the cache first. On a
 * miss, the asset index supplies the file path, the JSON there is read and parsed, and the result
 * is cached with its location. The public constructor takes the offline index, and the protected
 * one lets subclasses supply any IAssetIndex.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Execution;
using Eltador.FileSystem;

namespace Eltador.Assets
{
    public class FileSystemAssetDefinitionLoader : IAssetDefinitionLoader
    {
        private readonly IAssetIndex _assetIndex;
        private readonly LocalAssetDefinitionCache _definitionCache;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly AssetDefinitionParser _parser;

        public FileSystemAssetDefinitionLoader(OfflineAssetIndex assetIndex, AssetDefinitionParser parser,
            IFileSystemProvider fileSystemProvider,
            LocalAssetDefinitionCache definitionCache) : this((IAssetIndex)assetIndex, parser, fileSystemProvider, definitionCache)
        {
        }

        protected FileSystemAssetDefinitionLoader(IAssetIndex assetIndex, AssetDefinitionParser parser, IFileSystemProvider fileSystemProvider,
            LocalAssetDefinitionCache definitionCache)
        {
            _assetIndex = assetIndex;
            _parser = parser;
            _fileSystemProvider = fileSystemProvider;
            _definitionCache = definitionCache;
        }

        public async Task<AssetDefinition> GetDefinitionAsync(Guid assetId, int targetRevision = -1,
            CancellationToken cancellationToken = default)
        {
            // On a cache hit nothing touches the index or disk, and the token is not checked.
            if (_definitionCache.TryGetDefinition(assetId, out AssetDefinition? assetDefinition))
            {
                return assetDefinition!;
            }

            string definitionLocation = await _assetIndex.GetAssetDefinitionPathAsync(assetId).ConfigureAwait(false);

            // WaitAsync ties the read to the cancellation token, since ReadAllTextAsync takes none
            // itself.
            string rawJson = await _fileSystemProvider.ReadAllTextAsync(definitionLocation).WaitAsync(cancellationToken)
                .ConfigureAwait(false);

            assetDefinition = _parser.ParseDefinition(rawJson);
            // The definition is cached with its file location, so later calls for the same id
            // return it from the cache.
            _definitionCache.AddDefinitionEntry(assetDefinition, definitionLocation);
            return assetDefinition;
        }
    }
}
