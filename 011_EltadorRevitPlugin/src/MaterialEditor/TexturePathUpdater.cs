/*
 * Re-resolves the file paths of a material's file-based textures against a project path and writes
 * each result back into the texture source in place. UpdateTexturePaths first collects the
 * sources. GetFilepathTextures picks whichever of the albedo, roughness, height and transparency
 * settings the material kind has, and per-slot helpers reduce each setting to a file-backed source
 * or null. UpdateFilepathTextures then asks the file locator for each path and stores what it
 * returns.
 */
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.Materials;

namespace Eltador.Revit.Plugin.MaterialEditor
{
    public class TexturePathUpdater
    {
        private readonly Export.IFileLocator _fileLocator;

        public TexturePathUpdater(Export.IFileLocator fileLocator)
        {
            _fileLocator = fileLocator;
        }

        /// <summary>
        /// Mutates the material through its shared source objects and returns nothing. A material
        /// of a kind not listed below, or one without textured slots, is left untouched.
        /// </summary>
        public void UpdateTexturePaths(Cad.Materials.Material material, string projectPath)
        {
            var filepathTextures = GetFilepathTextures(material);
            UpdateFilepathTextures(filepathTextures, projectPath);
        }

        private void UpdateFilepathTextures(IEnumerable<FilepathTextureSource> filepathTextures, string projectPath)
        {
            foreach (var filepathTexture in filepathTextures)
            {
                // The path is overwritten with the out value of Search. If two slots share one
                // source object, that object appears twice and is resolved a second time from the
                // already updated path.
                _fileLocator.Search(filepathTexture.Filepath, projectPath, out var newPath);
                filepathTexture.Filepath = newPath;
            }
        }

        private FilepathTextureSource[] GetFilepathTextures(Cad.Materials.Material material)
        {
            AlbedoSettings albedoSettings = null;
            RoughnessSettings roughnessSettings = null;
            HeightSettings heightSettings = null;
            TransparencySettings transparencySettings = null;

            // Carpet, Clearcoat and Grass have no transparency slot here. A null Reflection gives
            // null roughness through the ?. operator, which the helpers treat like any non-texture
            // setting.
            switch (material)
            {
                case CarpetMaterial m:
                    albedoSettings = m.Albedo;
                    roughnessSettings = m.Reflection?.Roughness;
                    heightSettings = m.Height;
                    break;

                case ClearcoatMaterial m:
                    albedoSettings = m.Albedo;
                    roughnessSettings = m.Reflection?.Roughness;
                    heightSettings = m.Height;
                    break;

                case DefaultMaterial m:
                    albedoSettings = m.Albedo;
                    roughnessSettings = m.Reflection?.Roughness;
                    heightSettings = m.Height;
                    transparencySettings = m.Transparency;
                    break;

                case FoliageMaterial m:
                    albedoSettings = m.Albedo;
                    roughnessSettings = m.Reflection?.Roughness;
                    heightSettings = m.Height;
                    transparencySettings = m.Transparency;
                    break;

                case GrassMaterial m:
                    albedoSettings = m.Albedo;
                    roughnessSettings = m.Reflection?.Roughness;
                    heightSettings = m.Height;
                    break;

                case SelfIlluminatedMaterial m:
                    albedoSettings = m.Albedo;
                    roughnessSettings = m.Reflection?.Roughness;
                    heightSettings = m.Height;
                    transparencySettings = m.Transparency;
                    break;
            }

            // The order is fixed: albedo, roughness, height, transparency. Each helper returns
            // null for null or non-texture settings, and those entries are dropped. For example, a
            // DefaultMaterial with a texture albedo, constant roughness and no height or
            // transparency texture yields one entry.
            var filepathTextures = new List<FilepathTextureSource>
            {
                GetAlbedoFilepathTexture(albedoSettings),
                GetRoughnessFilepathTexture(roughnessSettings),
                GetHeightFilepathTexture(heightSettings),
                GetTransparencyFilepathTexture(transparencySettings)
            };

            return filepathTextures.Where(t => t != null).ToArray();
        }

        private FilepathTextureSource GetAlbedoFilepathTexture(AlbedoSettings albedoSettings)
        {
            if (albedoSettings is TextureAlbedoSettings albedoTextureAlbedoSettings)
            {
                return GetFilepathTexture(albedoTextureAlbedoSettings.Texture);
            }

            return null;
        }

        private FilepathTextureSource GetRoughnessFilepathTexture(RoughnessSettings roughnessSettings)
        {
            if (roughnessSettings is TextureRoughnessSettings roughnessTextureRoughnessSettings)
            {
                return GetFilepathTexture(roughnessTextureRoughnessSettings.RoughnessTexture);
            }

            return null;
        }

        /// <summary>
        /// Only one height texture is taken, from whichever of the bump, normal or displacement
        /// settings the material uses.
        /// </summary>
        private FilepathTextureSource GetHeightFilepathTexture(HeightSettings heightSettings)
        {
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
            switch (transparencySettings)
            {
                case MaskTextureTransparencySettings maskTextureTransparencySettings:
                    return GetFilepathTexture(maskTextureTransparencySettings.MaskTexture);
                case TransparencyTextureTransparencySettings transparencyTextureTransparencySettings:
                    return GetFilepathTexture(transparencyTextureTransparencySettings.TransparencyTexture);
            }

            return null;
        }

        /// <summary>
        /// An image texture counts only when its image source is file-based; other sources give
        /// null. A video texture's VideoSource is returned as is, and if it is null the entry is
        /// later filtered out.
        /// </summary>
        private FilepathTextureSource GetFilepathTexture(Texture texture)
        {
            switch (texture)
            {
                case ImageTexture imageTexture when imageTexture.ImageSource is FilepathTextureSource filepathTexture:
                    return filepathTexture;
                case VideoTexture videoTexture:
                    return videoTexture.VideoSource;
            }

            return null;
        }
    }
}
