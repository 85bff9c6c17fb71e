using System.Threading;
using Eltador.Assets;
using Eltador.FileFormats.AssetFormat.Serialization;
using Conversion = Eltador.AssetEditing.AssetConversion;

namespace Eltador.Gui.Bootstrapping
{
    /// <summary>
    /// The core's <see cref="IEltadorAssetConverter"/> (read by its AssetLoader) over the asset-conversion library's
    /// <see cref="Conversion.EltadorAssetConverter"/>, which implements the same calls under that library's own
    /// interface and options type.
    /// </summary>
    public class EltadorAssetConverterAdapter : IEltadorAssetConverter
    {
        private readonly Conversion.EltadorAssetConverter _converter;

        public EltadorAssetConverterAdapter(Conversion.EltadorAssetConverter converter)
        {
            _converter = converter;
        }

        public AssetPackage ConvertToAsset(string sourceFile, EltadorAssetConverterOptions options = null, CancellationToken cancellationToken = default)
            => _converter.ConvertToAsset(sourceFile, ToConversionOptions(options), cancellationToken);

        public string ConvertToGltf(string sourceFile, EltadorAssetConverterOptions options = null, CancellationToken cancellationToken = default)
            => _converter.ConvertToGltf(sourceFile, ToConversionOptions(options), cancellationToken);

        public string DecryptMaterialTexture(string sourceFile) => _converter.DecryptMaterialTexture(sourceFile);

        public bool IsEncryptedMaterialTexture(string sourceFile) => _converter.IsEncryptedMaterialTexture(sourceFile);

        public string EncryptMaterialTexture(string sourceFile) => _converter.EncryptMaterialTexture(sourceFile);

        private static Conversion.EltadorAssetConverterOptions ToConversionOptions(EltadorAssetConverterOptions options)
        {
            return options == null
                ? null
                : new Conversion.EltadorAssetConverterOptions
                {
                    AssetPackageId = options.AssetPackageId,
                    VariantId = options.VariantId,
                    CollapseMeshes = options.CollapseMeshes,
                    CollisionModelHandling = (Conversion.CollisionModelHandling)options.CollisionModelHandling,
                    Transformation = options.Transformation,
                };
        }
    }
}
