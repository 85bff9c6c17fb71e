/*
 * Encrypts a texture by passing it through the temp folder. The bytes are written there under the
 * texture's file name, and the converter encrypts that file and returns the path of the result.
 * The encrypted bytes are read back and returned with the result's file name, and the plain temp
 * file is then deleted.
 */
using System.IO;
using Eltador.AssetEditing.AssetConversion;
using Eltador.FileSystem;

namespace Eltador.ContentTooling.Common.IO
{
    public class AssetMaterialEncryptor
    {
        private readonly IEltadorAssetConverter _assetConverter;
        private readonly IFileSystemProvider _fileSystemProvider;

        public AssetMaterialEncryptor(IEltadorAssetConverter assetConverter, IFileSystemProvider fileSystemProvider)
        {
            _assetConverter = assetConverter;
            _fileSystemProvider = fileSystemProvider;
        }

        public (string, byte[]) EncryptTexture(string textureFileName, byte[] textureData)
        {
            // Only the file name is kept, so any directory part of textureFileName is dropped, and
            // textures with the same name map to the same temp path.
            var diskPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(textureFileName));
            _fileSystemProvider.WriteAllBytes(diskPath, textureData);

            var encryptedPath = _assetConverter.EncryptMaterialTexture(diskPath);

            var outName = Path.GetFileName(encryptedPath);
            var encryptedData = _fileSystemProvider.ReadAllBytes(encryptedPath);
            _fileSystemProvider.Delete(diskPath);

            return (outName, encryptedData);
        }
    }
}
