/*
 * Adds no behavior of its own; it passes a file system provider and an OfflineAssetIndex straight
 * to the base class, which supplies everything.
 */
using Eltador.FileSystem;

namespace Eltador.Assets
{
    public class FileSystemAssetFileProvider : LocalAssetFileProviderBase
    {
        public FileSystemAssetFileProvider(IFileSystemProvider fileSystemProvider, OfflineAssetIndex assetIndex) : 
            base(fileSystemProvider, assetIndex)
        {
        }
    }
}
