/*
 * Contract for turning a source model into an asset package or a glTF file, and for encrypting,
 * decrypting or detecting encrypted material textures.
 */
using Eltador.FileFormats.AssetFormat.Serialization;

namespace Eltador.AssetEditing.AssetConversion
{
    public interface IEltadorAssetConverter
    {
        /// <summary>
        /// Options and cancellation token are optional, so callers may pass just the source path.
        /// </summary>
        AssetPackage ConvertToAsset(string sourceFile, EltadorAssetConverterOptions? options = null, CancellationToken cancellationToken = default);
        string ConvertToGltf(string sourceFile, EltadorAssetConverterOptions? options = null, CancellationToken cancellationToken = default);

        string DecryptMaterialTexture(string sourceFile);
        string EncryptMaterialTexture(string sourceFile);
        bool IsEncryptedMaterialTexture(string sourceFile);
    }
}
