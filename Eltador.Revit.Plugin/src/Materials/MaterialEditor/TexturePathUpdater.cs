/*
 * Repoints the file-based textures of a material to paths found by an IFileLocator, given a
 * project path. GetFilepathTextures picks the albedo, roughness, height and transparency settings
 * of the material types it knows. Each helper keeps only settings that hold a texture,
 * GetFilepathTexture keeps only textures read from a file, and UpdateFilepathTextures writes each
 * located path back. The FilepathTextureSource objects come from the material itself, so the
 * material is changed in place and nothing is returned.
 */
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.Materials;
using Eltador.Revit.Plugin.RenderingSync;

namespace Eltador.Revit.Plugin.Materials.MaterialEditor
{
    public class TexturePathUpdater
    {
        private readonly IFileLocator _fileLocator;

        public TexturePathUpdater(IFileLocator fileLocator)
        {
            _fileLocator = fileLocator;
        }

        public void UpdateTexturePaths(Eltador.Cad.Materials.Material material, string projectPath)
        {
            // A material whose type is not listed in the switch yields an empty array, so the
            // locator is never called.
            FilepathTextureSource[] filepathTextures = GetFilepathTextures(material);
            UpdateFilepathTextures(filepathTextures, projectPath);
        }

        private void UpdateFilepathTextures(FilepathTextureSource[] filepathTextures, string projectPath)
        {
            foreach (FilepathTextureSource filepathTexture in filepathTextures)
            {
                // Search receives the stored path and the project path, and reports the path to
                // use through its out parameter.
                _fileLocator.Search(filepathTexture.Filepath, projectPath, out string newFilepath);
                filepathTexture.Filepath = newFilepath;
            }
        }

        private FilepathTextureSource[] GetFilepathTextures(Eltador.Cad.Materials.Material material)
        {
            // All four settings stay null unless a case below fills them. Each helper then returns
            // null for a null setting, because null matches no type pattern.
            AlbedoSettings albedoSettings = null;
            RoughnessSettings roughnessSettings = null;
            HeightSettings heightSettings = null;
            TransparencySettings transparencySettings = null;

            switch (material)
            {
                // Carpet, clearcoat and grass materials have no transparency setting here, so at
                // most three textures are collected for them.
                case CarpetMaterial carpetMaterial:
                    albedoSettings = carpetMaterial.Albedo;
                    // The null-conditional keeps a material without reflection settings from
                    // throwing, and its roughness texture is then skipped.
                    roughnessSettings = carpetMaterial.Reflection?.Roughness;
                    heightSettings = carpetMaterial.Height;
                    break;

                case ClearcoatMaterial clearcoatMaterial:
                    albedoSettings = clearcoatMaterial.Albedo;
                    roughnessSettings = clearcoatMaterial.Reflection?.Roughness;
                    heightSettings = clearcoatMaterial.Height;
                    break;

                case DefaultMaterial defaultMaterial:
                    albedoSettings = defaultMaterial.Albedo;
                    roughnessSettings = defaultMaterial.Reflection?.Roughness;
                    heightSettings = defaultMaterial.Height;
                    transparencySettings = defaultMaterial.Transparency;
                    break;

                case FoliageMaterial foliageMaterial:
                    albedoSettings = foliageMaterial.Albedo;
                    roughnessSettings = foliageMaterial.Reflection?.Roughness;
                    heightSettings = foliageMaterial.Height;
                    transparencySettings = foliageMaterial.Transparency;
                    break;

                case GrassMaterial grassMaterial:
                    albedoSettings = grassMaterial.Albedo;
                    roughnessSettings = grassMaterial.Reflection?.Roughness;
                    heightSettings = grassMaterial.Height;
                    break;

                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    albedoSettings = selfIlluminatedMaterial.Albedo;
                    roughnessSettings = selfIlluminatedMaterial.Reflection?.Roughness;
                    heightSettings = selfIlluminatedMaterial.Height;
                    transparencySettings = selfIlluminatedMaterial.Transparency;
                    break;
            }

            // Nulls from settings without a file-based texture are removed, so the array holds
            // zero to four sources.
            return new List<FilepathTextureSource>
            {
                GetAlbedoFilepathTexture(albedoSettings),
                GetRoughnessFilepathTexture(roughnessSettings),
                GetHeightFilepathTexture(heightSettings),
                GetTransparencyFilepathTexture(transparencySettings)
            }.Where(t => t != null).ToArray();
        }

        private FilepathTextureSource GetAlbedoFilepathTexture(AlbedoSettings albedoSettings)
        {
            // Only TextureAlbedoSettings contributes; any other albedo setting, or null, gives
            // null.
            switch (albedoSettings)
            {
                case TextureAlbedoSettings textureAlbedoSettings:
                    return GetFilepathTexture(textureAlbedoSettings.Texture);
            }

            return null;
        }

        private FilepathTextureSource GetRoughnessFilepathTexture(RoughnessSettings roughnessSettings)
        {
            switch (roughnessSettings)
            {
                case TextureRoughnessSettings textureRoughnessSettings:
                    return GetFilepathTexture(textureRoughnessSettings.RoughnessTexture);
            }

            return null;
        }

        private FilepathTextureSource GetHeightFilepathTexture(HeightSettings heightSettings)
        {
            // Bump, normal and displacement height settings each carry one texture. Any other
            // height setting gives null.
            switch (heightSettings)
            {
                case BumpHeightSettings bumpHeightSettings:
                    return GetFilepathTexture(bumpHeightSettings.BumpTexture);

                case NormalHeightSettings normalHeightSettings:
                    return GetFilepathTexture(normalHeightSettings.NormalTexture);

                case DisplacementHeightSettings displacementHeightSettings:
                    return GetFilepathTexture(displacementHeightSettings.DisplacementTexture);
            }

            return null;
        }

        private FilepathTextureSource GetTransparencyFilepathTexture(TransparencySettings transparencySettings)
        {
            // Both mask and transparency-texture settings contribute their texture. Other
            // transparency settings give null.
            switch (transparencySettings)
            {
                case MaskTextureTransparencySettings maskTextureTransparencySettings:
                    return GetFilepathTexture(maskTextureTransparencySettings.MaskTexture);

                case TransparencyTextureTransparencySettings transparencyTextureTransparencySettings:
                    return GetFilepathTexture(transparencyTextureTransparencySettings.TransparencyTexture);
            }

            return null;
        }

        private FilepathTextureSource GetFilepathTexture(Texture texture)
        {
            switch (texture)
            {
                // An image texture counts only when its source is a FilepathTextureSource, and
                // images from other sources are left alone.
                case ImageTexture imageTexture
                when imageTexture.ImageSource is FilepathTextureSource filepathTexture:
                    return filepathTexture;

                // The VideoSource is returned as is, and a null result is filtered out by
                // GetFilepathTextures.
                case VideoTexture videoTexture:
                    return videoTexture.VideoSource;
            }

            return null;
        }
    }
}
