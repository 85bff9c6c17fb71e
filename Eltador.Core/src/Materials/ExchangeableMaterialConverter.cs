/*
 * Converts an ExportedMaterial (a MaterialParameter plus a TextureParams set of texture slots)
 * into an ExchangeableMaterial. Scalar fields are copied directly, and each colour's separate R, G
 * and B fields become a three-element float array. Enum-like values go through the mapping helpers
 * below, and each texture slot goes through ToImportedTexture. The other part of this partial
 * class does the reverse, with mappers that pair up with these. Unrecognised values fall back to a
 * default on both sides instead of throwing.
 */
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Materials.Textures;
using Eltador.RendererApi;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.Materials
{
    public static partial class ExchangeableMaterialConverter
    {
        /// <summary>
        /// Extension method; the result's Name comes from materialName, not from exportedMaterial.
        /// The grass and water blocks are always created, even for material types that don't use
        /// them, so they are never null in the result; texture slots, by contrast, can come back
        /// null.
        /// </summary>
        public static ExchangeableMaterial ConvertToExchangeableMaterial(this ExportedMaterial exportedMaterial,
            string materialName)
        {
            var exportedMaterialParameter = exportedMaterial.Material;
            var exportedMaterialTexture = exportedMaterial.Texture;

            // Colours become (R, G, B) arrays and the wind direction an (X, Y) array, the exact
            // lengths ConvertToExportedMaterial checks for on the way back; the grass texture type
            // is cast to GrassTextureType before mapping, matching the reverse cast to
            // TEXTURE_TYPE.
            return new ExchangeableMaterial
            {
                Name = materialName,

                // Type
                Type = MapMaterialType(exportedMaterialParameter.materialType),
                DoubleSided = exportedMaterialParameter.doubleSided,
                DiffuseColor = new float[]
                {
                    exportedMaterialParameter.diffuseColorR,
                    exportedMaterialParameter.diffuseColorG,
                    exportedMaterialParameter.diffuseColorB
                },
                DiffuseTexture = ToImportedTexture(exportedMaterialTexture.DiffuseTexture),
                ImageFade = exportedMaterialParameter.imageFade,
                Opacity = exportedMaterialParameter.opacity,
                MaskTexture = ToImportedTexture(exportedMaterialTexture.MaskTexture),
                TintColor = new float[]
                {
                    exportedMaterialParameter.tintColorR,
                    exportedMaterialParameter.tintColorG,
                    exportedMaterialParameter.tintColorB
                },
                IsSolidGlass = exportedMaterialParameter.isSolidGlass,
                EmissiveColor = new float[]
                {
                    exportedMaterialParameter.emissiveColorR,
                    exportedMaterialParameter.emissiveColorG,
                    exportedMaterialParameter.emissiveColorB
                },
                EmissiveStrength = exportedMaterialParameter.emissiveStrength,
                BumpTexture = ToImportedTexture(exportedMaterialTexture.BumpTexture),
                BumpAmount = exportedMaterialParameter.bumpAmount,
                BumpMapType = MapBumpMapKind(exportedMaterialParameter.bumpMapKind),
                Roughness = exportedMaterialParameter.roughness,
                RoughnessTexture = ToImportedTexture(exportedMaterialTexture.RoughnessTexture),
                Metallic = exportedMaterialParameter.metallic,
                Specular = exportedMaterialParameter.specular,
                Refraction = exportedMaterialParameter.refraction,

                GrassParameters = new ExchangeableGrassParameters
                {
                    GrassTextureType = MapGrassTextureTypeType((GrassTextureType)exportedMaterialParameter.grassParams.textureType),
                    GrassHeight = exportedMaterialParameter.grassParams.Height,
                    GrassHeightVariation = exportedMaterialParameter.grassParams.HeightVariation
                },
                WaterParameters = new ExchangeableWaterParameters
                {
                    WaterColor = new float[]
                    {
                        exportedMaterialParameter.waterParams.WaterColorR,
                        exportedMaterialParameter.waterParams.WaterColorG,
                        exportedMaterialParameter.waterParams.WaterColorB
                    },
                    WindDirection = new float[]
                    {
                        exportedMaterialParameter.waterParams.WindDirectionX,
                        exportedMaterialParameter.waterParams.WindDirectionY
                    },
                    OverrideWindSettings = exportedMaterialParameter.waterParams.OverrideWindDirection,
                    WaveHeight = exportedMaterialParameter.waterParams.WaveHeight,
                    WaveScale = exportedMaterialParameter.waterParams.WaveScale,
                    CausticsIntensity = exportedMaterialParameter.waterParams.CausticsIntensity
                }
            };
        }


        #region Mapping helper functions

        static ExchangeableMaterialType MapMaterialType(ulong materialType)
        {
            // materialType arrives as a ulong and is narrowed to int before the enum cast; any
            // value other than the four listed kinds, DEFAULT included, maps to
            // ExchangeableMaterialType.DEFAULT.
            return (MaterialType)(int)materialType switch
            {
                MaterialType.WATER => ExchangeableMaterialType.WATER,
                MaterialType.GRASS => ExchangeableMaterialType.GRASS,
                MaterialType.FOLIAGE => ExchangeableMaterialType.FOLIAGE,
                MaterialType.CLEARCOAT => ExchangeableMaterialType.CLEARCOAT,

                _ => ExchangeableMaterialType.DEFAULT,
            };
        }

        static ExchangeableBumpMapKind MapBumpMapKind(BumpMapKind bumpMapKind)
        {
            // Unknown kinds land on HEIGHT_MAP, the same target as BUMP, so the reverse mapper
            // turns them into BUMP.
            return bumpMapKind switch
            {
                BumpMapKind.NORMAL => ExchangeableBumpMapKind.NORMAL_MAP,
                BumpMapKind.BUMP => ExchangeableBumpMapKind.HEIGHT_MAP,
                BumpMapKind.DISPLACEMENT => ExchangeableBumpMapKind.DISPLACEMENT_MAP,
                _ => ExchangeableBumpMapKind.HEIGHT_MAP,
            };
        }

        static ExchangeableGrassTextureType MapGrassTextureTypeType(GrassTextureType grassTextureType)
        {
            // Only CARPET is kept apart; every other texture type is reported as GRASS.
            return grassTextureType switch
            {
                GrassTextureType.CARPET => ExchangeableGrassTextureType.CARPET,
                _ => ExchangeableGrassTextureType.GRASS,
            };
        }

        /// <summary>
        /// A slot whose File is null or empty yields null, which is how an absent texture appears
        /// in the exchange format. The transformation is exported as a flat float array only when
        /// it differs from the UnsetTextureTransformation sentinel, otherwise as null; the reverse
        /// converter accepts exactly nine values and treats anything else as unset.
        /// </summary>
        internal static ExchangeableMaterialTexture ToImportedTexture(TextureSlotParams exportTexture)
        {
            if (string.IsNullOrEmpty(exportTexture.File))
                return null;

            return new ExchangeableMaterialTexture
            {
                File = exportTexture.File,
                Transformation = exportTexture.Transformation != TextureTransformationHelper.UnsetTextureTransformation
                    ? ((IEnumerable<float>)exportTexture.Transformation).ToArray()
                    : null,
                Brightness = exportTexture.Brightness,
                IsInverted = exportTexture.IsInverted
            };
        }


        #endregion


    }
}
