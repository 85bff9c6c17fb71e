/*
 * Passes a LocalAssetIndex, a parser and a file system provider to the file-system definition
 * loader. It also passes a LocalAssetDefinitionCache as the base's named definitionCache argument,
 * and all loading behavior comes from the base class.
 */
using Eltador.FileSystem;

namespace Eltador.Assets
{
    public class LocalAssetDefinitionLoader : FileSystemAssetDefinitionLoader
    {
        public LocalAssetDefinitionLoader(LocalAssetIndex assetIndex, AssetDefinitionParser parser,
            IFileSystemProvider fileSystemProvider, LocalAssetDefinitionCache definitionCache) : 
                base(assetIndex, parser, fileSystemProvider, definitionCache:definitionCache)
        {
        }
    }
}
