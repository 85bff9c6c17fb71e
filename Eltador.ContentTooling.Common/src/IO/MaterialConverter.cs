/*
 * Converts materials in both directions between the exchangeable file format and the glTF material
 * model, as extension methods. ToGltf and ToExchangeableMaterial copy scalar fields directly and
 * hand enums, colors, textures and grass or water parameters to the helpers below, most of which
 * return null for null input. Enums cross as ints through the Eltador material type and bump
 * kinds. Colors gain an alpha component on the way to glTF and lose it on the way back. Unknown
 * values fall back to defaults instead of throwing, so a round trip can change a material's type
 * or bump kind.
 */
using Eltador.AssetEditing.Gltf;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Materials;
using Eltador.RendererApi;
using System;
using System.Linq;

namespace Eltador.ContentTooling.Common.IO
{
    public static class MaterialConverter
    {
        /// <summary>
        /// Opacity has no glTF field of its own here; it becomes the alpha of AlbedoColor, so
        /// diffuse {0.8, 0.2, 0.2} with opacity 0.5 yields {0.8, 0.2, 0.2, 0.5}. Tint gets alpha 1,
        /// while the emissive color is copied as it is.
        /// </summary>
        public static GltfMaterial ToGltf(this ExchangeableMaterial exchangeableMaterial)
        {
            return new GltfMaterial
            {
                Name = exchangeableMaterial.Name,
                Type = (int)exchangeableMaterial.Type.MapExchangeableMaterialType(),
                DoubleSided = exchangeableMaterial.DoubleSided,

                AlbedoColor = exchangeableMaterial.DiffuseColor.AutocompleteColor(exchangeableMaterial.Opacity),
                AlbedoTexture = exchangeableMaterial.DiffuseTexture.ToGltf(),

                ImageFade = exchangeableMaterial.ImageFade,
                MaskTexture = exchangeableMaterial.MaskTexture.ToGltf(),

                TintColor = exchangeableMaterial.TintColor.AutocompleteColor(),
                IsSolidGlass = exchangeableMaterial.IsSolidGlass,

                EmissiveColor = exchangeableMaterial.EmissiveColor,
                EmissiveStrength = exchangeableMaterial.EmissiveStrength,

                BumpTexture = exchangeableMaterial.BumpTexture.ToGltf(),
                BumpMapType = (int)exchangeableMaterial.BumpMapType.MapExchangeableBumpMapType(),
                BumpAmount = exchangeableMaterial.BumpAmount,

                Roughness = exchangeableMaterial.Roughness,
                RoughnessTexture = exchangeableMaterial.RoughnessTexture.ToGltf(),

                Metallic = exchangeableMaterial.Metallic,
                Specular = exchangeableMaterial.Specular,
                RefractiveIndex = exchangeableMaterial.Refraction,

                GrassParams = exchangeableMaterial.GrassParameters?.ToGltf(),
                WaterParams = exchangeableMaterial.WaterParameters?.ToGltf()
            };
        }

        /// <summary>
        /// Reverses ToGltf: colors are cut back to three components, and Opacity is read from its
        /// own glTF property rather than from the albedo alpha.
        /// </summary>
        public static ExchangeableMaterial ToExchangeableMaterial(this GltfMaterial gltfMaterial)
        {
            return new ExchangeableMaterial
            {
                Name = gltfMaterial.Name,
                Type = ((EltadorMaterialType)gltfMaterial.Type).MapEltadorMaterialType(),
                DoubleSided = gltfMaterial.DoubleSided,

                DiffuseColor = gltfMaterial.AlbedoColor.DropAlpha(),
                DiffuseTexture = gltfMaterial.AlbedoTexture.FromGltf(),

                ImageFade = gltfMaterial.ImageFade,
                Opacity = gltfMaterial.Opacity,
                MaskTexture = gltfMaterial.MaskTexture.FromGltf(),

                TintColor = gltfMaterial.TintColor.DropAlpha(),
                IsSolidGlass = gltfMaterial.IsSolidGlass,

                EmissiveColor = gltfMaterial.EmissiveColor.DropAlpha(),
                EmissiveStrength = gltfMaterial.EmissiveStrength,

                BumpTexture = gltfMaterial.BumpTexture.FromGltf(),
                BumpMapType = ((BumpMapKind)gltfMaterial.BumpMapType).MapBumpMapKind(),
                BumpAmount = gltfMaterial.BumpAmount,

                Roughness = gltfMaterial.Roughness,
                RoughnessTexture = gltfMaterial.RoughnessTexture.FromGltf(),

                Metallic = gltfMaterial.Metallic,
                Specular = gltfMaterial.Specular,
                Refraction = gltfMaterial.RefractiveIndex,

                GrassParameters = gltfMaterial.GrassParams.FromGltf(),
                WaterParameters = gltfMaterial.WaterParams.FromGltf()
            };
        }
        /// <summary>Maps exchangeable material type to Eltador one.</summary>
        public static EltadorMaterialType MapExchangeableMaterialType(this ExchangeableMaterialType type)
        {
            // Any exchangeable type without a case falls back to the default Eltador type rather
            // than throwing.
            switch (type)
            {
                // Each listed exchangeable type maps to the Eltador member of the same name.
                case ExchangeableMaterialType.DEFAULT:
                    return EltadorMaterialType.DEFAULT;
                case ExchangeableMaterialType.FOLIAGE:
                    return EltadorMaterialType.FOLIAGE;
                case ExchangeableMaterialType.GRASS:
                    return EltadorMaterialType.GRASS;
                case ExchangeableMaterialType.WATER:
                    return EltadorMaterialType.WATER;
                case ExchangeableMaterialType.CLEARCOAT:
                    return EltadorMaterialType.CLEARCOAT;
                default:
                    return default(EltadorMaterialType);
            }
        }

        /// <summary>Maps Eltador material type to exchangeable one.</summary>
        public static ExchangeableMaterialType MapEltadorMaterialType(this EltadorMaterialType type)
        {
            // This switch has one Eltador-only case that the forward mapping lacks, so the two
            // mappings are not exact inverses.
            switch (type)
            {
                case EltadorMaterialType.DEFAULT:
                // Self-illuminated has no exchangeable counterpart, so it is exported as DEFAULT and
                // comes back as DEFAULT on re-import.
                case EltadorMaterialType.SELF_ILLUMINATED:
                    return ExchangeableMaterialType.DEFAULT;
                case EltadorMaterialType.FOLIAGE:
                    return ExchangeableMaterialType.FOLIAGE;
                case EltadorMaterialType.GRASS:
                    return ExchangeableMaterialType.GRASS;
                case EltadorMaterialType.WATER:
                    return ExchangeableMaterialType.WATER;
                case EltadorMaterialType.CLEARCOAT:
                    return ExchangeableMaterialType.CLEARCOAT;
                default:
                    return default(ExchangeableMaterialType);
            }
        }

        /// <summary>
        /// The default label sits next to GRASS, so an unlisted value is written as 0.
        /// </summary>
        private static int MapExchangeableGrassTextureType(this ExchangeableGrassTextureType type)
        {
            // CARPET is written as 1, the one value MapBackToExchangeableGrassTextureType turns
            // back into CARPET, so both settings survive a round trip.
            switch (type)
            {
                default:
                case ExchangeableGrassTextureType.GRASS:
                    return 0;
                case ExchangeableGrassTextureType.CARPET:
                    return 1;
            }
        }

        /// <summary>
        /// Any int other than 1 reads back as GRASS. This keeps out-of-range stored values from
        /// failing the import.
        /// </summary>
        private static ExchangeableGrassTextureType MapBackToExchangeableGrassTextureType(this int type)
        {
            switch (type)
            {
                default:
                case 0:
                    return ExchangeableGrassTextureType.GRASS;
                case 1:
                    return ExchangeableGrassTextureType.CARPET;
            }
        }

        /// <summary>
        /// Unlisted bump types become UNDEFINED instead of raising an error.
        /// </summary>
        public static ExchangeableBumpMapKind MapBumpMapKind(this BumpMapKind type)
        {
            // BUMP pairs with HEIGHT_MAP, and both directions use the same three pairs, so those
            // kinds round-trip; any other kind, UNDEFINED included, ends up UNDEFINED.
            switch (type)
            {
                case BumpMapKind.BUMP:
                    return ExchangeableBumpMapKind.HEIGHT_MAP;
                case BumpMapKind.NORMAL:
                    return ExchangeableBumpMapKind.NORMAL_MAP;
                case BumpMapKind.DISPLACEMENT:
                    return ExchangeableBumpMapKind.DISPLACEMENT_MAP;
                default:
                    return ExchangeableBumpMapKind.UNDEFINED;
            }
        }

        /// <summary>
        /// Inverse of MapBumpMapKind; an unlisted exchangeable kind becomes BumpMapKind.UNDEFINED,
        /// which MapBumpMapKind in turn sends to ExchangeableBumpMapKind.UNDEFINED.
        /// </summary>
        public static BumpMapKind MapExchangeableBumpMapType(this ExchangeableBumpMapKind type)
        {
            switch (type)
            {
                case ExchangeableBumpMapKind.HEIGHT_MAP:
                    return BumpMapKind.BUMP;
                case ExchangeableBumpMapKind.NORMAL_MAP:
                    return BumpMapKind.NORMAL;
                case ExchangeableBumpMapKind.DISPLACEMENT_MAP:
                    return BumpMapKind.DISPLACEMENT;
                default:
                    return BumpMapKind.UNDEFINED;
            }
        }

        /// <summary>
        /// Being an extension method, this can be called on a null receiver; null in gives null
        /// out.
        /// </summary>
        internal static GltfGrassParams ToGltf(this ExchangeableGrassParameters exchangeableGrassParameters)
        {
            if (exchangeableGrassParameters == null)
                return null;

            return new GltfGrassParams
            {
                GrassTextureType = exchangeableGrassParameters.GrassTextureType.MapExchangeableGrassTextureType(),
                GrassHeight = exchangeableGrassParameters.GrassHeight,
                GrassHeightVariation = exchangeableGrassParameters.GrassHeightVariation
            };
        }

        internal static GltfWaterParams ToGltf(this ExchangeableWaterParameters exchangeableWaterParameters)
        {
            if (exchangeableWaterParameters == null)
                return null;

            return new GltfWaterParams
            {
                WaterColor = exchangeableWaterParameters.WaterColor.AutocompleteColor(),
                CausticsIntensity = exchangeableWaterParameters.CausticsIntensity,
                OverrideWindSettings = exchangeableWaterParameters.OverrideWindSettings,
                WindDirection = exchangeableWaterParameters.WindDirection ?? new float[2],
                WaveHeight = exchangeableWaterParameters.WaveHeight,
                WaveScale = exchangeableWaterParameters.WaveScale,
            };
        }

        internal static GltfMaterialTexture ToGltf(this ExchangeableMaterialTexture exchangeableMaterialTexture)
        {
            if (exchangeableMaterialTexture == null)
                return null;

            // The file name goes to the constructor; FromGltf reads it back from Filename.
            return new GltfMaterialTexture(exchangeableMaterialTexture.File)
            {
                Transformation = exchangeableMaterialTexture.Transformation ?? GlmSharp.mat3.Identity.ToArray(),
                IsInverted = exchangeableMaterialTexture.IsInverted,
                Brightness = exchangeableMaterialTexture.Brightness
            };
        }

        /// <summary>
        /// Builds a four-component RGBA array from an RGB array and a separate alpha, used for
        /// albedo with the material's opacity.
        /// </summary>
        internal static float[] AutocompleteColor(this float[] color, float alpha)
        {
            // Fewer than three components counts as missing: {0.5, 0.5} with alpha 0.8 gives {0,
            // 0, 0, 0.8}.
            if (color == null || color.Length < 3)
                return new[] { 0f, 0f, 0f, alpha };
            // Components past the third are dropped, so an RGBA input has its own alpha replaced
            // by the given one.
            return new[] { color[0], color[1], color[2], alpha };
        }

        /// <summary>
        /// Used where no separate alpha exists; alpha is fixed at 1, and a missing color stays null
        /// instead of turning black.
        /// </summary>
        internal static float[] AutocompleteColor(this float[] color)
        {
            if (color == null || color.Length < 3)
            {
                return null;
            }
            return new[] { color[0], color[1], color[2], 1f };
        }

        internal static ExchangeableGrassParameters FromGltf(this GltfGrassParams gltf)
        {
            if (gltf == null)
                return null;

            return new ExchangeableGrassParameters
            {
                GrassTextureType = gltf.GrassTextureType.MapBackToExchangeableGrassTextureType(),
                GrassHeight = gltf.GrassHeight,
                GrassHeightVariation = gltf.GrassHeightVariation
            };
        }

        internal static ExchangeableWaterParameters FromGltf(this GltfWaterParams gltf)
        {
            if (gltf == null)
                return null;

            return new ExchangeableWaterParameters
            {
                WaterColor = gltf.WaterColor.DropAlpha(),
                CausticsIntensity = gltf.CausticsIntensity,
                OverrideWindSettings = gltf.OverrideWindSettings,
                WindDirection = gltf.WindDirection ?? new float[2],
                WaveHeight = gltf.WaveHeight,
                WaveScale = gltf.WaveScale,
            };
        }

        /// <summary>
        /// Reverse of the texture export; the transformation is copied as it is, so a null stays
        /// null here.
        /// </summary>
        internal static ExchangeableMaterialTexture FromGltf(this GltfMaterialTexture gltfMaterialTexture)
        {
            if (gltfMaterialTexture == null)
                return null;

            return new ExchangeableMaterialTexture()
            {
                File = gltfMaterialTexture.Filename,
                Transformation = gltfMaterialTexture.Transformation,
                IsInverted = gltfMaterialTexture.IsInverted,
                Brightness = gltfMaterialTexture.Brightness
            };
        }

        /// <summary>
        /// Keeps the first three components, so {0.2, 0.4, 0.6, 1} becomes {0.2, 0.4, 0.6}; a null
        /// or shorter array returns null, matching the input check of AutocompleteColor.
        /// </summary>
        internal static float[] DropAlpha(this float[] color)
        {
            if (color == null || color.Length < 3)
                return null;

            return color.Take(3).ToArray();
        }
    }
}
