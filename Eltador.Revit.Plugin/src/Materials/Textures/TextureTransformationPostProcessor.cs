/*
 * Tidies texture transformations on a parsed material, changing it in place. For the listed
 * material types, it takes the albedo texture's explicit transformation as a reference. Any
 * roughness, height or transparency texture whose explicit transformation matches that reference
 * within 0.001 per matrix element is switched to an ImplicitTransformation. Nothing changes when
 * the albedo is not a texture with an explicit transformation, or when the material type is not
 * listed.
 */
using System;

using Eltador.Cad.Materials;

using GlmSharp;

namespace Eltador.Revit.Plugin.Materials.Textures
{
    public class TextureTransformationPostProcessor
    {
        /// <summary>
        /// Carpet, clearcoat and grass pass no transparency, so their transparency textures are
        /// never checked. A missing Reflection yields a null roughness, which then matches no
        /// pattern.
        /// </summary>
        public void UpdateTextureTransformations(Material material)
        {
            switch (material)
            {
                case CarpetMaterial carpetMaterial:
                    UpdateTextureTransformations(carpetMaterial.Albedo, carpetMaterial.Reflection?.Roughness, carpetMaterial.Height);
                    break;
                case ClearcoatMaterial clearcoatMaterial:
                    UpdateTextureTransformations(clearcoatMaterial.Albedo, clearcoatMaterial.Reflection?.Roughness, clearcoatMaterial.Height);
                    break;
                case DefaultMaterial defaultMaterial:
                    UpdateTextureTransformations(defaultMaterial.Albedo, defaultMaterial.Reflection?.Roughness, defaultMaterial.Height, defaultMaterial.Transparency);
                    break;
                case FoliageMaterial foliageMaterial:
                    UpdateTextureTransformations(foliageMaterial.Albedo, foliageMaterial.Reflection?.Roughness, foliageMaterial.Height, foliageMaterial.Transparency);
                    break;
                case GrassMaterial grassMaterial:
                    UpdateTextureTransformations(grassMaterial.Albedo, grassMaterial.Reflection?.Roughness, grassMaterial.Height);
                    break;
                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    UpdateTextureTransformations(selfIlluminatedMaterial.Albedo, selfIlluminatedMaterial.Reflection?.Roughness, selfIlluminatedMaterial.Height, selfIlluminatedMaterial.Transparency);
                    break;
            }
        }

        /// <summary>
        /// The transparency parameter defaults to null, and null matches neither transparency case
        /// below.
        /// </summary>
        private void UpdateTextureTransformations(AlbedoSettings albedo, RoughnessSettings roughness, HeightSettings height, TransparencySettings transparency = null)
        {
            // Without an explicit albedo transformation there is no reference to compare against,
            // so every texture keeps its transformation.
            if (!(albedo is TextureAlbedoSettings textureAlbedoSettings) || !(textureAlbedoSettings.Texture.Transformation is ExplicitTransformation explicitParentTransformation))
            {
                return;
            }

            // Converting to a 3x3 double matrix allows an element-wise comparison in AreEqual.
            var parentTransformation = (dmat3) explicitParentTransformation;

            if (roughness is TextureRoughnessSettings textureRoughnessSettings)
            {
                UpdateTextureTransformation(textureRoughnessSettings.RoughnessTexture, parentTransformation);
            }

            switch (height)
            {
                case BumpHeightSettings bumpHeightSettings:
                    UpdateTextureTransformation(bumpHeightSettings.BumpTexture, parentTransformation);
                    break;
                case NormalHeightSettings normalHeightSettings:
                    UpdateTextureTransformation(normalHeightSettings.NormalTexture, parentTransformation);
                    break;
                case DisplacementHeightSettings displacementHeightSettings:
                    UpdateTextureTransformation(displacementHeightSettings.DisplacementTexture, parentTransformation);
                    break;
                case UnspecifiedHeightSettings unspecifiedHeightSettings:
                    UpdateTextureTransformation(unspecifiedHeightSettings.Texture, parentTransformation);
                    break;
            }

            switch (transparency)
            {
                case MaskTextureTransparencySettings maskTransparencySettings:
                    UpdateTextureTransformation(maskTransparencySettings.MaskTexture, parentTransformation);
                    break;
                case TransparencyTextureTransparencySettings transparencyTransparencySettings:
                    UpdateTextureTransformation(transparencyTransparencySettings.TransparencyTexture, parentTransformation);
                    break;
            }
        }

        /// <summary>
        /// Textures with a non-explicit transformation, or one that differs from the parent, are
        /// left as they are.
        /// </summary>
        public static void UpdateTextureTransformation(Texture texture, dmat3 parentTransformation)
        {
            if (texture.Transformation is ExplicitTransformation explicitTransformation && AreEqual((dmat3) explicitTransformation, parentTransformation))
            {
                texture.Transformation = new ImplicitTransformation();
            }
        }

        /// <summary>
        /// Compares all entries of both matrices with an absolute tolerance of 0.001. For example,
        /// 1.0 against 1.0005 counts as equal, while 1.0 against 1.002 does not.
        /// </summary>
        private static bool AreEqual(dmat3 mat1, dmat3 mat2)
        {
            var values1 = mat1.Values1D;
            var values2 = mat2.Values1D;
            for (int i = 0; i < values1.Length; i++)
            {
                if (Math.Abs(values1[i] - values2[i]) > 0.001)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
