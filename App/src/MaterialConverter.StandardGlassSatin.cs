/*
 * Converts appearance assets into renderer material values and texture slots, with one routine
 * each for standard, glass and satin assets. Each routine looks up asset properties by keys from
 * EmbeddedStrings and writes straight into the caller's MaterialParameter and TextureParams
 * through ref parameters. Missing values fall back to fixed defaults, and the result of
 * TryApplyTextureSlot decides whether a texture or a plain number drives each property. Every
 * routine calls ApplyTintColor last, after all other fields are set.
 */
using System;
using Autodesk.Revit.DB;
using Eltador.RendererApi;
using GlmSharp;

namespace App
{
    public partial class MaterialConverter
    {
        /// <summary>
        /// These thin wrappers forward to AssetValueReader; callers treat a null result as "absent"
        /// and supply a default with ??.
        /// </summary>
        private static bool? ReadBool(AssetNode node)
        {
            return AssetValueReader.ReadBool(node);
        }

        private static float? ReadFloat(AssetNode node)
        {
            return AssetValueReader.ReadFloat(node);
        }

        private static float? ReadFloatAlternate(AssetNode node)
        {
            return AssetValueReader.ReadFloatAlternate(node);
        }

        /// <summary>
        /// Slots are filled in sequence, and several steps overwrite earlier ones, so reordering
        /// them changes which value wins.
        /// </summary>
        private void ApplyStandardMaterial(Document document, AppearanceAsset asset, ref MaterialParameter material, ref TextureParams textures)
        {
            var diffuseNode = ((ElementAccessor)asset)[EmbeddedStrings.GetString(17217)];
            TryReadColor(diffuseNode, ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);
            
            TryApplyTextureSlot(document, diffuseNode, ref textures.DiffuseTexture);

            // When the fade value is absent, 1 is used.
            material.imageFade = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(17248)]) ?? 1;
            
            if (TryApplyTextureSlot(document, ((ElementAccessor)asset)[EmbeddedStrings.GetString(17301)], ref textures.RoughnessTexture))
            {
                // Inverting the texture matches the 1 - value mapping in the else branch, and the
                // scalar roughness is set to 1 so the texture alone drives it.
                textures.RoughnessTexture.IsInverted = !textures.RoughnessTexture.IsInverted;
                material.roughness = 1f;
            }
            else
            {
                // This reads as (1 - value) ?? 1, so 0.3 gives roughness 0.7 and a missing value
                // gives 1.
                material.roughness = 1 - ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(17301)]) ?? 1;
            }

            // Metallic is only ever raised to 1 here, never lowered, so any value set before this
            // call stays when the flag is false or absent.
            if (ReadBool(((ElementAccessor)asset)[EmbeddedStrings.GetString(17338)]) ?? false)
            {
                material.metallic = 1f;
            }

            float? specularValue;
            if ((specularValue = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(17371)])) != null)
            {
                // An exponent of 0.4 lifts low values, so 0.5 becomes about 0.758, while 0 stays 0
                // and 1 stays 1.
                material.specular = (float)System.Math.Pow(specularValue.Value, 0.4);
            }
            float? reflectivity;
            if ((reflectivity = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(17428)])) != null)
            {
                // Specular becomes 0.5 only when both specular and reflectivity were read and both
                // are exactly zero.
                if (specularValue != null && reflectivity.Value.Equals(0) && specularValue.Value.Equals(0))
                {
                    material.specular = 0.5f;
                }
            }

            // Opacity is the complement of the stored value, so 0.25 gives 0.75, and an absent
            // value gives 1.
            material.opacity = 1f - (ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(17487)]) ?? 0);
            if (TryApplyTextureSlot(document, ((ElementAccessor)asset)[EmbeddedStrings.GetString(17487)], ref textures.MaskTexture))
            {
                // The mask texture is inverted for the same reason the scalar is complemented
                // above.
                textures.MaskTexture.IsInverted = !textures.MaskTexture.IsInverted;
            }
            var extraFactor = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(17528)]);
            var slotParams = new TextureSlotParams();
            if (!TryApplyTextureSlot(document, ((ElementAccessor)asset)[EmbeddedStrings.GetString(17591)], ref slotParams))
            {
                ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(17591)]);
            }
            
            material.refraction = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(17668)]) ?? 1;

            // This writes into the same MaskTexture slot as the step above, so a texture found
            // here replaces that one.
            var hasCutout = TryApplyTextureSlot(document, ((ElementAccessor)asset)[EmbeddedStrings.GetString(17717)], ref textures.MaskTexture);
            material.emissiveStrength = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(17762)]) ?? 0;
            // Emission starts as white so that a missing colour still gives a visible result; a
            // texture or colour then replaces it, and a temperature tints it.
            if (material.emissiveStrength > 0)
            {
                material.emissiveColorR = 1f;
                material.emissiveColorG = 1f;
                material.emissiveColorB = 1f;
                // The emissive texture goes into the DiffuseTexture slot, replacing any diffuse
                // texture set earlier.
                if (!TryApplyTextureSlot(document, ((ElementAccessor)asset)[EmbeddedStrings.GetString(17819)], ref textures.DiffuseTexture))
                {
                    TryReadColor(((ElementAccessor)asset)[EmbeddedStrings.GetString(17819)], ref material.emissiveColorR, ref material.emissiveColorG, ref material.emissiveColorB);
                }
                var temperature = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(17878)]);
                if (temperature != null)
                {
                    // The Kelvin colour multiplies whatever emissive colour is already set, so a
                    // white base yields the temperature colour exactly.
                    vec3 temperatureColor = ColorTemperature.KelvinToRgb(temperature.Value);
                    material.emissiveColorR *= temperatureColor.r;
                    material.emissiveColorG *= temperatureColor.g;
                    material.emissiveColorB *= temperatureColor.b;
                }
            }

            if (TryApplyTextureSlot(document, ((ElementAccessor)asset)[EmbeddedStrings.GetString(17951)], ref textures.BumpTexture))
            {
                // The bump amount is only read when a bump texture was applied, and it defaults to
                // 0.
                material.bumpAmount = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(17984)]) ?? 0;
            }

            ApplyTintColor(asset, ref material);
        }

        /// <summary>
        /// These glass defaults give full metallic, zero roughness, zero opacity and an index of
        /// refraction of 1.5; only tint, texture and specular come from the asset.
        /// </summary>
        private void ApplyGlassMaterial4(Document document, AppearanceAsset asset, ref MaterialParameter material, ref TextureParams textures)
        {
            material.metallic = 1f;
            material.roughness = 0f;
            material.opacity = 0f;
            material.refraction = 1.5f;
            // An absent category becomes the enum default, which then goes through the same checks
            // as a stored value.
            var category = ReadOptional<AssetCategory>(((ElementAccessor)asset)[EmbeddedStrings.GetString(18023)]) ?? default(AssetCategory);
            var presetColor = GetTintColor(category);
            // Only None reads a custom colour and optional texture; any other category uses the
            // preset, and a category with no preset falls back to white through vec3.Ones.
            if (category == AssetCategory.None)
            {
                TryReadColor(((ElementAccessor)asset)[EmbeddedStrings.GetString(18078)], ref material.tintColorR, ref material.tintColorG, ref material.tintColorB);
                if (TryApplyTextureSlot(document, ((ElementAccessor)asset)[EmbeddedStrings.GetString(18078)], ref textures.DiffuseTexture))
                {
                    material.imageFade = 1f;
                }
            }
            else
            {
                var tint = presetColor ?? vec3.Ones;
                material.tintColorR = tint.r;
                material.tintColorG = tint.g;
                material.tintColorB = tint.b;
            }

            // Specular defaults to 0.5 when the value is absent.
            material.specular = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(18129)]) ?? 0.5f;

            ReadOptionalInt(((ElementAccessor)asset)[EmbeddedStrings.GetString(18168)]);

            ApplyTintColor(asset, ref material);
        }

        /// <summary>
        /// Returns fixed linear RGB tints for six named categories, and null for None or any other
        /// value.
        /// </summary>
        private static vec3? GetTintColor(AssetCategory category)
        {
            switch (category)
            {
                case AssetCategory.Silver:
                    return new vec3(.858f, .893f, .879f);
                case AssetCategory.Sage:
                    return new vec3(.676f, .797f, .737f);
                case AssetCategory.Charcoal:
                    return new vec3(.451f, .449f, .472f);
                case AssetCategory.Blue:
                    return new vec3(.367f, .514f, .651f);
                case AssetCategory.Aqua:
                    return new vec3(.654f, .788f, .772f);
                case AssetCategory.Brown:
                    return new vec3(.583f, .516f, .467f);
            }
            return null;
        }

        /// <summary>
        /// The fixed roughness and specular act as starting values; the roughness is later replaced
        /// from the quality setting.
        /// </summary>
        private void ApplySatinMaterial(Document document, AppearanceAsset asset, ref MaterialParameter material, ref TextureParams textures)
        {
            material.roughness = 0.4f;
            material.specular = 0.4f;

            if (TryApplyTextureSlot(document, ((ElementAccessor)asset)[EmbeddedStrings.GetString(18203)], ref textures.DiffuseTexture))
            {
                material.imageFade = 1f;
            }

            // When this flag is set, a stored colour is read and the fade drops to 0.5, which
            // blends it with any texture applied above.
            if (ReadBool(((ElementAccessor)asset)[EmbeddedStrings.GetString(18232)]) ?? false)
            {
            TryReadColor(((ElementAccessor)asset)[EmbeddedStrings.GetString(18275)], ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);
                material.imageFade = 0.5f;
            }

            var quality = ReadOptional<RenderQuality>(((ElementAccessor)asset)[EmbeddedStrings.GetString(18314)]);
            // A missing or unmapped quality gives roughness 1, fully rough, which replaces the 0.4
            // set at the start.
            material.roughness = ToRoughness(quality) ?? 1f;

            var cullMode = ReadOptional<CullMode>(((ElementAccessor)asset)[EmbeddedStrings.GetString(18345)]);
            var bumpSource = ReadOptional<BumpSource>(((ElementAccessor)asset)[EmbeddedStrings.GetString(18386)]) ?? default(BumpSource);
            // With None, a separate bump texture is looked up; with FromDiffuse, the diffuse slot
            // is reused and the kind is forced to Bump.
            if (bumpSource == BumpSource.None)
            {
                TryApplyTextureSlot(document, ((ElementAccessor)asset)[EmbeddedStrings.GetString(18431)], ref textures.BumpTexture);
            }
            else if (bumpSource == BumpSource.FromDiffuse)
            {
                textures.BumpTexture = textures.DiffuseTexture;
                material.bumpMapKind = BumpMapKind.Bump;
            }

            // The bump amount is read only when the source differs from the enum's default value,
            // and it defaults to 0.
            if (bumpSource != default(BumpSource))
            {
                material.bumpAmount = ReadFloat(((ElementAccessor)asset)[EmbeddedStrings.GetString(18490)]) ?? 0;
            }

            ApplyTintColor(asset, ref material);
        }

        /// <summary>
        /// Maps each quality level to a roughness, from 0.1 for glossy up to 0.99 for rough; null
        /// or any other value yields null.
        /// </summary>
        private static float? ToRoughness(RenderQuality? quality)
        {
            switch (quality)
            {
                case RenderQuality.Glossy:
                    return 0.1f;
                case RenderQuality.Satin:
                    return 0.3f;
                case RenderQuality.Matte:
                    return 0.6f;
                case RenderQuality.Rough:
                    return .99f;
                default:
                    return null;
            }
        }
    }
}
