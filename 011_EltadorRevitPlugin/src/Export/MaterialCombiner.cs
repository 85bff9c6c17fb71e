/*
 * Merges a material read from Revit into the matching Eltador material during export, channel by
 * channel: albedo, height, reflection, transparency and, for self-illuminated materials,
 * illumination. CombineMaterials dispatches on the Eltador material's concrete type. When one side
 * is default and the other self-illuminated, it first rebuilds the Eltador material as the Revit
 * kind and then calls itself once more. The channel helpers reach each property through Get/Set
 * switches over the material types, which throw ArgumentOutOfRangeException for types they do not
 * list. Textures taken from Revit pass through UpdateTextureTransformation, which reads the
 * Eltador albedo, so albedo is combined before every other channel.
 */
using System;
using Eltador.Cad.Materials;
using JetBrains.Annotations;

namespace Eltador.Revit.Plugin.Export
{
    /// <summary>
    /// Holds no fields; every helper is static and works only on the materials passed in.
    /// </summary>
    public class MaterialCombiner : IMaterialCombiner
    {
        /// <summary>
        /// Changes the Eltador material's settings in place and may also swap the material object
        /// for one of another type, which is why the parameter is by ref; callers must keep using
        /// the variable's value afterwards. Several Revit settings objects are assigned into the
        /// Eltador material by reference rather than rebuilt.
        /// </summary>
        public void CombineMaterials(ref Material eltadorMaterial, Material revitMaterial)
        {
            switch (eltadorMaterial)
            {
                // A default Eltador material facing a self-illuminated Revit material is converted
                // before anything is merged.
                case DefaultMaterial eltadorDefaultMaterial:
                {
                    if (revitMaterial is SelfIlluminatedMaterial)
                    {
                        // Name, albedo and height carry over. Reflection loses its Metallic value,
                        // and transparency survives only if it is a mask texture, because the
                        // as-cast yields null for any other kind.
                        eltadorMaterial = new SelfIlluminatedMaterial
                        {
                            Albedo = eltadorDefaultMaterial.Albedo,
                            Height = eltadorDefaultMaterial.Height,
                            Name = eltadorDefaultMaterial.Name,
                            Reflection = ToBasicReflection(eltadorDefaultMaterial.Reflection),
                            Transparency = eltadorDefaultMaterial.Transparency as MaskTextureTransparencySettings,
                        };

                        // The repeated call lands in the self-illuminated case with a
                        // self-illuminated Revit material, so it cannot convert again and
                        // recursion stops after one level.
                        CombineMaterials(ref eltadorMaterial, revitMaterial);
                        return;
                    }

                    // Albedo goes first because the texture steps after it read the already
                    // combined albedo's transformation.
                    CombineAlbedo(eltadorMaterial, revitMaterial);
                    CombineHeight(eltadorMaterial, revitMaterial);
                    CombineReflection(eltadorMaterial, revitMaterial);
                    // The typed pattern variable makes overload resolution pick the
                    // DefaultMaterial transparency version.
                    CombineTransparency(eltadorDefaultMaterial, revitMaterial);
                    return;
                }
                case SelfIlluminatedMaterial eltadorSelfIlluminatedMaterial:
                {
                    if (revitMaterial is DefaultMaterial)
                    {
                        // Reverse conversion: reflection gains Metallic 0.0 through
                        // ToFullReflection, and transparency is dropped because it is not copied.
                        eltadorMaterial = new DefaultMaterial
                        {
                            Name = eltadorSelfIlluminatedMaterial.Name,
                            Albedo = eltadorSelfIlluminatedMaterial.Albedo,
                            Height = eltadorSelfIlluminatedMaterial.Height,
                            Reflection = ToFullReflection(eltadorSelfIlluminatedMaterial.Reflection),
                        };

                        // The Revit material is default here, so the repeated call takes the
                        // default branch without converting.
                        CombineMaterials(ref eltadorMaterial, revitMaterial);
                        return;
                    }

                    // Any Revit kind other than default or self-illuminated leaves a
                    // self-illuminated Eltador material unchanged.
                    if (revitMaterial is SelfIlluminatedMaterial revitSelfIlluminatedMaterial)
                    {
                        CombineAlbedo(eltadorMaterial, revitMaterial);
                        CombineHeight(eltadorMaterial, revitMaterial);
                        CombineReflection(eltadorMaterial, revitMaterial);
                        CombineTransparency(eltadorSelfIlluminatedMaterial, revitMaterial);
                        // Only a self-illuminated pair reaches the illumination merge, and it runs
                        // last.
                        CombineIllumination(eltadorSelfIlluminatedMaterial, revitSelfIlluminatedMaterial);
                    }

                    return;
                }
                case FoliageMaterial eltadorFoliageMaterial:
                {
                    // CombineReflection throws unless the Revit material is default or
                    // self-illuminated, so this path needs a Revit material of one of those kinds.
                    CombineAlbedo(eltadorMaterial, revitMaterial);
                    CombineHeight(eltadorMaterial, revitMaterial);
                    CombineReflection(eltadorMaterial, revitMaterial);
                    CombineTransparency(eltadorFoliageMaterial, revitMaterial);
                    return;
                }
                case ClearcoatMaterial _:
                case CarpetMaterial _:
                case GrassMaterial _:
                {
                    // These kinds carry no transparency in GetTransparency, so that channel is
                    // skipped.
                    CombineAlbedo(eltadorMaterial, revitMaterial);
                    CombineHeight(eltadorMaterial, revitMaterial);
                    CombineReflection(eltadorMaterial, revitMaterial);
                    return;
                }
                // Water materials are left exactly as they are.
                case WaterMaterial _:
                    return;
                default:
                    throw new ArgumentOutOfRangeException(nameof(eltadorMaterial));
            }
        }

        /// <summary>
        /// Returns null for null input; otherwise roughness and specular move across and Metallic
        /// is set to 0.0, e.g. {R, S} becomes {R, S, 0.0}.
        /// </summary>
        [CanBeNull]
        private static FullReflectionSettings ToFullReflection([CanBeNull] BasicReflectionSettings basicReflectionSettings)
        {
            if (basicReflectionSettings is null)
            {
                return null;
            }

            return new FullReflectionSettings
            {
                Roughness = basicReflectionSettings.Roughness,
                Specular = basicReflectionSettings.Specular,
                Metallic = 0.0,
            };
        }

        /// <summary>
        /// Returns null for null input; otherwise Metallic is discarded, e.g. {R, S, 0.7} becomes
        /// {R, S}.
        /// </summary>
        [CanBeNull]
        private static BasicReflectionSettings ToBasicReflection([CanBeNull] FullReflectionSettings fullReflectionSettings)
        {
            if (fullReflectionSettings is null)
            {
                return null;
            }

            return new BasicReflectionSettings
            {
                Roughness = fullReflectionSettings.Roughness,
                Specular = fullReflectionSettings.Specular,
            };
        }
        
        /// <summary>
        /// Replaces the Eltador albedo with Revit's, except when the Eltador albedo is a video
        /// texture, which is kept and only has its thumbnail and mapping refreshed from Revit.
        /// </summary>
        private static void CombineAlbedo(Material eltadorMaterial, Material revitMaterial)
        {
            // Null unless the Eltador albedo is texture-based and its texture is a VideoTexture.
            var albedoTexture = (GetAlbedo(eltadorMaterial) as TextureAlbedoSettings)?.Texture as VideoTexture;
            var revitAlbedo = GetAlbedo(revitMaterial);

            // In every branch below Revit's albedo, null included, ends up on the Eltador
            // material; the color and fallback branches do the same thing.
            if (albedoTexture is null)
            {
                if (revitAlbedo is ColorAlbedoSettings)
                {
                    SetAlbedo(eltadorMaterial, revitAlbedo);
                }
                else if (revitAlbedo is ColoredTextureAlbedoSettings revitColoredTextureAlbedo)
                {
                    // When both sides are colored textures, the Eltador Color is kept and the rest
                    // comes from Revit, e.g. Eltador Color A with Revit fade F, texture T and tint
                    // C gives {A, F, T, C}.
                    if (GetAlbedo(eltadorMaterial) is ColoredTextureAlbedoSettings albedoColoredTextureAlbedo)
                    {
                        SetAlbedo(
                            eltadorMaterial,
                            new ColoredTextureAlbedoSettings
                            {
                                Color = albedoColoredTextureAlbedo.Color,
                                ImageFade = revitColoredTextureAlbedo.ImageFade,
                                Texture = revitColoredTextureAlbedo.Texture,
                                TintColor = revitColoredTextureAlbedo.TintColor,
                            });
                    }
                    else
                    {
                        SetAlbedo(eltadorMaterial, revitAlbedo);
                    }
                }
                else
                {
                    SetAlbedo(eltadorMaterial, revitAlbedo);
                }

                return;
            }

            // A video albedo only takes Revit's image source as its thumbnail and Revit's
            // transformation. The Revit texture must be an ImageTexture or the cast throws
            // InvalidCastException. A non-texture Revit albedo leaves the video albedo untouched.
            if (revitAlbedo is TextureAlbedoSettings revitTextureAlbedo)
            {
                albedoTexture.ThumbnailSource = ((ImageTexture)revitTextureAlbedo.Texture).ImageSource;
                albedoTexture.Transformation = revitTextureAlbedo.Texture.Transformation;
            }
        }

        /// <summary>
        /// Writing albedo to water, or to any unlisted type, throws, whereas GetAlbedo returns null
        /// for water.
        /// </summary>
        private static void SetAlbedo(Material material, AlbedoSettings albedo)
        {
            switch (material)
            {
                case CarpetMaterial carpetMaterial:
                    carpetMaterial.Albedo = albedo;
                    return;
                case ClearcoatMaterial clearcoatMaterial:
                    clearcoatMaterial.Albedo = albedo;
                    return;
                case DefaultMaterial defaultMaterial:
                    defaultMaterial.Albedo = albedo;
                    return;
                case FoliageMaterial foliageMaterial:
                    foliageMaterial.Albedo = albedo;
                    return;
                case GrassMaterial grassMaterial:
                    grassMaterial.Albedo = albedo;
                    return;
                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    selfIlluminatedMaterial.Albedo = albedo;
                    return;
                case WaterMaterial _:
                default:
                    throw new ArgumentOutOfRangeException(nameof(material));
            }
        }

        /// <summary>
        /// Returns the albedo of each listed material type; water has none and gives null, and
        /// unlisted types throw.
        /// </summary>
        [CanBeNull]
        private static AlbedoSettings GetAlbedo(Material material)
        {
            switch (material)
            {
                case CarpetMaterial carpetMaterial:
                    return carpetMaterial.Albedo;
                case ClearcoatMaterial clearcoatMaterial:
                    return clearcoatMaterial.Albedo;
                case DefaultMaterial defaultMaterial:
                    return defaultMaterial.Albedo;
                case FoliageMaterial foliageMaterial:
                    return foliageMaterial.Albedo;
                case GrassMaterial grassMaterial:
                    return grassMaterial.Albedo;
                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    return selfIlluminatedMaterial.Albedo;
                case WaterMaterial _:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException(nameof(material));
            }
        }

        /// <summary>
        /// Takes Revit's height amount and texture while keeping the Eltador height kind (bump or
        /// displacement); Eltador normal maps are never changed.
        /// </summary>
        private static void CombineHeight(Material eltadorMaterial, Material revitMaterial)
        {
            // The explicit cast runs before the normal-map check, so a non-null Revit height of
            // another type throws InvalidCastException even for a normal-mapped Eltador material.
            var revitHeight = (UnspecifiedHeightSettings)GetHeight(revitMaterial);
            var eltadorHeight = GetHeight(eltadorMaterial);

            if (eltadorHeight is NormalHeightSettings)
            {
                return;
            }
            
            // Revit having no height clears any Eltador bump or displacement.
            if (revitHeight is null)
            {
                SetHeight(eltadorMaterial, null);
                return;
            }

            switch (eltadorHeight)
            {
                case BumpHeightSettings bumpHeightSettings:
                    bumpHeightSettings.Amount = revitHeight.Height;
                    // The transformation update runs before the texture swap because it inspects
                    // the Eltador texture that is about to be replaced.
                    UpdateTextureTransformation(
                        revitHeight.Texture,
                        bumpHeightSettings.BumpTexture,
                        eltadorMaterial);
                    // The Revit texture replaces the Eltador one even when it is null.
                    bumpHeightSettings.BumpTexture = revitHeight.Texture;
                    break;
                case DisplacementHeightSettings displacementHeightSettings:
                    displacementHeightSettings.Amount = revitHeight.Height;
                    UpdateTextureTransformation(
                        revitHeight.Texture,
                        displacementHeightSettings.DisplacementTexture,
                        eltadorMaterial);
                    displacementHeightSettings.DisplacementTexture = revitHeight.Texture;
                    break;
                case null:
                    // With no Eltador height, a null counterpart lets the albedo's explicit
                    // transformation apply, and Revit's settings object is then adopted.
                    UpdateTextureTransformation(revitHeight.Texture, null, eltadorMaterial);
                    SetHeight(eltadorMaterial, revitHeight);
                    break;
                default:
                    // Any other HeightSettings kind is rejected.
                    throw new ArgumentOutOfRangeException(nameof(eltadorMaterial));
            }
        }

        /// <summary>
        /// Does nothing without a Revit texture. When the Eltador counterpart is missing or uses an
        /// implicit transformation, and the Eltador albedo is a texture with an explicit
        /// transformation, it hands the Revit texture and that transformation to the
        /// post-processor. An Eltador texture with its own explicit transformation blocks this.
        /// Example: no Eltador bump texture and albedo transformation X leads to
        /// UpdateTextureTransformation(revitTexture, X).
        /// </summary>
        private static void UpdateTextureTransformation(
            ImageTexture revitTexture,
            ImageTexture eltadorTexture,
            Material eltadorMaterial)
        {
            if (revitTexture is null)
            {
                return;
            }
            
            if (eltadorTexture is null || eltadorTexture.Transformation is ImplicitTransformation)
            {
                if (GetAlbedo(eltadorMaterial) is TextureAlbedoSettings eltadorAlbedo
                    && eltadorAlbedo.Texture.Transformation is ExplicitTransformation eltadorExplicitTransformation)
                {
                    TextureTransformationPostProcessor.UpdateTextureTransformation(revitTexture, eltadorExplicitTransformation);
                }
            }
        }

        /// <summary>
        /// Only UnspecifiedHeightSettings or null can be written; water and unlisted types throw.
        /// </summary>
        private static void SetHeight(Material material, [CanBeNull] UnspecifiedHeightSettings heightSettings)
        {
            switch (material)
            {
                case CarpetMaterial carpetMaterial:
                    carpetMaterial.Height = heightSettings;
                    return;
                case ClearcoatMaterial clearcoatMaterial:
                    clearcoatMaterial.Height = heightSettings;
                    return;
                case DefaultMaterial defaultMaterial:
                    defaultMaterial.Height = heightSettings;
                    return;
                case FoliageMaterial foliageMaterial:
                    foliageMaterial.Height = heightSettings;
                    return;
                case GrassMaterial grassMaterial:
                    grassMaterial.Height = heightSettings;
                    return;
                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    selfIlluminatedMaterial.Height = heightSettings;
                    return;
                case WaterMaterial _:
                default:
                    throw new ArgumentOutOfRangeException(nameof(material));
            }
        }

        /// <summary>
        /// Returns the height of each listed material type; water has none and gives null, and
        /// unlisted types throw.
        /// </summary>
        [CanBeNull]
        private static HeightSettings GetHeight(Material material)
        {
            switch (material)
            {
                case CarpetMaterial carpetMaterial:
                    return carpetMaterial.Height;
                case ClearcoatMaterial clearcoatMaterial:
                    return clearcoatMaterial.Height;
                case DefaultMaterial defaultMaterial:
                    return defaultMaterial.Height;
                case FoliageMaterial foliageMaterial:
                    return foliageMaterial.Height;
                case GrassMaterial grassMaterial:
                    return grassMaterial.Height;
                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    return selfIlluminatedMaterial.Height;
                case WaterMaterial _:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException(nameof(material));
            }
        }

        /// <summary>
        /// Routes on the static type of each material's Reflection property. DefaultMaterial
        /// reaches the FullReflectionSettings overload, and SelfIlluminatedMaterial reaches the
        /// BasicReflectionSettings one.
        /// </summary>
        private static void CombineReflection(Material eltadorMaterial, Material revitMaterial)
        {
            switch (eltadorMaterial)
            {
                case CarpetMaterial carpetMaterial:
                    CombineReflection(carpetMaterial.Reflection, eltadorMaterial, revitMaterial);
                    return;
                case ClearcoatMaterial clearcoatMaterial:
                    CombineReflection(clearcoatMaterial.Reflection, eltadorMaterial, revitMaterial);
                    return;
                case DefaultMaterial defaultMaterial:
                    CombineReflection(defaultMaterial.Reflection, eltadorMaterial, revitMaterial);
                    return;
                case FoliageMaterial foliageMaterial:
                    CombineReflection(foliageMaterial.Reflection, eltadorMaterial, revitMaterial);
                    return;
                case GrassMaterial grassMaterial:
                    CombineReflection(grassMaterial.Reflection, eltadorMaterial, revitMaterial);
                    return;
                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    CombineReflection(selfIlluminatedMaterial.Reflection, eltadorMaterial, revitMaterial);
                    return;
                case WaterMaterial _:
                    return;
                default:
                    throw new ArgumentOutOfRangeException(nameof(eltadorMaterial));
            }
        }

        /// <summary>
        /// Replaces roughness with Revit's; the Revit material must be default or self-illuminated,
        /// otherwise ArgumentOutOfRangeException.
        /// </summary>
        private static void CombineReflection(
            BasicReflectionSettings eltadorMaterialReflection,
            Material eltadorMaterial,
            Material revitMaterial)
        {
            switch (revitMaterial)
            {
                case DefaultMaterial defaultMaterial:
                    eltadorMaterialReflection.Roughness = CombineRoughness(
                        eltadorMaterialReflection.Roughness,
                        defaultMaterial.Reflection.Roughness,
                        eltadorMaterial);
                    return;
                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    eltadorMaterialReflection.Roughness = CombineRoughness(
                        eltadorMaterialReflection.Roughness,
                        selfIlluminatedMaterial.Reflection.Roughness,
                        eltadorMaterial);
                    return;
                default:
                    throw new ArgumentOutOfRangeException(nameof(revitMaterial));
            }
        }

        /// <summary>
        /// Replaces roughness with Revit's and, for a default Revit material, merges Metallic; any
        /// other Revit kind besides self-illuminated throws.
        /// </summary>
        private static void CombineReflection(
            FullReflectionSettings eltadorMaterialReflection,
            Material eltadorMaterial,
            Material revitMaterial)
        {
            switch (revitMaterial)
            {
                case DefaultMaterial defaultMaterial:
                    eltadorMaterialReflection.Roughness = CombineRoughness(
                        eltadorMaterialReflection.Roughness,
                        defaultMaterial.Reflection.Roughness,
                        eltadorMaterial);
                    // Revit's Metallic wins when either side is zero, and Eltador's stays when
                    // both are non-zero. For example, 0.7 and 0.0 give 0.0, 0.0 and 1.0 give 1.0,
                    // and 0.7 and 1.0 stay 0.7.
                    if (defaultMaterial.Reflection.Metallic == 0.0
                        || eltadorMaterialReflection.Metallic == 0.0)
                    {
                        eltadorMaterialReflection.Metallic = defaultMaterial.Reflection.Metallic;
                    }

                    return;
                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    // This branch leaves Metallic as it was.
                    eltadorMaterialReflection.Roughness = CombineRoughness(
                        eltadorMaterialReflection.Roughness,
                        selfIlluminatedMaterial.Reflection.Roughness,
                        eltadorMaterial);
                    return;
                default:
                    throw new ArgumentOutOfRangeException(nameof(revitMaterial));
            }
        }
        
        /// <summary>
        /// Always returns Revit's roughness; Eltador's roughness, which may be null, is consulted
        /// only for its texture when the transformation is adjusted.
        /// </summary>
        private static RoughnessSettings CombineRoughness(
            [CanBeNull] RoughnessSettings eltadorRoughness,
            RoughnessSettings revitRoughness,
            Material eltadorMaterial)
        {
            UpdateTextureTransformation(
                (revitRoughness as TextureRoughnessSettings)?.RoughnessTexture,
                (eltadorRoughness as TextureRoughnessSettings)?.RoughnessTexture,
                eltadorMaterial);
            return revitRoughness;
        }

        /// <summary>
        /// Only a Revit mask texture replaces the foliage transparency; any other Revit
        /// transparency, including none, keeps the Eltador one.
        /// </summary>
        private static void CombineTransparency(FoliageMaterial eltadorMaterial, Material revitMaterial)
        {
            if (!(GetTransparency(revitMaterial) is MaskTextureTransparencySettings revitMaskTextureTransparency))
            {
                return;
            }
            
            UpdateTextureTransformation(
                revitMaskTextureTransparency.MaskTexture,
                eltadorMaterial.Transparency?.MaskTexture,
                eltadorMaterial);
            eltadorMaterial.Transparency = revitMaskTextureTransparency;
        }

        /// <summary>
        /// Same rule as for foliage: only a Revit mask texture replaces the current transparency,
        /// and anything else leaves it as it is.
        /// </summary>
        private static void CombineTransparency(SelfIlluminatedMaterial eltadorMaterial, Material revitMaterial)
        {
            if (!(GetTransparency(revitMaterial) is MaskTextureTransparencySettings revitMaskTextureTransparency))
            {
                return;
            }
            
            UpdateTextureTransformation(
                revitMaskTextureTransparency.MaskTexture,
                eltadorMaterial.Transparency?.MaskTexture,
                eltadorMaterial);
            eltadorMaterial.Transparency = revitMaskTextureTransparency;
        }

        /// <summary>
        /// Revit's transparency replaces the Eltador one, except that an Eltador frosted-glass
        /// setting keeps its kind when Revit supplies a plain alpha setting.
        /// </summary>
        private static void CombineTransparency(DefaultMaterial eltadorMaterial, Material revitMaterial)
        {
            var revitAlwaysTransparency = GetTransparency(revitMaterial);
            // Only the tint, opacity and refractive index move onto the frosted glass, e.g. Revit
            // opacity 0.4 with index 1.5 updates those two values and keeps every other
            // frosted-glass field.
            if (revitAlwaysTransparency is AlphaTransparencySettings revitAlphaTransparency
                && !(revitAlwaysTransparency is TransparencyTextureTransparencySettings)
                && eltadorMaterial.Transparency is FrostedGlassTransparencySettings eltadorFrostedGlassTransparency)
            {
                eltadorFrostedGlassTransparency.TintColor = revitAlphaTransparency.TintColor;
                eltadorFrostedGlassTransparency.Opacity = revitAlphaTransparency.Opacity;
                eltadorFrostedGlassTransparency.RefractiveIndex = revitAlphaTransparency.RefractiveIndex;
                return;
            }

            // Picks the existing Eltador texture to compare against; the transparency-texture
            // pattern is tested before the mask pattern.
            var texture = eltadorMaterial.Transparency switch
            {
                TransparencyTextureTransparencySettings eltadorAlphaTransparency
                => eltadorAlphaTransparency.TransparencyTexture,
                MaskTextureTransparencySettings eltadorMaskTransparency => eltadorMaskTransparency.MaskTexture,
                _ => null,
            };

            // Each call returns at once when the Revit settings are not of its type, because the
            // as-cast yields null.
            UpdateTextureTransformation(
                (revitAlwaysTransparency as MaskTextureTransparencySettings)?.MaskTexture,
                texture,
                eltadorMaterial);
            UpdateTextureTransformation(
                (revitAlwaysTransparency as TransparencyTextureTransparencySettings)?.TransparencyTexture,
                texture,
                eltadorMaterial);
            // The Revit object is assigned wholesale, so a Revit material without transparency
            // clears the Eltador one.
            eltadorMaterial.Transparency = revitAlwaysTransparency;
        }

        /// <summary>
        /// Only default, foliage and self-illuminated materials carry transparency; the other
        /// listed kinds give null and unlisted types throw.
        /// </summary>
        [CanBeNull]
        private static TransparencySettings GetTransparency(Material material)
        {
            switch (material)
            {
                case CarpetMaterial _:
                    return null;
                case ClearcoatMaterial _:
                    return null;
                case DefaultMaterial defaultMaterial:
                    return defaultMaterial.Transparency;
                case FoliageMaterial foliageMaterial:
                    return foliageMaterial.Transparency;
                case GrassMaterial _:
                    return null;
                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    return selfIlluminatedMaterial.Transparency;
                case WaterMaterial _:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException(nameof(material));
            }
        }
        
        /// <summary>
        /// When the Revit albedo is a texture and its illumination color equals dvec3.Ones (1, 1,
        /// 1), the Eltador color is kept and only Revit's strength is taken. For example, Eltador
        /// red at strength 2 and Revit white at strength 5 give red at 5. Otherwise Revit's
        /// illumination object is assigned whole.
        /// </summary>
        private static void CombineIllumination(
            SelfIlluminatedMaterial eltadorMaterial,
            SelfIlluminatedMaterial revitMaterial)
        {
            if (revitMaterial.Albedo is TextureAlbedoSettings
                && revitMaterial.Illumination.Color.Color == GlmSharp.dvec3.Ones)
            {
                eltadorMaterial.Illumination = new IlluminationSettings
                {
                    Color = eltadorMaterial.Illumination.Color,
                    Strength = revitMaterial.Illumination.Strength,
                };
            }
            else
            {
                eltadorMaterial.Illumination = revitMaterial.Illumination;
            }
        }
    }
}
