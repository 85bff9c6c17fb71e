using System;
using System.ComponentModel;
using System.IO;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.FileSystem;
using Newtonsoft.Json.Linq;
using PackageMaterial = Eltador.FileFormats.ExchangeableMaterials.ExchangeableMaterial;

namespace Eltador.Materials.ExchangeableExport
{
    /// <summary>
    /// Packs materials with their textures into exchange packages and unpacks them again, placing
    /// imported textures under <see cref="ImportedTexturesPath"/>. Like the other classes of the
    /// exchangeable export, it is licensed: every export and import first validates the licence
    /// through the licence provider and throws a <see cref="LicenseException"/> when it is refused.
    /// </summary>
    [LicenseProvider(typeof(global::LicenseNative.NativeLicenseBridge))]
    public class ExchangeableMaterialExporter : IExchangeableMaterialExporter
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ExchangeableMaterialTextureFilesHelper _textureFilesHelper;

        public event PropertyChangedEventHandler PropertyChanged;

        public ExchangeableMaterialExporter(IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _textureFilesHelper = new ExchangeableMaterialTextureFilesHelper(fileSystemProvider, logger);
        }

        public string ImportedTexturesPath { get; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Eltador", "Materials", "ImportedTextures");

        public void ExportMaterial(ExchangeableMaterial material, string packageFile)
        {
            ValidateLicense();
            PackageMaterial packageMaterial = ToPackageMaterial(material);
            byte[] package = ExchangeableMaterialPacker.PackMaterialPackage(packageMaterial, _textureFilesHelper.GetMaterialTextures(packageMaterial));
            _fileSystemProvider.WriteAllBytes(packageFile, package);
        }

        public bool TryImportMaterial(string packageFile, Func<string, bool> confirmTextureOverwrite, out ExchangeableMaterial material)
        {
            ValidateLicense();
            using Stream packageStream = _fileSystemProvider.OpenRead(packageFile);
            return TryImportMaterial(packageStream, confirmTextureOverwrite, out material);
        }

        public bool TryImportMaterial(Stream packageStream, Func<string, bool> confirmTextureOverwrite, out ExchangeableMaterial material)
        {
            ValidateLicense();
            ExchangeableMaterialPackage package = ExchangeableMaterialPacker.UnpackMaterialPackage(packageStream);
            // The texture paths of the material are pointed at the written files.
            if (_textureFilesHelper.TryWriteMaterialTexturesToTargetDirectory(ImportedTexturesPath, package.Material, package.Textures, confirmTextureOverwrite))
            {
                material = FromPackageMaterial(package.Material);
                return true;
            }

            material = null;
            return false;
        }

        /// <summary>
        /// The package format names the grass and water parameters "GrassParameters" and
        /// "WaterParameters"; the licensed material keeps its serialized names.
        /// </summary>
        public static PackageMaterial ToPackageMaterial(ExchangeableMaterial material)
        {
            JObject json = JObject.FromObject(material);
            json["GrassParameters"] = json["GrassParamters"];
            json["WaterParameters"] = json["WaterParamters"];
            return json.ToObject<PackageMaterial>();
        }

        public static ExchangeableMaterial FromPackageMaterial(PackageMaterial material)
        {
            JObject json = JObject.FromObject(material);
            json["GrassParamters"] = json["GrassParameters"];
            json["WaterParamters"] = json["WaterParameters"];
            return json.ToObject<ExchangeableMaterial>();
        }

        private void ValidateLicense()
        {
            LicenseManager.Validate(typeof(ExchangeableMaterialExporter), this)?.Dispose();
        }
    }
}
