/*
 * Converts between the intermediate material containers and builds default-valued
 * IntermediateMaterial records. The ConvertToExportMaterial overloads produce the
 * IntermediateExportMaterial that the CAD conversion consumes. The bitmap and file-content
 * variants pass their textures through unchanged, while the write variant converts each texture.
 * The factory methods layer values in a fixed order: defaults, then keywords parsed from the name,
 * then native shaders. Each later step can overwrite what an earlier step set.
 */
using Eltador.FileSystem;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Material.Conversion
{
    public static class IntermediateMaterialExtensions
    {
        /// <summary>
        /// The four textures are assigned as they are, with no conversion.
        /// </summary>
        public static IntermediateExportMaterial ConvertToExportMaterial(
            this IntermediateBitmapMaterial intermediateMaterial)
        {
            return new IntermediateExportMaterial
            {
                Data = intermediateMaterial.Data,
                DiffuseTexture = intermediateMaterial.DiffuseTexture,
                BumpTexture = intermediateMaterial.BumpTexture,
                RoughnessTexture = intermediateMaterial.RoughnessTexture,
                MaskTexture = intermediateMaterial.MaskTexture,
            };
        }

        /// <summary>
        /// Same as the bitmap overload; the file-content textures are assigned without conversion.
        /// </summary>
        public static IntermediateExportMaterial ConvertToExportMaterial(
            this IntermediateFileContentMaterial intermediateMaterial)
        {
            return new IntermediateExportMaterial
            {
                Data = intermediateMaterial.Data,
                DiffuseTexture = intermediateMaterial.DiffuseTexture,
                BumpTexture = intermediateMaterial.BumpTexture,
                RoughnessTexture = intermediateMaterial.RoughnessTexture,
                MaskTexture = intermediateMaterial.MaskTexture,
            };
        }

        /// <summary>
        /// Each of the four textures goes through its own export conversion, unlike the two
        /// overloads above.
        /// </summary>
        public static IntermediateExportMaterial ConvertToExportMaterial(
            this IntermediateWriteMaterial intermediateMaterial)
        {
            return new IntermediateExportMaterial
            {
                Data = intermediateMaterial.Data,
                DiffuseTexture = intermediateMaterial.DiffuseTexture.ConvertToExportTexture(),
                BumpTexture = intermediateMaterial.BumpTexture.ConvertToExportTexture(),
                RoughnessTexture = intermediateMaterial.RoughnessTexture.ConvertToExportTexture(),
                MaskTexture = intermediateMaterial.MaskTexture.ConvertToExportTexture(),
            };
        }
        
        /// <summary>
        /// The provider and logger are handed to every texture conversion; the Data record is
        /// assigned directly.
        /// </summary>
        public static IntermediateFileContentMaterial ConvertToFileContentMaterial(
            this IntermediateWriteMaterial intermediateMaterial, IFileSystemProvider fileSystemProvider, ILogger logger) 
        {
            return new IntermediateFileContentMaterial
            {
                Data = intermediateMaterial.Data,
                DiffuseTexture = intermediateMaterial.DiffuseTexture.ConvertToFileContentTexture(fileSystemProvider, logger),
                BumpTexture = intermediateMaterial.BumpTexture.ConvertToFileContentTexture(fileSystemProvider, logger),
                RoughnessTexture = intermediateMaterial.RoughnessTexture.ConvertToFileContentTexture(fileSystemProvider, logger),
                MaskTexture = intermediateMaterial.MaskTexture.ConvertToFileContentTexture(fileSystemProvider, logger),
            };
        }

        /// <summary>
        /// Keywords are applied after the defaults, so anything the name encodes overrides the
        /// default values.
        /// </summary>
        public static IntermediateMaterial CreateWithDefaultValuesAndKeywords(string materialName)
        {
            var material = CreateWithDefaultValues(materialName);

            material.UpdateFromKeyWordParameters(materialName);

            return material;
        }

        /// <summary>
        /// Native shader values are applied last and win over both defaults and name keywords.
        /// </summary>
        public static IntermediateMaterial CreateWithDefaultValuesAndKeywords(NativeMaterial nativeMaterial)
        {
            var material = CreateWithDefaultValuesAndKeywords(nativeMaterial.Name);
            material.UpdateFromNativeMaterialShaders(nativeMaterial);
            return material;
        }
        
        /// <summary>
        /// Type DEFAULT sends the result to the DefaultMaterial builder. ImageFade 1.0 gives a
        /// texture-only albedo when a texture exists. Opacity 1.0 exceeds the 0.95 threshold, so
        /// any mask becomes a plain cutout.
        /// </summary>
        public static IntermediateMaterial CreateWithDefaultValues(string materialName)
        {
            var intermediateMaterial = new IntermediateMaterial
            {
                Name = materialName,
                Type = Materials.EltadorMaterialType.DEFAULT,
                IsDoubleSided = false,
                DiffuseColor = Materials.MaterialConstants.AlbedoColorFallback,
                DiffuseTextureParameters = null,
                ImageFade = 1.0,
                VideoFilePath = null,
                BumpTextureParameters = null,
                BumpAmount = 3.0,
                NormalMapIntensity = 1.0,
                BumpMapType = RendererApi.BumpMapKind.BUMP,
                EmissiveColor = Materials.MaterialConstants.EmissiveColorFallback,
                EmissiveStrength = 5000.0,
                RoughnessTextureParameters = null,
                Roughness = 0.9,
                Metallic = 0.0,
                Specular = 0.5,
                MaskTextureParameters = null,
                TintColor = Materials.MaterialConstants.TintColorFallback,
                Opacity = 1.0,
                IndexOfRefraction = 1.5,
                IsSolidGlass = false
            };

            // Water and grass fields are not in the initializer; they are filled afterwards from
            // the keyword constants.
            intermediateMaterial.UpdateFromWaterParams(Materials.MaterialKeywordConstants.WaterMaterial);
            intermediateMaterial.UpdateFromGrassParams(Materials.MaterialKeywordConstants.GrassStrawSettings);
            return intermediateMaterial;
        }
    }
}
