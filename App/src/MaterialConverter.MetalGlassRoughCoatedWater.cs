/*
 * Converts a Revit appearance asset into renderer material settings, with one converter for each
 * kind of asset: metal, a standard kind, glass, rough, coated and water. Each converter writes
 * default values into the material passed by ref. It then reads optional asset properties through
 * the asset indexer, using keys from EmbeddedStrings. Level and blend enums are mapped to numbers
 * by small switch helpers that return null, so each caller supplies its own fallback. Every
 * converter except water ends with ApplyTintColor, while water fills a WaterParams preset instead
 * and marks the material with type 2.
 */
using Autodesk.Revit.DB;
using Eltador.RendererApi;
using GlmSharp;

namespace App
{
    public partial class MaterialConverter
    {
        /// <summary>
        /// Metal is fully metallic with zero roughness, and only its diffuse color is read from the
        /// asset.
        /// </summary>
        private void ApplyMetalMaterial(Document document, AppearanceAsset asset, ref MaterialParameter material, ref TextureParams textureParams)
        {
            // set up default values
            material.metallic = 1.0f;
            material.roughness = 0;

            TryReadColor(((ElementAccessor)asset)[EmbeddedStrings.GetString(19935)], ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);

            // Runs after the colors have been written, as in the other non-water converters.
            ApplyTintColor(asset, ref material);
        }

        /// <summary>
        /// The 0.3 roughness default is always replaced once the roughness level is read further
        /// down, because that assignment is unconditional.
        /// </summary>
        private void ApplyStandardMaterial2(Document document, AppearanceAsset asset, ref MaterialParameter material, ref TextureParams textureParams)
        {
            // set up default values
            material.roughness = 0.3f;

            // One blend mode drives both opacity and specular. For example, Transparent gives
            // opacity 0.15 and specular 0.5, while a missing value gives 1.0 and 0.1.
            BlendMode? blendMode = ReadOptional<BlendMode>(((ElementAccessor)asset)[EmbeddedStrings.GetString(19968)]);
            material.opacity = ToOpacity(blendMode) ?? 1.0f;
            material.specular = ToSpecular(blendMode) ?? 0.1f;

            // The same node is read twice, once as a plain color and once as a texture slot.
            AssetNode colorNode = ((ElementAccessor)asset)[EmbeddedStrings.GetString(20003)];
            TryReadColor(colorNode, ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);
            // imageFade is set only when a diffuse texture is actually bound.
            if (TryApplyTextureSlot(document, colorNode, ref textureParams.DiffuseTexture))
            {
                material.imageFade = 1.0f;
            }

            RoughnessLevel? roughnessLevel = ReadOptional<RoughnessLevel>(((ElementAccessor)asset)[EmbeddedStrings.GetString(20040)]);
            // Polished maps to 0.7. A missing or unmapped level falls back to 0.9.
            material.roughness = ToRoughness(roughnessLevel) ?? 0.9f;

            // When this flag is set, the bump amount is read whether or not the texture binds.
            if (ReadBool(((ElementAccessor)asset)[EmbeddedStrings.GetString(20089)]) ?? false)
            {
                TryApplyTextureSlot(document, ((ElementAccessor)asset)[EmbeddedStrings.GetString(20124)], ref textureParams.BumpTexture);
                material.bumpAmount = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(20167)]) ?? 0;
            }

            // Uses the same BumpTexture slot, so when both flags are set and this texture binds,
            // it takes over the slot and the amount from the previous block.
            if (ReadBool(((ElementAccessor)asset)[EmbeddedStrings.GetString(20216)]) ?? false)
            {
                if (TryApplyTextureSlot(document, ((ElementAccessor)asset)[EmbeddedStrings.GetString(20257)], ref textureParams.BumpTexture))
                {
                    material.bumpAmount = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(20306)]) ?? 0f;
                }
            }

            ApplyTintColor(asset, ref material);
        }

        /// <summary>
        /// Maps RoughnessLevel to roughness: Smooth 0.1, Polished 0.7, Satin 0.9, and null for
        /// anything else.
        /// </summary>
        private static float? ToRoughness(RoughnessLevel? roughnessLevel)
        {
            switch (roughnessLevel)
            {
                case RoughnessLevel.Smooth:
                    return 0.1f;
                case RoughnessLevel.Polished:
                    return 0.7f;
                case RoughnessLevel.Satin:
                    return 0.9f;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Opaque and Vinyl are fully opaque and Transparent is 0.15. Other modes return null.
        /// </summary>
        private static float? ToOpacity(BlendMode? blendMode)
        {
            switch (blendMode)
            {
                case BlendMode.Opaque:
                    return 1.0f;
                case BlendMode.Transparent:
                    return 0.15f;
                case BlendMode.Vinyl:
                    return 1.0f;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Opaque is not listed here, so it yields null and the caller's fallback of 0.1 applies.
        /// </summary>
        private static float? ToSpecular(BlendMode? blendMode)
        {
            switch (blendMode)
            {
                case BlendMode.Solid:
                case BlendMode.Transparent:
                    return 0.5f;
                case BlendMode.Vinyl:
                    return 0.1f;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Glass starts as solid, fully metallic and fully transparent. Its zero roughness is
        /// replaced by the value read below.
        /// </summary>
        private void ApplyGlassMaterial3(Document document, AppearanceAsset asset, ref MaterialParameter material, ref TextureParams textureParams)
        {
            // set up default values
            material.isSolidGlass = true;
            material.metallic = 1.0f;
            material.roughness = 0;
            material.opacity = 0;

            // A missing category falls back to the enum value 0. Only the None category reads its
            // tint straight from the asset.
            AssetCategory category = (AssetCategory)(ReadOptional<AssetCategory>(((ElementAccessor)asset)[EmbeddedStrings.GetString(20361)]) ?? 0);
            if (category == AssetCategory.None)
            {
                TryReadColor(((ElementAccessor)asset)[EmbeddedStrings.GetString(20410)], ref material.tintColorR, ref material.tintColorG, ref material.tintColorB);
            }
            else
            {
                // A category with no preset tint gets white (all ones). The vector's x, y and z
                // feed R, G and B.
                vec3 tint = GetTintColor(category) ?? vec3.Ones;
                material.tintColorR = tint.x;
                material.tintColorG = tint.y;
                material.tintColorB = tint.z;
            }

            material.specular = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(20485)]) ?? 0.5f;
            material.refraction = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(20530)]) ?? 1.0f;
            // A missing roughness gives 1.0, not the zero default set above.
            material.roughness = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(20569)]) ?? 1.0f;

            // Only the Texture mode binds a bump map, but every mode other than None reads a bump
            // amount.
            FilterMode? bumpMode = ReadOptional<FilterMode>(((ElementAccessor)asset)[EmbeddedStrings.GetString(20612)]);
            FilterMode bumpType = bumpMode ?? FilterMode.None;
            if (bumpType == FilterMode.Texture)
            {
                TryApplyTextureSlot(document, ((ElementAccessor)asset)[EmbeddedStrings.GetString(20657)], ref textureParams.BumpTexture);
            }

            if (bumpType != FilterMode.None)
            {
                material.bumpAmount = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(20696)]) ?? 0f;
            }

            ApplyTintColor(asset, ref material);
        }

        /// <summary>
        /// The 0.9 roughness default is always replaced by the finish mapping, which falls back to
        /// 1.0. The 0.4 specular is kept.
        /// </summary>
        private void ApplyRoughMaterial(Document document, AppearanceAsset asset, ref MaterialParameter material, ref TextureParams textureParams)
        {
            // set up default values
            material.roughness = 0.9f;
            material.specular = 0.4f;

            if (TryApplyTextureSlot(document, ((ElementAccessor)asset)[EmbeddedStrings.GetString(20741)], ref textureParams.DiffuseTexture))
            {
                material.imageFade = 1.0f;
            }

            FinishLevel? finishLevel = ReadOptional<FinishLevel>(((ElementAccessor)asset)[EmbeddedStrings.GetString(20764)]);
            // The FinishLevel overload is chosen by the argument type. For example, Satin gives
            // 0.8.
            material.roughness = ToRoughness(finishLevel) ?? 1.0f;

            BumpMode? bumpMode = ReadOptional<BumpMode>(((ElementAccessor)asset)[EmbeddedStrings.GetString(20799)]);
            BumpMode bumpType = bumpMode ?? BumpMode.None;
            if (bumpType == BumpMode.Texture)
            {
                TryApplyTextureSlot(document, ((ElementAccessor)asset)[EmbeddedStrings.GetString(20820)], ref textureParams.BumpTexture);
            }

            // Non-texture bump modes get an amount without a texture being bound.
            if (bumpType != BumpMode.None)
            {
                material.bumpAmount = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(20849)]) ?? 0f;
            }

            // A second bump source behaves as in the standard converter: it overrides the amount
            // only when its texture binds.
            if (ReadBool(((ElementAccessor)asset)[EmbeddedStrings.GetString(20884)]) ?? false)
            {
                if (TryApplyTextureSlot(document, ((ElementAccessor)asset)[EmbeddedStrings.GetString(20911)], ref textureParams.BumpTexture))
                {
                    material.bumpAmount = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(20946)]) ?? 0f;
                }
            }

            ApplyTintColor(asset, ref material);
        }

        /// <summary>
        /// Runs from 0 for Smooth to 1 for Matte, so Smooth here is smoother than Smooth in the
        /// RoughnessLevel mapping (0.1).
        /// </summary>
        private static float? ToRoughness(FinishLevel? finishLevel)
        {
            switch (finishLevel)
            {
                case FinishLevel.Smooth:
                    return 0.0f;
                case FinishLevel.Polished:
                    return 0.3f;
                case FinishLevel.Satin:
                    return 0.8f;
                case FinishLevel.Matte:
                    return 1.0f;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Coated sets a 0.7 roughness and the diffuse color before tinting.
        /// </summary>
        private void ApplyCoatedMaterial(Document document, AppearanceAsset asset, ref MaterialParameter material, ref TextureParams textureParams)
        {
            // set up default values
            material.roughness = 0.7f;

            TryReadColor(((ElementAccessor)asset)[EmbeddedStrings.GetString(20987)], ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);

            ReflectionMode2? reflectionMode = ReadOptional<ReflectionMode2>(((ElementAccessor)asset)[EmbeddedStrings.GetString(21018)]);
            BumpSource2? bumpSource = ReadOptional<BumpSource2>(((ElementAccessor)asset)[EmbeddedStrings.GetString(21051)]);

            ApplyTintColor(asset, ref material);
        }

        /// <summary>
        /// Water leaves the ordinary material fields alone and builds a WaterParams from a preset
        /// chosen by tint tier.
        /// </summary>
        private void ApplyWaterMaterial(Document document, AppearanceAsset asset, ref MaterialParameter material, ref TextureParams textureParams)
        {
            WaterParams water;
            // A missing tier falls back to the enum value 1.
            TintTier tier = (TintTier)((int?)ReadOptional<TintTier>(((ElementAccessor)asset)[EmbeddedStrings.GetString(21094)]) ?? 1);
            switch (tier)
            {
                case TintTier.Light:
                    water = WaterParams.cea8ba62379d7e2fd7ddeead6baa09548;
                    break;
                case TintTier.Tinted:
                // Tinted and Deep share one preset. Any unlisted tier gets the third preset.
                case TintTier.Deep:
                    water = WaterParams.c9a7cbf8e714ceaed1e53f555239875d4;
                    break;
                default:
                    water = WaterParams.caf84ffdb772b40160eee79d23438bc90;
                    break;
            }

            // The resolved color is written first, and ApplyFallbackColor then works on the same
            // water color fields.
            ResolveColor(asset, ref water.WaterColorR, ref water.WaterColorG, ref water.WaterColorB);
            ApplyFallbackColor(asset, ref water.WaterColorR, ref water.WaterColorG, ref water.WaterColorB);

            // Every tier except Tinted reads the wave value.
            if (tier != TintTier.Tinted)
            {
                float? waveValue = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(21115)]);
                if (waveValue.HasValue)
                {
                    float wave = waveValue.Value;
                    // Example: a wave value of 2 gives a height of 0.4 and caustics of 0.15 + 0.32
                    // = 0.47. A value of 5 gives 1.0 and 0.95.
                    water.WaveHeight = wave / 5.0f;
                    water.CausticsIntensity = 0.15f + 0.8f * water.WaveHeight;
                }
            }

            // Type 2 marks the material as water. The other converters shown here do not set
            // materialType.
            material.materialType = 2;
            material.waterParams = water;
        }
    }
}
