using Eltador.AssetEditing.Gltf;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Materials;
using System;
using System.Linq;

namespace Eltador.ContentTooling.Common.IO
{
    /// <summary>
    /// Extension methods that convert materials both ways between the exchangeable format and the
    /// glTF model, along with their enums, textures, grass and water settings.
    /// </summary>
    public static class MaterialConverter
    {
        /// <summary>
        /// The exchangeable opacity is stored as the alpha of the albedo color, so a diffuse color
        /// {0.2, 0.4, 0.6} with opacity 0.5 becomes {0.2, 0.4, 0.6, 0.5}. Grass and water blocks
        /// stay null when the source has none.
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
        /// Opacity is read from the glTF material's Opacity property, not from the albedo alpha
        /// written by ToGltf. Colors lose their fourth component, so {0.2, 0.4, 0.6, 0.5} becomes
        /// {0.2, 0.4, 0.6}.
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
                BumpMapType = ((BumpMapType)gltfMaterial.BumpMapType).MapBumpMapKind(),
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
                case ExchangeableMaterialType.Default:
                    return EltadorMaterialType.Default;
                case ExchangeableMaterialType.Glass:
                    return EltadorMaterialType.Glass;
                case ExchangeableMaterialType.Transparent:
                    return EltadorMaterialType.Transparent;
                case ExchangeableMaterialType.Light:
                    return EltadorMaterialType.Light;
                default:
                    return default(EltadorMaterialType);
            }
        }

        /// <summary>Maps Eltador material type to exchangeable one.</summary>
        public static ExchangeableMaterialType MapEltadorMaterialType(this EltadorMaterialType type)
        {
            switch (type)
            {
                case EltadorMaterialType.Default:
                // Decal has no exchangeable counterpart, so it is exported as Default and comes
                // back as Default on re-import.
                case EltadorMaterialType.Decal:
                    return ExchangeableMaterialType.Default;
                case EltadorMaterialType.Glass:
                    return ExchangeableMaterialType.Glass;
                case EltadorMaterialType.Transparent:
                    return ExchangeableMaterialType.Transparent;
                case EltadorMaterialType.Light:
                    return ExchangeableMaterialType.Light;
                default:
                    return default(ExchangeableMaterialType);
            }
        }

        /// <summary>
        /// The default label sits next to Texture, so an unlisted value is written as 0.
        /// </summary>
        private static int MapExchangeableGrassTextureType(this ExchangeableGrassTextureType type)
        {
            switch (type)
            {
                default:
                case ExchangeableGrassTextureType.Texture:
                    return 0;
                case ExchangeableGrassTextureType.Pattern:
                    return 1;
            }
        }

        /// <summary>
        /// Any int other than 1 reads back as Texture. This keeps out-of-range stored values from
        /// failing the import.
        /// </summary>
        private static ExchangeableGrassTextureType MapBackToExchangeableGrassTextureType(this int type)
        {
            switch (type)
            {
                default:
                case 0:
                    return ExchangeableGrassTextureType.Texture;
                case 1:
                    return ExchangeableGrassTextureType.Pattern;
            }
        }

        /// <summary>
        /// Unlisted bump types become Unknown instead of raising an error.
        /// </summary>
        public static ExchangeableBumpMapKind MapBumpMapKind(this BumpMapType type)
        {
            switch (type)
            {
                case BumpMapType.Computed:
                    return ExchangeableBumpMapKind.Computed;
                case BumpMapType.Normals:
                    return ExchangeableBumpMapKind.Normals;
                case BumpMapType.TBN:
                    return ExchangeableBumpMapKind.TBN;
                default:
                    return ExchangeableBumpMapKind.Unknown;
            }
        }

        public static BumpMapType MapExchangeableBumpMapType(this ExchangeableBumpMapKind type)
        {
            switch (type)
            {
                case ExchangeableBumpMapKind.Computed:
                    return BumpMapType.Computed;
                case ExchangeableBumpMapKind.Normals:
                    return BumpMapType.Normals;
                case ExchangeableBumpMapKind.TBN:
                    return BumpMapType.TBN;
                default:
                    return BumpMapType.Unknown;
            }
        }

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

            return new GltfMaterialTexture(exchangeableMaterialTexture.File)
            {
                Transformation = exchangeableMaterialTexture.Transformation ?? GlmSharp.mat3.Identity.ToArray(),
                IsInverted = exchangeableMaterialTexture.IsInverted,
                Brightness = exchangeableMaterialTexture.Brightness
            };
        }

        /// <summary>
        /// Pads a color to RGBA with the given alpha. A null or short input becomes black at that
        /// alpha instead of null, so albedo always has a value.
        /// </summary>
        internal static float[] AutocompleteColor(this float[] color, float alpha)
        {
            if (color == null || color.Length < 3)
                return new[] { 0f, 0f, 0f, alpha };
            return new[] { color[0], color[1], color[2], alpha };
        }

        /// <summary>
        /// Unlike the alpha overload, a null or short input returns null here. A valid RGB input
        /// gets alpha 1, so {1, 0, 0} becomes {1, 0, 0, 1}.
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
        /// Keeps only the first three components. Inputs shorter than three yield null rather than
        /// a partial color.
        /// </summary>
        internal static float[] DropAlpha(this float[] color)
        {
            if (color == null || color.Length < 3)
                return null;

            return color.Take(3).ToArray();
        }
    }
}
