/*
 * Drops texture transformations that merely repeat the albedo texture's explicit transformation.
 * For each supported material type, the material's albedo, roughness, height and, where present,
 * transparency settings are passed on. If the albedo texture has an explicit transformation, each
 * roughness, height and transparency texture whose explicit matrix matches it within 0.001 per
 * entry becomes implicit. Other material types and untextured albedos are left untouched.
 */
using System;
using Eltador.Cad.Materials;
using GlmSharp;

namespace Eltador.Revit.Plugin.Export
{
    public class TextureTransformationPostProcessor
    {
        public void UpdateTextureTransformations(Material material)
        {
            // Carpet, clearcoat and grass materials pass no transparency, so only default, foliage
            // and self-illuminated materials have transparency textures adjusted.
            switch (material)
            {
                case CarpetMaterial mat:
                    UpdateTextureTransformations(mat.Albedo, mat.Reflection?.Roughness, mat.Height);
                    break;
                case ClearcoatMaterial mat:
                    UpdateTextureTransformations(mat.Albedo, mat.Reflection?.Roughness, mat.Height);
                    break;
                case DefaultMaterial mat:
                    UpdateTextureTransformations(mat.Albedo, mat.Reflection?.Roughness, mat.Height, mat.Transparency);
                    break;
                case FoliageMaterial mat:
                    UpdateTextureTransformations(mat.Albedo, mat.Reflection?.Roughness, mat.Height, mat.Transparency);
                    break;
                case GrassMaterial mat:
                    UpdateTextureTransformations(mat.Albedo, mat.Reflection?.Roughness, mat.Height);
                    break;
                case SelfIlluminatedMaterial mat:
                    UpdateTextureTransformations(mat.Albedo, mat.Reflection?.Roughness, mat.Height, mat.Transparency);
                    break;
            }
        }

        private void UpdateTextureTransformations(AlbedoSettings albedo, RoughnessSettings roughness, HeightSettings height, TransparencySettings transparency = null)
        {
            // Without an albedo texture carrying an explicit transformation there is no reference
            // matrix, so nothing changes.
            if (!(albedo is TextureAlbedoSettings textureAlbedoSettings) || !(textureAlbedoSettings.Texture.Transformation is ExplicitTransformation explicitTransformation))
            {
                return;
            }
            // This matrix is the parent every roughness, height and transparency texture is
            // compared against below.
            dmat3 parentTransformation4 = (dmat3)explicitTransformation;
            if (roughness is TextureRoughnessSettings textureRoughnessSettings)
            {
                UpdateTextureTransformation(textureRoughnessSettings.RoughnessTexture, parentTransformation4);
            }

            // Bump, normal, displacement and unspecified height settings each hold one texture;
            // any other height setting, or null, matches no case.
            switch (height)
            {
                case BumpHeightSettings heightSettings1:
                    UpdateTextureTransformation(heightSettings1.BumpTexture, parentTransformation4);
                    break;
                case NormalHeightSettings heightSettings2:
                    UpdateTextureTransformation(heightSettings2.NormalTexture, parentTransformation4);
                    break;
                case DisplacementHeightSettings heightSettings3:
                    UpdateTextureTransformation(heightSettings3.DisplacementTexture, parentTransformation4);
                    break;
                case UnspecifiedHeightSettings heightSettings4:
                    UpdateTextureTransformation(heightSettings4.Texture, parentTransformation4);
                    break;
            }

            switch (transparency)
            {
                case MaskTextureTransparencySettings transparencySettings1:
                    UpdateTextureTransformation(transparencySettings1.MaskTexture, parentTransformation4);
                    break;
                case TransparencyTextureTransparencySettings transparencySettings2:
                    UpdateTextureTransformation(transparencySettings2.TransparencyTexture, parentTransformation4);
                    break;
            }
        }

        public static void UpdateTextureTransformation(Texture texture, dmat3 parentTransformation)
        {
            // A matching matrix becomes an ImplicitTransformation; a differing one, or one already
            // implicit, is kept.
            if (texture.Transformation is ExplicitTransformation explicitTransformation && AreEqual((dmat3)explicitTransformation, parentTransformation))
            {
                texture.Transformation = new ImplicitTransformation();
            }
        }

        /// <summary>
        /// Compares all 9 entries with an absolute tolerance of 0.001, so 1.0 and 1.0005 are equal
        /// but 1.0 and 1.002 are not.
        /// </summary>
        private static bool AreEqual(dmat3 mat1, dmat3 mat2)
        {
            var data1 = mat1.Values1D;
            var data2 = mat2.Values1D;
            for (int i = 0; i < data1.Length; i++)
            {
                if (Math.Abs(data1[i] - data2[i]) > 0.001)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
