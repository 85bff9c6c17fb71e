using System;

namespace Eltador.Assets
{
    /// <summary>
    /// Hands out the file-system components of each source: <see cref="AssetSourceType.LOCAL"/> reads the local
    /// assets directory, <see cref="AssetSourceType.REMOTE"/> the offline copy of the remote library.
    /// </summary>
    public class AssetComponentResolver : IAssetComponentResolver
    {
        private readonly FileSystemAssetDefinitionLoader _offlineDefinitionLoader;
        private readonly LocalAssetDefinitionLoader _localDefinitionLoader;
        private readonly FileSystemAssetFileProvider _offlineFileProvider;
        private readonly LocalAssetFileProvider _localFileProvider;
        private readonly FileSystemAssetPackageLoader _offlinePackageLoader;
        private readonly LocalAssetPackageLoader _localPackageLoader;

        public AssetComponentResolver(FileSystemAssetDefinitionLoader offlineDefinitionLoader,
            LocalAssetDefinitionLoader localDefinitionLoader, FileSystemAssetFileProvider offlineFileProvider,
            LocalAssetFileProvider localFileProvider)
        {
            _offlineDefinitionLoader = offlineDefinitionLoader;
            _localDefinitionLoader = localDefinitionLoader;
            _offlineFileProvider = offlineFileProvider;
            _localFileProvider = localFileProvider;
            _offlinePackageLoader = new FileSystemAssetPackageLoader(offlineFileProvider);
            _localPackageLoader = new LocalAssetPackageLoader(localFileProvider);
        }

        /// <summary>
        /// No source has a definition query provider: queries go through the asset query executors.
        /// </summary>
        public IAssetDefinitionQueryProvider ResolveAssetDefinitionQueryProvider(AssetSourceType sourceType)
        {
            throw new NotSupportedException($"No asset definition query provider for {sourceType}.");
        }

        public IAssetDefinitionLoader ResolveAssetDefinitionLoader(AssetSourceType sourceType) =>
            sourceType == AssetSourceType.LOCAL ? _localDefinitionLoader : _offlineDefinitionLoader;

        public IAssetPackageLoader ResolveAssetPackageLoader(AssetSourceType sourceType) =>
            sourceType == AssetSourceType.LOCAL ? _localPackageLoader : _offlinePackageLoader;

        public IAssetFileProvider ResolveAssetFileProvider(AssetSourceType sourceType) =>
            sourceType == AssetSourceType.LOCAL ? _localFileProvider : _offlineFileProvider;
    }
}
