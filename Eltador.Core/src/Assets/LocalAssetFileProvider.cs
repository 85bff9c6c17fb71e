/*
 * Passes its file system provider and a LocalAssetIndex straight to the base class, which supplies
 * all behavior.
 */
using Eltador.FileSystem;

namespace Eltador.Assets
{
    public class LocalAssetFileProvider : LocalAssetFileProviderBase
    {
        public LocalAssetFileProvider(IFileSystemProvider fileSystemProvider, LocalAssetIndex assetIndex) :
            base(fileSystemProvider, assetIndex)
        {
        }
    }
}
