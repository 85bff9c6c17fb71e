/*
 * Writes a material's texture bytes into a temporary directory using the base class's write
 * routine, then queues that directory for deletion.
 */
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.FileSystem;
using System.Collections.Generic;

namespace Eltador.Materials
{
    public class ExchangeableMaterialTextureTempFilesHelper : ExchangeableMaterialTextureFilesHelper
    {
        private readonly IDeletionQueue _deletionQueue;

        public ExchangeableMaterialTextureTempFilesHelper(IFileSystemProvider fileSystemProvider, IDeletionQueue deletionQueue, ILogger logger)
            : base(fileSystemProvider, logger)
        {
            _deletionQueue = deletionQueue;
        }


        public void WriteMaterialTexturesToTempFiles(string texturesTempDirectory, ExchangeableMaterial material, Dictionary<string, byte[]> textures)
        {
            // The predicate accepts every texture, so nothing is filtered out here.
            TryWriteMaterialTexturesToTargetDirectory(texturesTempDirectory, material, textures, _ => true);

            // Queued after the write, so the whole directory is registered for deletion instead of
            // individual files.
            _deletionQueue.AddDirectoryDeletion(texturesTempDirectory);
        }
    }
}
