using Eltador.FileFormats.AssetFormat.Serialization;
using System.Threading;

namespace Eltador.Assets
{
	/// <summary>
	/// Defines an asset converter interface converting file formats to glTF/Eltador Asset.
	/// </summary>
	public interface IEltadorAssetConverter
	{
		/// <summary>
		/// Converts the source file to an Eltador Asset.
		/// </summary>
		AssetPackage ConvertToAsset(string sourceFile, EltadorAssetConverterOptions options = null, CancellationToken cancellationToken = default);

		/// <summary>
		/// Decrypt Material Textures if encrypted.
		/// </summary>
		string DecryptMaterialTexture(string sourceFile);

		/// <summary>
		/// When given a encrypted material texture (e.g. our macOS asset export), it will return 
		/// true.
		/// </summary>
		bool IsEncryptedMaterialTexture(string sourceFile);

		/// <summary>
		/// Encrypt Macos Asset Material Textures.
		/// </summary>
		string EncryptMaterialTexture(string sourceFile);

		/// <summary>
		/// Converts the source file to a glTF-based Eltador Asset.
		/// </summary>
		string ConvertToGltf(string sourceFile, EltadorAssetConverterOptions options = null, CancellationToken cancellationToken = default);

	}
}
