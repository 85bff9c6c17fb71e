/*
 * Converts three kinds of Revit material asset into the renderer's MaterialParameter and
 * TextureParams, both filled in place through ref. Each converter reads asset properties by
 * indexing the asset, cast to ElementAccessor, with keys from StringResources. It then turns them
 * into colors, scalars and texture slots with the shared Get*Parameter, TryGetColor and
 * TryApplyTextureSlot helpers. Each converter calls ApplyColorTint as its last step, after every
 * other field is set. Two static lookups turn glass kinds into preset tints and paint finishes
 * into roughness values.
 */
using System;
using Autodesk.Revit.DB;
using Eltador.RendererApi;
using GlmSharp;

namespace MaterialConversion
{
    public partial class MaterialConverter
    {
        void ConvertStandardMaterial(Document document, ElementSource asset, ref MaterialParameter material, ref TextureParams textures)
        {
            // One property supplies both the diffuse color and the diffuse texture slot.
            var colorProperty = ((ElementAccessor)asset)[StringResources.ReadString(9055)];
            TryGetColor(colorProperty, ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);

            var hasDiffuseTexture = TryApplyTextureSlot(document, colorProperty, ref textures.DiffuseTexture);

            // With no value, imageFade is 1.0.
            material.imageFade = GetFloatParameter(((ElementAccessor)asset)[StringResources.ReadString(9086)]) ?? 1.0f;

            // If a texture is applied, its inversion flag is toggled rather than set, so a slot
            // that is already inverted becomes non-inverted, and scalar roughness is pinned at
            // 1.0.
            if (TryApplyTextureSlot(document, ((ElementAccessor)asset)[StringResources.ReadString(9139)], ref textures.RoughnessTexture))
            {
                textures.RoughnessTexture.IsInverted = !textures.RoughnessTexture.IsInverted;
                material.roughness = 1.0f;
            }
            else
            {
                // The lifted subtraction keeps null, so a missing value yields roughness 1.0; a
                // value of 0.3 gives 0.7.
                material.roughness = (1 - GetFloatParameter(((ElementAccessor)asset)[StringResources.ReadString(9139)])) ?? 1.0f;
            }

            // Comparing the bool? with true means both null and false leave metallic unchanged.
            if (GetBoolParameter(((ElementAccessor)asset)[StringResources.ReadString(9176)]) == true)
            {
                material.metallic = 1.0f;
            }

            var specular = GetFloatParameter(((ElementAccessor)asset)[StringResources.ReadString(9209)]);
            if (specular != null)
            {
                // Specular is raised to the 0.4 power; for example 0.5 becomes about 0.758.
                material.specular = (float)Math.Pow(specular.Value, 0.4);
            }

            var reflectance = GetFloatParameter(((ElementAccessor)asset)[StringResources.ReadString(9266)]);
            if (reflectance != null)
            {
                // When both values are present and zero, specular is forced to 0.5 instead of the
                // 0 that Pow gives for 0.
                if (specular != null && reflectance == 0.0f && specular == 0.0f)
                {
                    material.specular = 0.5f;
                }
            }

            var transparency = GetFloatParameter(((ElementAccessor)asset)[StringResources.ReadString(9325)]);
            // Opacity is the complement of transparency: 0.25 gives 0.75, and a missing value
            // gives 1.0.
            material.opacity = 1.0f - (transparency ?? 0.0f);

            // The transparency key is also tried as a texture slot for MaskTexture, with its
            // inversion flag toggled.
            if (TryApplyTextureSlot(document, ((ElementAccessor)asset)[StringResources.ReadString(9325)], ref textures.MaskTexture))
            {
                textures.MaskTexture.IsInverted = !textures.MaskTexture.IsInverted;
            }

            GetFloatParameter(((ElementAccessor)asset)[StringResources.ReadString(9366)]);
            {
                var transparencyTexture = default(TextureSlotParams);
                if (!TryApplyTextureSlot(document, ((ElementAccessor)asset)[StringResources.ReadString(9429)], ref transparencyTexture))
                {
                    GetFloatParameter(((ElementAccessor)asset)[StringResources.ReadString(9429)]);
                }
            }
            material.refraction = GetFloatParameter(((ElementAccessor)asset)[StringResources.ReadString(9506)]) ?? 1.0f;

            // If this slot applies, it overwrites any MaskTexture set from the transparency slot
            // above.
            var hasPackedMask = TryApplyTextureSlot(document, ((ElementAccessor)asset)[StringResources.ReadString(9555)], ref textures.MaskTexture);

            var emissiveStrength = GetFloatParameter(((ElementAccessor)asset)[StringResources.ReadString(9600)]);
            // A missing value becomes 0, which skips the emissive block below.
            material.emissiveStrength = emissiveStrength ?? 0.0f;

            if (material.emissiveStrength > 0.0f)
            {
                // Emissive color starts at white, so with no color found only the temperature
                // factor tints it.
                material.emissiveColorR = 1;
                material.emissiveColorG = 1;
                material.emissiveColorB = 1;

                // A successful texture goes into DiffuseTexture; the emissive color is read only
                // when no texture is applied.
                if (TryApplyTextureSlot(document, ((ElementAccessor)asset)[StringResources.ReadString(9657)], ref textures.DiffuseTexture) == false)
                {
                    TryGetColor(((ElementAccessor)asset)[StringResources.ReadString(9657)], ref material.emissiveColorR, ref material.emissiveColorG, ref material.emissiveColorB);
                }
                var colorTemperature = GetFloatParameter(((ElementAccessor)asset)[StringResources.ReadString(9716)]);
                if (colorTemperature != null)
                {
                    // The Kelvin color scales each channel, so white becomes exactly the
                    // temperature color.
                    var temperatureColor = ColorTemperature.FromKelvin(colorTemperature.Value);
                    material.emissiveColorR *= temperatureColor.r;
                    material.emissiveColorG *= temperatureColor.g;
                    material.emissiveColorB *= temperatureColor.b;
                }
            }

            if (TryApplyTextureSlot(document, ((ElementAccessor)asset)[StringResources.ReadString(9789)], ref textures.BumpTexture))
            {
                // The mode starts as Bump and switches to NormalGl at an amount of 5 or more: 4.9
                // stays Bump and 5 becomes NormalGl. A missing amount gives 0, which keeps Bump.
                material.bumpMapKind = MappingMode.Bump;
                material.bumpAmount = GetFloatParameter(((ElementAccessor)asset)[StringResources.ReadString(9822)]) ?? 0.0f;

                if (material.bumpAmount >= 5
                    && material.bumpMapKind == MappingMode.Bump)
                {
                    material.bumpMapKind = MappingMode.NormalGl;
                }
            }

            // The tint runs last so it sees every field set above.
            ApplyColorTint(asset, ref material);
        }

        void ConvertGlassMaterial(Document document, ElementSource asset, ref MaterialParameter material, ref TextureParams textures)
        {
            // Glass starts fully transparent, metallic and smooth, with a refraction of 1.5.
            material.metallic = 1.0f;
            material.roughness = 0.0f;
            material.opacity = 0.0f;
            material.refraction = 1.5f;

            // A missing value becomes default(GlassKind) and takes whichever branch that value
            // selects.
            var glassKind =
                GetEnumParameter<GlassKind>(((ElementAccessor)asset)[StringResources.ReadString(9861)]).GetValueOrDefault();

            if (glassKind == GlassKind.Custom)
            {
                TryGetColor(((ElementAccessor)asset)[StringResources.ReadString(9916)], ref material.tintColorR, ref material.tintColorG, ref material.tintColorB);

                // Custom glass with a texture gets full image fade, and its opacity is raised from
                // 0 to 0.5.
                if (TryApplyTextureSlot(document, ((ElementAccessor)asset)[StringResources.ReadString(9916)], ref textures.DiffuseTexture))
                {
                    material.imageFade = 1.0f;
                    material.opacity = 0.5f;
                }
            }
            else
            {
                // Kinds with no preset, where the lookup returns null, get a white tint.
                var tintColor = GetGlassTintColor(glassKind) ?? vec3.Ones;
                material.tintColorR = tintColor.r;
                material.tintColorG = tintColor.g;
                material.tintColorB = tintColor.b;
            }

            // Specular defaults to 0.5 when the value is missing.
            material.specular = GetFloatParameter(((ElementAccessor)asset)[StringResources.ReadString(9967)]) ?? 0.5f;

            GetIntParameter(((ElementAccessor)asset)[StringResources.ReadString(10006)]);

            ApplyColorTint(asset, ref material);
        }

        /// <summary>
        /// Returns a fixed RGB tint for six named kinds and null for every other kind, including
        /// Custom.
        /// </summary>
        static vec3? GetGlassTintColor(GlassKind glassKind)
        {
            switch (glassKind)
            {
                case GlassKind.Clear: return new vec3(0.858f, 0.893f, 0.879f);
                case GlassKind.Cloudy: return new vec3(0.676f, 0.797f, 0.737f);
                case GlassKind.Overcast: return new vec3(0.451f, 0.449f, 0.472f);
                case GlassKind.Rain: return new vec3(0.367f, 0.514f, 0.651f);
                case GlassKind.Snow: return new vec3(0.654f, 0.788f, 0.772f);
                case GlassKind.Fog: return new vec3(0.583f, 0.516f, 0.467f);
                default: return null;
            }
        }

        void ConvertPaintMaterial(Document document, ElementSource asset, ref MaterialParameter material, ref TextureParams textures)
        {
            material.roughness = 0.4f;
            // Specular stays at 0.4; paint reads no specular property.
            material.specular = 0.4f;

            if (TryApplyTextureSlot(document, ((ElementAccessor)asset)[StringResources.ReadString(10041)], ref textures.DiffuseTexture))
            {
                material.imageFade = 1.0f;
            }

            // When the flag is true, the diffuse color is read and imageFade drops to 0.5,
            // overriding the 1.0 from a texture.
            if (GetBoolParameter(((ElementAccessor)asset)[StringResources.ReadString(10070)]) == true)
            {
                TryGetColor(((ElementAccessor)asset)[StringResources.ReadString(10113)], ref material.diffuseColorR, ref material.diffuseColorG, ref material.diffuseColorB);
                material.imageFade = 0.5f;
            }

            var finish = GetEnumParameter<ProjectionMode>(((ElementAccessor)asset)[StringResources.ReadString(10152)]);

            // A null or unmapped finish gives roughness 1.0, replacing the earlier 0.4.
            material.roughness = LevelToValue(finish) ?? 1.0f;

            GetEnumParameter<MaterialKind>(((ElementAccessor)asset)[StringResources.ReadString(10183)]);

            // A missing value becomes default(BumpSource).
            var bumpSource = GetEnumParameter<BumpSource>(((ElementAccessor)asset)[StringResources.ReadString(10224)]).GetValueOrDefault();

            switch (bumpSource)
            {
                case BumpSource.Custom:
                    TryApplyTextureSlot(document, ((ElementAccessor)asset)[StringResources.ReadString(10269)], ref textures.BumpTexture);
                    break;

                case BumpSource.Linear:
                    // Linear bump uses the diffuse slot as the bump source and sets Bump mode
                    // explicitly.
                    textures.BumpTexture = textures.DiffuseTexture;
                    material.bumpMapKind = MappingMode.Bump;
                    break;
            }

            // bumpAmount is read only for a non-default source; otherwise it keeps its incoming
            // value.
            if (bumpSource != default(BumpSource))
            {
                material.bumpAmount = GetFloatParameter(((ElementAccessor)asset)[StringResources.ReadString(10328)]) ?? 0.0f;
            }

            ApplyColorTint(asset, ref material);
        }

        /// <summary>
        /// Maps the four finishes to roughness values 0.1, 0.3, 0.6 and 0.99, and returns null for
        /// null or any other value.
        /// </summary>
        static float? LevelToValue(ProjectionMode? finish)
        {
            if (finish != null)
            {
                switch (finish.Value)
                {
                    case ProjectionMode.Perspective:
                        return 0.1f;
                    case ProjectionMode.Orthographic:
                        return 0.3f;
                    case ProjectionMode.Panoramic:
                        return 0.6f;
                    case ProjectionMode.Fisheye:
                        return 0.99f;
                }
            }
            return null;
        }
    }
}
