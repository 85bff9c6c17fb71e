using System;
using System.Threading.Tasks;
using Eltador.FileSystem;

namespace Eltador.Assets
{
    /// <summary>
    /// Locates the definition file of an asset through an asset index.
    /// </summary>
    public abstract class LocalAssetFileProviderBase : IAssetFileProvider
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly LocalAssetIndex _assetIndex;

        protected LocalAssetFileProviderBase(IFileSystemProvider fileSystemProvider, LocalAssetIndex assetIndex)
        {
            _fileSystemProvider = fileSystemProvider;
            _assetIndex = assetIndex;
        }

        /// <summary>
        /// Throws a <see cref="System.IO.FileNotFoundException"/> when the indexed file is gone.
        /// </summary>
        public async Task<string> GetFilePathAsync(Guid identifier)
        {
            string path = await _assetIndex.GetAssetDefinitionPathAsync(identifier).ConfigureAwait(false);
            if (!_fileSystemProvider.Exists(path))
            {
                throw new System.IO.FileNotFoundException("The asset file is missing.", path);
            }

            return path;
        }

        public bool TryGetFilePath(Guid identifier, out string assetFilePath) =>
            _assetIndex.TryGetAssetDefinitionPath(identifier, out assetFilePath);
    }
}
