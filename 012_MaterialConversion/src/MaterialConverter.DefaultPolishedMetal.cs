/*
 * Three private methods fill a MaterialParameter and TextureParams for three kinds of appearance,
 * reading named values from the ElementSource cast to ElementAccessor, with the names taken from
 * StringResources. Each method first writes its own base values, then overrides them from the
 * parameters it finds. Each one calls ApplyColorTint as its last step. The LevelToValue overloads
 * and GetPresetColor turn enum values into numbers or colors, and return null when a value has no
 * mapping so that callers can fall back with ??. Results go back through ref parameters, so the
 * caller's structs are changed in place.
 */
using Autodesk.Revit.DB;
using Eltador.RendererApi;
using GlmSharp;

namespace MaterialConversion {
    #region Implementation [StaticMaterials.cs]

    public partial class MaterialConverter {
        #region Private Methods

        /// <summary>
        /// Diffuse color and the diffuse texture are read from the same parameter, and a bound
        /// texture sets imageFade to 1. Bump data is read only when a bool parameter is present and
        /// true.
        /// </summary>
        private void ApplyDefaultMaterial(Document document,ElementSource parameters,ref MaterialParameter materialParameter, ref TextureParams textureParams) {
            materialParameter.roughness  = 0.8f;
            materialParameter.specular = 0.4f;

            var accessor = (ElementAccessor)parameters;

            GetEnumParameter<ExportFlag>(accessor[StringResources.ReadString(10387)]);
            var colorParam     = accessor[StringResources.ReadString(10418)];

            TryGetColor(colorParam,ref materialParameter.diffuseColorR,
                                      ref materialParameter.diffuseColorG,ref materialParameter.diffuseColorB);

            if (TryApplyTextureSlot(document,colorParam, ref textureParams.DiffuseTexture)) {
                materialParameter.imageFade = 1.0f;
            }
            
            var finishParam = GetEnumParameter<RoughnessSource2>(accessor[StringResources.ReadString(10451)]);
            // A missing finish, or one with no mapping, makes LevelToValue return null, so
            // roughness becomes 1.0 rather than the 0.8 set on entry. For example, Rough gives 0.8
            // and Satin gives 0.0.
            materialParameter.roughness = LevelToValue(finishParam) ?? 1.0f;

            // GetValueOrDefault treats a missing bool as false, which skips both the bump texture
            // and the bump amount.
            if (GetBoolParameter(accessor[StringResources.ReadString(10496)]).GetValueOrDefault()) {
                TryApplyTextureSlot(document,accessor[StringResources.ReadString(10533)], ref textureParams.BumpTexture);

                // A missing amount gives 0, so a bump texture bound just above can end up with
                // zero strength.
                materialParameter.bumpAmount = GetFloatParameter(accessor[StringResources.ReadString(10578)]).GetValueOrDefault();
            }

            // This call comes after every override, so the tint works on the final diffuse color
            // and texture state.
            ApplyColorTint(parameters,ref materialParameter);
        }

        /// <summary>
        /// Maps RoughnessSource2 to roughness: Satin 0, Rough 0.8, Matte 1. A null input, or any
        /// member not listed, gives null and leaves the fallback to the caller.
        /// </summary>
        private static float? LevelToValue(RoughnessSource2? finishParam) {
            if (finishParam != null) {
                switch ((RoughnessSource2)finishParam) {
                    case RoughnessSource2.Satin:
                        return 0.0f;
                    case RoughnessSource2.Rough:
                        return 0.8f;
                    case RoughnessSource2.Matte:
                        return 1.0f;
                }
            }

            return null;
        }

        /// <summary>
        /// Starts as slightly metallic (0.1) and fully smooth (0). Of the later steps, only the
        /// color, the diffuse texture and the Linear case below change materialParameter before the
        /// tint.
        /// </summary>
        private void ApplyPolishedMaterial(Document document,ElementSource parameters,ref MaterialParameter materialParameter, ref TextureParams textureParams) {
            materialParameter.metallic  = 0.1f;
            materialParameter.roughness = 0.0f;

            var accessor = (ElementAccessor)parameters;

            var colorParam = accessor[StringResources.ReadString(10629)];
            TryGetColor(colorParam,ref materialParameter.diffuseColorR,
                                      ref materialParameter.diffuseColorG, ref materialParameter.diffuseColorB);

            if (TryApplyTextureSlot(document,colorParam, ref textureParams.DiffuseTexture)) {
                materialParameter.imageFade = 1.0f;
            }

            GetFloatParameter(accessor[StringResources.ReadString(10678)]);

            if (GetBoolParameter(accessor[StringResources.ReadString(10747)]).GetValueOrDefault()) {
                float factorX = 0.0f, factorY = 0.0f, factorZ = 0.0f;

                TryGetColor(accessor[StringResources.ReadString(10788)],
                                      ref factorX, ref factorY, ref factorZ);
                
                GetFloatParameter(accessor[StringResources.ReadString(10841)]);
            }

            // A missing shading mode becomes default(ShadingMode), the zero value, which also
            // fails the nonzero test further down.
            var shadingMode = GetEnumParameter<ShadingMode>(accessor[StringResources.ReadString(10892)]).GetValueOrDefault();

            if (shadingMode == ShadingMode.Smooth) {
                float tintX = 0.0f, tintY = 0.0f, tintZ = 0.0f;

                TryGetColor(accessor[StringResources.ReadString(10931)],
                                      ref tintX, ref tintY, ref tintZ);

                GetFloatParameter(accessor[StringResources.ReadString(10982)]);
            }

            // Compares against the zero value of ShadingMode, so this read happens for every mode
            // except the default one.
            if (shadingMode != 0) {
                GetFloatParameter(accessor[StringResources.ReadString(11029)]);
            }

            var finish = GetEnumParameter<ExposureCurve>(accessor[StringResources.ReadString(11082)]);

            if (finish != null) {
                // Linear sets materialType to 4, metallic to 1 and roughness to 0.5, replacing the
                // entry values. Null or any other member keeps 0.1 and 0.
                switch ((ExposureCurve)finish) {
                    case ExposureCurve.Linear:
                        materialParameter.materialType = 4;
                        materialParameter.metallic     = 1.0f;
                        materialParameter.roughness    = 0.5f;
                        break;
                    case ExposureCurve.Custom:
                        GetFloatParameter(accessor[StringResources.ReadString(11125)]);
                        GetFloatParameter(accessor[StringResources.ReadString(11182)]);
                        break;
                }
            }

            if (GetEnumParameter<ExposureMode>(accessor[StringResources.ReadString(11241)]) == ExposureMode.Automatic) {
                GetFloatParameter(accessor[StringResources.ReadString(11282)]);
            }

            ApplyColorTint(parameters,ref materialParameter);
        }

        /// <summary>
        /// Starts fully metallic with roughness 0.75. The preset parameter decides where the
        /// diffuse color comes from: Simple reads an explicit color, other presets use
        /// GetPresetColor, and a missing preset leaves the diffuse color untouched.
        /// </summary>
        private void ApplyMetalMaterial2(Document document,ElementSource parameters,ref MaterialParameter materialParameter, ref TextureParams textureParams) {
            materialParameter.metallic  = 1.0f;
            materialParameter.roughness = 0.75f;

            var accessor = (ElementAccessor)parameters;

            var appearanceParam = GetEnumParameter<ColorPreset>(accessor[StringResources.ReadString(11345)]);

            if (appearanceParam == ColorPreset.Simple) {
                TryGetColor(accessor[StringResources.ReadString(11366)], ref materialParameter.diffuseColorR,
                                      ref materialParameter.diffuseColorG, ref materialParameter.diffuseColorB);
            } else if (appearanceParam != null) {
                // Simple is handled above, so the 0.957 gray fallback applies only to preset
                // values that GetPresetColor does not list.
                var diffuseColorParam = GetPresetColor((ColorPreset)appearanceParam) ?? new vec3(0.957f, 0.957f, 0.957f);

                materialParameter.diffuseColorR = diffuseColorParam.r;
                materialParameter.diffuseColorG = diffuseColorParam.g;
                materialParameter.diffuseColorB = diffuseColorParam.b;
            }

            if ((appearanceParam == ColorPreset.Hosek)
                || (appearanceParam == ColorPreset.Custom)) {
                GetFloatParameter(accessor[StringResources.ReadString(11389)]);
            }

            // Simple and Bruneton skip this switch, so they keep roughness 0.75. For the listed
            // presets, a level of High gives 0.5, and a missing or unmapped level keeps the
            // current roughness through ??.
            if (appearanceParam != null) {
                switch ((ColorPreset)appearanceParam) {
                    case ColorPreset.Off:
                    case ColorPreset.Physical:
                    case ColorPreset.Hosek:
                    case ColorPreset.Preetham:
                    case ColorPreset.Custom:
                    case ColorPreset.Nishita:
                        var finishParam = GetEnumParameter<RoughnessLevel>(accessor[StringResources.ReadString(11414)]);
                        materialParameter.roughness = LevelToValue(finishParam) ?? materialParameter.roughness;
                        break;
                }
            }

            // A missing bump mode becomes the zero value, which skips all three bump branches
            // below.
            var bumpMode = GetEnumParameter<BumpMode2>(accessor[StringResources.ReadString(11439)]).GetValueOrDefault();

            // Only Custom binds a bump texture, but any nonzero mode sets bumpAmount, with 0 when
            // the amount is missing.
            if (bumpMode == BumpMode2.Custom) {
                TryApplyTextureSlot(document,accessor[StringResources.ReadString(11466)], ref textureParams.BumpTexture);
            }

            if (bumpMode != 0) {
                materialParameter.bumpAmount = GetFloatParameter(accessor[StringResources.ReadString(11507)]).GetValueOrDefault();
            }

            if (bumpMode == BumpMode2.Low || bumpMode == BumpMode2.Medium || bumpMode == BumpMode2.High) {
                GetFloatParameter(accessor[StringResources.ReadString(11548)]);
            }

            var exportStep = GetEnumParameter<ExportStep>(accessor[StringResources.ReadString(11587)]).GetValueOrDefault();

            // The range test uses the underlying integer, so a step whose value is, say, 3 takes
            // this branch. Stage7 is tested on its own below.
            if ((int)exportStep >= 1 && (int)exportStep <= 6) {
                GetFloatParameter(accessor[StringResources.ReadString(11624)]);
                GetFloatParameter(accessor[StringResources.ReadString(11671)]);
            }

            if (exportStep == ExportStep.Stage7) {
                TryApplyTextureSlot(document,accessor[StringResources.ReadString(11722)], ref textureParams.MaskTexture);
            }

            ApplyColorTint(parameters,ref materialParameter);
        }

        /// <summary>
        /// The one-argument vec3 constructor fills all three channels, so Physical gives (0.55,
        /// 0.55, 0.55). Simple and any unlisted preset return null.
        /// </summary>
        private static vec3? GetPresetColor(ColorPreset preset) {
            switch (preset) {
                case ColorPreset.Off:
                    return new vec3(0.913f, 0.921f, 0.925f);
                case ColorPreset.Simple:
                    return null;
                case ColorPreset.Physical:
                    return new vec3(0.55f);
                case ColorPreset.Hosek:
                    return new vec3(0.955f,0.637f,0.538f);
                case ColorPreset.Preetham:
                    return new vec3(0.86f,0.86f,0.5f);
                case ColorPreset.Custom:
                    return new vec3(0.72f,0.6f,0.52f);
                case ColorPreset.Nishita:
                    return new vec3(0.9f);
                case ColorPreset.Bruneton:
                    return new vec3(0.647f,0.678f,0.694f);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Overload chosen for RoughnessLevel: Off 0, Low 0.2, High 0.5, Ultra 0.8. Null or any
        /// other member returns null, and ApplyMetalMaterial2 then keeps its existing roughness.
        /// </summary>
        private static float? LevelToValue(RoughnessLevel? level) {
            if (level != null) {
                switch ((RoughnessLevel)level) {
                    case RoughnessLevel.Off:
                        return 0.0f;
                    case RoughnessLevel.Low:
                        return 0.2f;
                    case RoughnessLevel.High:
                        return 0.5f;
                    case RoughnessLevel.Ultra:
                        return 0.8f;
                }
            }

            return null;
        }

        #endregion
    }

    #endregion
}
