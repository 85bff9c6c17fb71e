using System.Threading;
using Eltador.Assets;
using Eltador.FileFormats.AssetFormat.Serialization;
using Conversion = Eltador.AssetEditing.AssetConversion;

namespace Eltador.Gui.Bootstrapping
{
    /// <summary>
    /// The core's <see cref="IEltadorAssetConverter"/> (read by its AssetLoader) over the asset-conversion library's
    /// <see cref="Conversion.EltadorAssetConverter"/>, which implements the same calls under that library's own
    /// interface and options type. That converter is made at the first call: it needs the converter program, which
    /// a host without one (the standalone host) never calls.
    /// </summary>
    public class EltadorAssetConverterAdapter : IEltadorAssetConverter
    {
        private readonly System.Lazy<Conversion.EltadorAssetConverter> _converter;

        public EltadorAssetConverterAdapter(System.Lazy<Conversion.EltadorAssetConverter> converter)
        {
            _converter = converter;
        }

        public AssetPackage ConvertToAsset(string sourceFile, EltadorAssetConverterOptions options = null, CancellationToken cancellationToken = default)
            => _converter.Value.ConvertToAsset(sourceFile, ToConversionOptions(options), cancellationToken);

        public string ConvertToGltf(string sourceFile, EltadorAssetConverterOptions options = null, CancellationToken cancellationToken = default)
            => _converter.Value.ConvertToGltf(sourceFile, ToConversionOptions(options), cancellationToken);

        public string DecryptMaterialTexture(string sourceFile) => _converter.Value.DecryptMaterialTexture(sourceFile);

        public bool IsEncryptedMaterialTexture(string sourceFile) => _converter.Value.IsEncryptedMaterialTexture(sourceFile);

        public string EncryptMaterialTexture(string sourceFile) => _converter.Value.EncryptMaterialTexture(sourceFile);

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
