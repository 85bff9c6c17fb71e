/*
 * Converts four kinds of native appearance assets (metal, plastic, glass and brushed metal) into
 * the renderer's material parameters and texture slots. Each Apply method casts the native
 * material to an ElementAccessor and reads its properties by keys from StringResources. It writes
 * its results into the caller's MaterialParameter and TextureParams through ref. The usual pattern
 * tries to bind a texture for a property first, and falls back to that property's static color or
 * number only when no texture binds. Step order matters because later steps overwrite fields that
 * earlier steps wrote, such as roughness, specular, the bump slot and the roughness slot.
 */
namespace MaterialConversion
{
    using Autodesk.Revit.DB;
    using GlmSharp;
    using global::Eltador.RendererApi;

    public partial class MaterialConverter
    {
        /// <summary>
        /// Starts from a fully metallic, zero-roughness baseline, reads the diffuse RGB from key
        /// 11773, and then applies the tint.
        /// </summary>
        private void ApplyMetalMaterial(Document document, ElementSource nativeMaterial,
            ref MaterialParameter rendererMaterial, ref TextureParams textures)
        {
            rendererMaterial.metallic = 1;
            rendererMaterial.roughness = 0;

            var parameters = (ElementAccessor) nativeMaterial;

            TryGetColor(parameters[StringResources.ReadString(11773)],
                ref rendererMaterial.diffuseColorR, ref rendererMaterial.diffuseColorG,
                ref rendererMaterial.diffuseColorB);

            // Runs after the diffuse color is written, so it receives the already filled material
            // by ref.
            ApplyColorTint(nativeMaterial, ref rendererMaterial);
        }

        private void ApplyPlasticMaterial(Document document, ElementSource nativeMaterial,
            ref MaterialParameter rendererMaterial, ref TextureParams textures)
        {
            rendererMaterial.roughness = 0.3f;

            var parameters = (ElementAccessor) nativeMaterial;

            // One finish value drives both opacity and specular. On gives 0.15 and 0.5, Off gives
            // 1 and 0.5, and Auto gives 1 and 0.1. A missing or unlisted value falls back to 1 and
            // 0.1.
            TextureFilter? finish =
                GetEnumParameter<TextureFilter>(parameters[StringResources.ReadString(11806)]);

            rendererMaterial.opacity = OpacityFromTransparency(finish) ?? 1;
            rendererMaterial.specular = SpecularFromTransparency(finish) ?? 0.1f;

            AssetProperty color = parameters[StringResources.ReadString(11841)];

            TryGetColor(color, ref rendererMaterial.diffuseColorR, ref rendererMaterial.diffuseColorG,
                ref rendererMaterial.diffuseColorB);

            // The same property feeds both the diffuse RGB and the diffuse texture, and imageFade
            // is raised to 1 only when a texture binds.
            if (TryApplyTextureSlot(document, color, ref textures.DiffuseTexture))
                rendererMaterial.imageFade = 1;

            RoughnessSetting? glossyness =
                GetEnumParameter<RoughnessSetting>(parameters[StringResources.ReadString(11878)]);

            // Polished maps to 0.1, Satin to 0.7 and Rough to 0.9. A missing or unlisted level
            // gives 0.9.
            rendererMaterial.roughness = LevelToValue(glossyness) ?? 0.9f;

            // A missing flag counts as false. Inside this block, bumpAmount is set even if no
            // texture binds, and a missing amount becomes 0.
            if (GetBoolParameter(parameters[StringResources.ReadString(11927)]).GetValueOrDefault())
            {
                TryApplyTextureSlot(document, parameters[StringResources.ReadString(11962)],
                    ref textures.BumpTexture);

                rendererMaterial.bumpAmount =
                    GetFloatParameter(parameters[StringResources.ReadString(12005)]).GetValueOrDefault();
            }

            // Unlike the block above, the amount here is written only when the texture under key
            // 12095 actually binds.
            if (GetBoolParameter(parameters[StringResources.ReadString(12054)]).GetValueOrDefault())
            {
                if (TryApplyTextureSlot(document, parameters[StringResources.ReadString(12095)],
                    ref textures.BumpTexture))
                {
                    // A texture under key 12095 sets the bump slot and its amount. It also
                    // overwrites any bump texture bound under key
                    // 11962.
                    rendererMaterial.bumpAmount =
                        GetFloatParameter(parameters[StringResources.ReadString(12144)]).GetValueOrDefault();
                }
            }

            ApplyColorTint(nativeMaterial, ref rendererMaterial);
        }

        /// <summary>
        /// Returns null for a null or unlisted value so that callers can substitute their own
        /// default with ??.
        /// </summary>
        private static float? OpacityFromTransparency(TextureFilter? finish)
        {
            if (finish == null)
                return null;

            switch (finish)
            {
                case TextureFilter.Off:
                    return 1;
                case TextureFilter.On:
                    return 0.15f;
                case TextureFilter.Auto:
                    return 1;
            }

            return null;
        }

        /// <summary>
        /// Maps a roughness level to a number, and returns null when the level is missing or
        /// unlisted.
        /// </summary>
        private static float? LevelToValue(RoughnessSetting? finish)
        {
            if (finish == null)
                return null;

            switch (finish)
            {
                case RoughnessSetting.Polished:
                    return 0.1f;
                case RoughnessSetting.Satin:
                    return 0.7f;
                case RoughnessSetting.Rough:
                    return 0.9f;
            }

            return null;
        }

        /// <summary>
        /// Off and On share a specular of 0.5, while Auto gives 0.1. A null or unlisted value
        /// returns null.
        /// </summary>
        private static float? SpecularFromTransparency(TextureFilter? finish)
        {
            if (finish == null)
                return null;

            switch (finish)
            {
                case TextureFilter.Off:
                case TextureFilter.On:
                    return 0.5f;
                case TextureFilter.Auto:
                    return 0.1f;
            }

            return null;
        }

        /// <summary>
        /// Glass starts fully transparent with a refraction of 1.5. Every later step only adds
        /// color, roughness, specular, bump and mask on top of that.
        /// </summary>
        private void ApplyGlassMaterial(Document document, ElementSource nativeMaterial,
            ref MaterialParameter rendererMaterial, ref TextureParams textures)
        {
            rendererMaterial.opacity = 0;
            rendererMaterial.refraction = 1.5f;

            var parameters = (ElementAccessor) nativeMaterial;

            // Key 12199 is tried as a texture first. Only when no texture binds is its static
            // color copied into the diffuse RGB.
            if (TryApplyTextureSlot(document, parameters[StringResources.ReadString(12199)],
                ref textures.DiffuseTexture))
            {
                rendererMaterial.imageFade = 1;
            }
            else
            {
                TryGetColor(parameters[StringResources.ReadString(12199)],
                    ref rendererMaterial.diffuseColorR, ref rendererMaterial.diffuseColorG,
                    ref rendererMaterial.diffuseColorB);
            }

            // This is a scratch slot that is not stored in textures. A texture bound here only
            // suppresses the static tint color read.
            var tintSlot = default(TextureSlotParams);

            if (!TryApplyTextureSlot(document, parameters[StringResources.ReadString(12228)], ref tintSlot))
            {
                // color via static asset, required if a texture was not set
                TryGetColor(parameters[StringResources.ReadString(12228)],
                    ref rendererMaterial.tintColorR, ref rendererMaterial.tintColorG,
                    ref rendererMaterial.tintColorB);
            }

            // Roughness cascade: a texture at 12281 gives roughness 1 and solid glass. Otherwise,
            // a texture at 12342 gives roughness 1 only. Otherwise, the number at 12281 decides.
            // For example, 12281 = 0.2 gives roughness 0.2 and solid glass, while 12281 = 0 with
            // 12342 = 0.4 gives roughness 0.4. isSolidGlass is only ever set true here.
            if (TryApplyTextureSlot(document, parameters[StringResources.ReadString(12281)],
                ref textures.RoughnessTexture))
            {
                rendererMaterial.roughness = 1;
                rendererMaterial.isSolidGlass = true;
            }
            else if (TryApplyTextureSlot(document, parameters[StringResources.ReadString(12342)],
                ref textures.RoughnessTexture))
            {
                rendererMaterial.roughness = 1;
            }
            else
            {
                float roughnessOrSpecular =
                    GetFloatParameter(parameters[StringResources.ReadString(12281)]).GetValueOrDefault();

                // Values at or below 0.00001, including a missing value read as 0, count as unset
                // and move the decision to key 12342, which defaults to 1.
                if (roughnessOrSpecular > 0.00001f)
                {
                    rendererMaterial.roughness = roughnessOrSpecular;
                    rendererMaterial.isSolidGlass = true;
                }
                else
                {
                    rendererMaterial.roughness =
                        GetFloatParameter(parameters[StringResources.ReadString(12342)]) ?? 1;
                }
            }

            // provide specular color when static asset used
            var specularSlot = default(TextureSlotParams);

            // Specular changes only when no texture binds and a color is read, and then it takes
            // that color's luminance. Otherwise the caller's specular is left as is.
            if (TryApplyTextureSlot(document, parameters[StringResources.ReadString(12377)],
                ref specularSlot) == false)
            {
                vec3 color = vec3.Zero;

                if (TryGetColor(parameters[StringResources.ReadString(12377)], ref color))
                {
                    rendererMaterial.specular = ColorTemperature.Luminance(color);
                }
            }

            // The bump texture, amount and map kind are passed together so they are written by one
            // call.
            TryApplyMappedTexture(document, parameters[StringResources.ReadString(12398)],
                ref textures.BumpTexture, ref rendererMaterial.bumpAmount, ref rendererMaterial.bumpMapKind);

            // The mask texture is optional, and the result of the bind is ignored.
            TryApplyTextureSlot(document, parameters[StringResources.ReadString(12427)], ref textures.MaskTexture);
        }

        private void ApplyBrushedMetalMaterial(Document document, ElementSource nativeMaterial,
            ref MaterialParameter rendererMaterial, ref TextureParams textures)
        {
            // Brushed metal is only partly metallic. Its diffuse color stays visible and can be
            // scaled down later by key 12557.
            rendererMaterial.metallic = 0.75f;

            var parameters = (ElementAccessor) nativeMaterial;

            // Records whether diffuse came from a texture. The step at key 12557 uses this to
            // choose between fading the image and scaling the RGB.
            bool usesColorTexture;

            if (TryApplyTextureSlot(document, parameters[StringResources.ReadString(12456)],
                ref textures.DiffuseTexture))
            {
                rendererMaterial.imageFade = 1;
                usesColorTexture = true;
            }
            else
            {
                TryGetColor(parameters[StringResources.ReadString(12456)],
                    ref rendererMaterial.diffuseColorR, ref rendererMaterial.diffuseColorG,
                    ref rendererMaterial.diffuseColorB);
                usesColorTexture = false;
            }

            // color through asset binding 
            var colorSlot = default(TextureSlotParams);
            // This becomes true only when a static color at 12487 sets specular, which makes the
            // specular value at 12619 average with it instead of replacing it.
            bool hasStaticColor = false;

            if (TryApplyTextureSlot(document, parameters[StringResources.ReadString(12487)],
                    ref colorSlot) == false)
            {
                vec3 colorStatic = vec3.Zero;

                if (TryGetColor(parameters[StringResources.ReadString(12487)], ref colorStatic))
                {
                    rendererMaterial.specular = ColorTemperature.Luminance(colorStatic);
                    hasStaticColor = true;
                }
            }

            // A roughness texture forces the scalar to 1. Otherwise the number at 12522 is used,
            // or 1 when it is missing.
            if (TryApplyTextureSlot(document, parameters[StringResources.ReadString(12522)],
                    ref textures.RoughnessTexture))
            {
                rendererMaterial.roughness = 1;
            }
            else
            {
                rendererMaterial.roughness =
                    GetFloatParameter(parameters[StringResources.ReadString(12522)]) ?? 1;
            }

            var specularSlot = default(TextureSlotParams);

            if (TryApplyTextureSlot(document, parameters[StringResources.ReadString(12557)],
                    ref specularSlot) == false)
            {
                // factor is 1 minus the value at 12557, so a missing value gives 1 and changes
                // nothing. For example, 0.25 gives 0.75: with a texture, imageFade becomes 0.75
                // and the RGB becomes black; without one, (0.8, 0.6, 0.4) becomes (0.6, 0.45,
                // 0.3).
                float factor = 1f -
                               GetFloatParameter(parameters[StringResources.ReadString(12557)]).GetValueOrDefault();

                if (usesColorTexture)
                {
                    rendererMaterial.imageFade = factor;
                    rendererMaterial.diffuseColorR = 0;
                    rendererMaterial.diffuseColorG = 0;
                    rendererMaterial.diffuseColorB = 0;
                }
                else
                {
                    rendererMaterial.diffuseColorR *= factor;
                    rendererMaterial.diffuseColorG *= factor;
                    rendererMaterial.diffuseColorB *= factor;
                }
            }

            // The bump call at key 12398 near the end receives the same refs, so it runs after
            // this one.
            TryApplyMappedTexture(document, parameters[StringResources.ReadString(12590)],
                ref textures.BumpTexture, ref rendererMaterial.bumpAmount, ref rendererMaterial.bumpMapKind);

            // colorSlot is reused only as a scratch target. For example, luminance 0.4 from 12487
            // and a value of 0.8 here give (0.4 + 0.8) / 2 = 0.6. Without a static color, 0.8 is
            // used directly, and a missing value leaves specular unchanged.
            if (TryApplyTextureSlot(document, parameters[StringResources.ReadString(12619)],
                ref colorSlot) == false)
            {
                float? specular = GetFloatParameter(parameters[StringResources.ReadString(12619)]);

                if (specular != null)
                {
                    rendererMaterial.specular = hasStaticColor
                        ? (rendererMaterial.specular + specular.Value) / 2f
                        : specular.Value;
                }
            }

            // With no texture at 12342, its number scales the roughness found so far. For example,
            // 0.5 × 0.4 gives 0.2, and a missing value multiplies by 1. A texture that binds here
            // goes into the same roughness slot as key 12522.
            if (TryApplyTextureSlot(document, parameters[StringResources.ReadString(12342)],
                ref textures.RoughnessTexture) == false)
            {
                float x = rendererMaterial.roughness;
                float? s = GetFloatParameter(parameters[StringResources.ReadString(12342)]);
                rendererMaterial.roughness = x * (s ?? 1);
            }

            TryApplyMappedTexture(document, parameters[StringResources.ReadString(12398)],
                ref textures.BumpTexture, ref rendererMaterial.bumpAmount, ref rendererMaterial.bumpMapKind);
            // The mask binds last, and its result is ignored, as in the glass path.
            TryApplyTextureSlot(document, parameters[StringResources.ReadString(12427)], ref textures.MaskTexture);
        }
    }
}
