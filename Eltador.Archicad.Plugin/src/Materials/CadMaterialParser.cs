/*
 * Converts a CAD-side Material into ArchicadMaterialData. It fills both the native Archicad fields
 * (surface and emission colors, ambient, diffuse and specular percentages, shine, transparency,
 * texture size, rotation and source) and the extra EltadorMaterialData block. The public parser
 * creates a fresh CadMaterialParsingPass on each call, so the object being built for one material
 * never carries over to the next. The pass picks a fixed sequence of Apply* steps from the
 * concrete material type, and each step writes into the shared output, so a later step can
 * overwrite a field an earlier one set. Texture conversion goes to CadTextureParser; the injected
 * parser instance is used only to measure a texture's size when it has no explicit transformation.
 */
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.ArchicadApi.Materials.Colors;
using Eltador.Archicad.Plugin.Materials.Colors;
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.Cad.Materials;
using Eltador.Materials.Textures;

namespace Eltador.Archicad.Plugin.Materials;

public class CadMaterialParser
{
    /// <summary>
    /// Width 1.0, height 1.0 and rotation 0.0, matching the argument order used when a
    /// transformation is built from a measured size below. It sets the native texture size when a
    /// texture has no explicit transformation and its size cannot be measured.
    /// </summary>
    private static readonly DecomposedTransformation DefaultTextureTransformation = new(1.0, 1.0, 0.0);
    private static readonly ApiRgbColor Black = new() { Red = 0, Green = 0, Blue = 0 };
    /// <summary>
    /// Written to SurfaceRgb whenever no explicit color is available, so NaN channels mark the
    /// absence of a color and cannot be mistaken for a real color such as black.
    /// </summary>
    private static readonly ApiRgbColor NullSurfaceColor = new() { Red = double.NaN, Green = double.NaN, Blue = double.NaN };

    /// <summary>
    /// Every albedo step and the water step write these fixed ambient and diffuse values whatever
    /// the input says; only water uses the specular default, since other types take Specular from
    /// their reflection settings.
    /// </summary>
    private const double AmbientPcDefault = 0.8;
    private const double DiffusePcDefault = 0.8;
    private const double WaterSpecularPcDefault = 0.8;

    private readonly CadTextureParser _textureParser;

    public CadMaterialParser(CadTextureParser textureParser)
    {
        _textureParser = textureParser;
    }

    public ArchicadMaterialData DeconstructCadMaterial(Material material)
    {
        // Each conversion gets its own pass, so the partly built result stays private to this
        // call.
        var parsingPass = new CadMaterialParsingPass(material, _textureParser);
        return parsingPass.DeconstructCadMaterial();
    }

    /// <summary>
    /// Holds the state of one conversion: the source material, the texture parser, and the output
    /// object that every Apply* method changes in place.
    /// </summary>
    private class CadMaterialParsingPass
    {
        private readonly CadTextureParser _textureParser;
        private readonly Material _cadMaterial;
        private readonly ArchicadMaterialData _material;

        public CadMaterialParsingPass(Material cadMaterial, CadTextureParser textureParser)
        {
            _textureParser = textureParser;
            _cadMaterial = cadMaterial;
            // Only Name and an empty EltadorMaterialData are set here; every other field keeps its
            // default unless an Apply* step for the material's type writes it.
            _material = new ArchicadMaterialData()
            {
                Name = cadMaterial.Name,
                EltadorMaterialData = new EltadorMaterialData()
            };
        }

        public ArchicadMaterialData DeconstructCadMaterial()
        {
            // Cases are tried top to bottom, so if one of these types derives from another, the
            // first matching case wins. Water skips the albedo, height and reflection steps. Every
            // branch ends with ApplyIlluminationSettings, so the emission fields are always
            // written. An unhandled type throws ArgumentOutOfRangeException and returns nothing.
            switch (_cadMaterial)
            {
                case GrassMaterial grassMaterial:
                    ApplyAlbedoSettings(grassMaterial.Albedo);
                    ApplyHeightSettings(grassMaterial.Height);
                    ApplyBasicReflectionSettings(grassMaterial.Reflection);
                    ApplyStrawSettings(grassMaterial.Straw);
                    ApplyIlluminationSettings();
                    _material.EltadorMaterialData.Type = MaterialType.Grass;
                    break;
                case WaterMaterial waterMaterial:
                    ApplyWaterMaterial(waterMaterial);
                    ApplyIlluminationSettings();
                    _material.EltadorMaterialData.Type = MaterialType.Water;
                    break;
                case FoliageMaterial foliageMaterial:
                    ApplyAlbedoSettings(foliageMaterial.Albedo);
                    ApplyHeightSettings(foliageMaterial.Height);
                    ApplyBasicReflectionSettings(foliageMaterial.Reflection);
                    ApplyMaskTransparencySettings(foliageMaterial.Transparency);
                    ApplyIlluminationSettings();
                    _material.EltadorMaterialData.Type = MaterialType.Foliage;
                    break;
                case ClearcoatMaterial clearcoatMaterial:
                    ApplyAlbedoSettings(clearcoatMaterial.Albedo);
                    ApplyHeightSettings(clearcoatMaterial.Height);
                    ApplyFullReflectionSettings(clearcoatMaterial.Reflection);
                    ApplyIlluminationSettings();
                    _material.EltadorMaterialData.Type = MaterialType.Clearcoat;
                    break;
                case CarpetMaterial carpetMaterial:
                    ApplyAlbedoSettings(carpetMaterial.Albedo);
                    ApplyHeightSettings(carpetMaterial.Height);
                    ApplyBasicReflectionSettings(carpetMaterial.Reflection);
                    ApplyStrawSettings(carpetMaterial.Straw);
                    ApplyIlluminationSettings();
                    _material.EltadorMaterialData.Type = MaterialType.Carpet;
                    break;
                case SelfIlluminatedMaterial selfIlluminatedMaterial:
                    ApplyAlbedoSettings(selfIlluminatedMaterial.Albedo);
                    ApplyHeightSettings(selfIlluminatedMaterial.Height);
                    ApplyBasicReflectionSettings(selfIlluminatedMaterial.Reflection);
                    ApplyMaskTransparencySettings(selfIlluminatedMaterial.Transparency);
                    ApplyIlluminationSettings(selfIlluminatedMaterial.Illumination);
                    _material.EltadorMaterialData.Type = MaterialType.SelfIlluminated;
                    break;
                case GlassMaterial glassMaterial:
                    ApplyAlbedoSettings(glassMaterial.Albedo);
                    ApplyHeightSettings(glassMaterial.Height);
                    ApplyBasicReflectionSettings(glassMaterial.Reflection);
                    // Runs after ApplyAlbedoSettings, here and for DefaultMaterial, so a frosted,
                    // alpha or texture transparency replaces the albedo tint. It writes null when
                    // its own tint is not an ExplicitColor.
                    ApplyTransparencySettings(glassMaterial.Transparency);
                    ApplyIlluminationSettings();
                    _material.EltadorMaterialData.Type = MaterialType.Glass;
                    break;
                case DefaultMaterial defaultMaterial:
                    ApplyAlbedoSettings(defaultMaterial.Albedo);
                    ApplyHeightSettings(defaultMaterial.Height);
                    ApplyFullReflectionSettings(defaultMaterial.Reflection);
                    ApplyTransparencySettings(defaultMaterial.Transparency);
                    ApplyIlluminationSettings();
                    _material.EltadorMaterialData.Type = MaterialType.Default;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(_cadMaterial));
            }

            return _material;
        }

        private void ApplyAlbedoSettings(AlbedoSettings albedo)
        {
            // Set before the switch, so a null albedo still gets 0.8 ambient and diffuse while
            // SurfaceRgb stays unset.
            _material.AmbientPc = AmbientPcDefault;
            _material.DiffusePc = DiffusePcDefault;

            switch (albedo)
            {
                // A colored texture applies the texture, surface color, tint and its own
                // ImageFade. A non-explicit color turns into the NaN surface color, and a
                // non-explicit tint leaves TintColor as it was.
                case ColoredTextureAlbedoSettings coloredAlbedoSettings:
                {
                    ApplyTextureProperties(coloredAlbedoSettings.Texture);
                    ApplyColor(coloredAlbedoSettings.Color as ExplicitColor);
                    ApplyTintColor(coloredAlbedoSettings.TintColor as ExplicitColor);
                    _material.EltadorMaterialData.ImageFade = coloredAlbedoSettings.ImageFade;
                    break;
                }
                // With a texture alone, the surface color is forced to the NaN marker and
                // ImageFade is fixed at 1.0.
                case TextureAlbedoSettings textureAlbedoSettings:
                {
                    ApplyTextureProperties(textureAlbedoSettings.Texture);
                    ApplyTintColor(textureAlbedoSettings.TintColor as ExplicitColor);
                    ApplyColor(null);
                    _material.EltadorMaterialData.ImageFade = 1.0;
                    break;
                }
                // With a color alone, no texture is applied, and ImageFade and TintColor keep
                // their earlier values.
                case ColorAlbedoSettings plainColorAlbedoSettings:
                {
                    ApplyColor(plainColorAlbedoSettings.Color as ExplicitColor);
                    break;
                }
                case null:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(albedo));
            }

            return;

            // Sets the diffuse texture and the native texture source first, then the native size
            // and rotation.
            void ApplyTextureProperties(Texture texture)
            {
                ApplyAlbedoTexture(texture);
                ApplyAlbedoTextureTransformationToNative(texture);
            }

            void ApplyTintColor(ExplicitColor explicitColor)
            {
                if (explicitColor != null)
                    _material.EltadorMaterialData.TintColor = explicitColor.Color;
            }

            void ApplyColor(ExplicitColor explicitColor)
            {
                if (explicitColor != null)
                {
                    _material.SurfaceRgb = ArchicadColorUtils.ToApiRgbColor(explicitColor.Color);
                }
                else
                {
                    _material.SurfaceRgb = NullSurfaceColor;
                }
            }
        }

        private void ApplyHeightSettings(HeightSettings height)
        {
            // Bump and displacement both store their amount in BumpAmount and differ only in
            // BumpMapKind, while a normal map stores Intensity in NormalMapIntensity. All three
            // put their texture in BumpTexture. A null height leaves every height field at its
            // default.
            switch (height)
            {
                case BumpHeightSettings bumpHeightSettings:
                    _material.EltadorMaterialData.BumpMapKind = BumpMapKind.Bump;
                    ApplyHeightTexture(bumpHeightSettings.BumpTexture);
                    _material.EltadorMaterialData.BumpAmount = bumpHeightSettings.Amount;
                    break;
                case NormalHeightSettings normalHeightSettings:
                    _material.EltadorMaterialData.BumpMapKind = BumpMapKind.Normal;
                    ApplyHeightTexture(normalHeightSettings.NormalTexture);
                    _material.EltadorMaterialData.NormalMapIntensity = normalHeightSettings.Intensity;
                    break;
                case DisplacementHeightSettings displacementHeightSettings:
                    _material.EltadorMaterialData.BumpMapKind = BumpMapKind.Displacement;
                    ApplyHeightTexture(displacementHeightSettings.DisplacementTexture);
                    _material.EltadorMaterialData.BumpAmount = displacementHeightSettings.Amount;
                    break;
                case null:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(height));
            }

            return;

            void ApplyHeightTexture(ImageTexture texture)
            {
                _material.EltadorMaterialData.BumpTexture = CadTextureParser.ToArchicadTexture(texture);
            }
        }

        private void ApplyBasicReflectionSettings(BasicReflectionSettings reflection)
        {
            // A null reflection also skips roughness, so SpecularPc and Shine stay unset.
            if (reflection == null)
                return;

            _material.SpecularPc = reflection.Specular;

            ApplyRoughnessSettings(reflection.Roughness);
        }

        private void ApplyRoughnessSettings(RoughnessSettings roughness)
        {
            // This is the fallback for Shine when there is no plain roughness value, so a texture
            // or null roughness gives (1 - 0.9) * 100 = 10. A plain roughness of 0.3 is stored as
            // 0.3 and gives Shine 70. A texture roughness only sets RoughnessTexture.
            var cadRoughness = 0.9;
            switch (roughness)
            {
                case PlainRoughnessSettings plainRoughnessSettings:
                    _material.EltadorMaterialData.Roughness = plainRoughnessSettings.Roughness;
                    cadRoughness = plainRoughnessSettings.Roughness;
                    break;
                case TextureRoughnessSettings textureRoughnessSettings:
                    _material.EltadorMaterialData.RoughnessTexture = CadTextureParser.ToArchicadTexture(textureRoughnessSettings.RoughnessTexture);
                    break;
                case null:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(roughness));
            }

            // Shine runs from 0 to 100, the inverse of roughness: 0 gives 100 and 1 gives 0.
            // Values outside 0 to 1 pass through as they are, so 1.2 gives -20.
            _material.Shine = (1 - cadRoughness) * 100.0;
        }

        private void ApplyStrawSettings(StrawSettings straw)
        {
            // A null straw leaves the grass height fields at their defaults.
            if (straw == null)
                return;

            _material.EltadorMaterialData.GrassHeight = straw.Height;
            _material.EltadorMaterialData.GrassHeightVariation = straw.HeightVariation;
        }

        private void ApplyWaterMaterial(WaterMaterial waterMaterial)
        {
            // A non-explicit water color gives the NaN surface color here and a null WaterColor
            // further down.
            if (waterMaterial.WaterColor is ExplicitColor plainColor)
            {
                _material.SurfaceRgb = ArchicadColorUtils.ToApiRgbColor(plainColor.Color);
            }
            else
            {
                _material.SurfaceRgb = NullSurfaceColor;
            }

            _material.AmbientPc = AmbientPcDefault;
            _material.DiffusePc = DiffusePcDefault;
            // Water has no reflection settings, so its specular percentage is the fixed 0.8.
            _material.SpecularPc = WaterSpecularPcDefault;

            // Without overrides, OverrideWindSettings and the wind values keep their defaults.
            if (waterMaterial.WindSettingsOverrides != null)
            {
                _material.EltadorMaterialData.OverrideWindSettings = true;
                _material.EltadorMaterialData.WindIntensity = waterMaterial.WindSettingsOverrides.Intensity;
                _material.EltadorMaterialData.WindDirectionAngle = waterMaterial.WindSettingsOverrides.DirectionAngle;
            }

            _material.EltadorMaterialData.WaterColor = waterMaterial.WaterColor as ExplicitColor;
            _material.EltadorMaterialData.WaveHeight = waterMaterial.WaveHeight;
            _material.EltadorMaterialData.WaveScale = waterMaterial.WaveScale;
            _material.EltadorMaterialData.CausticsIntensity = waterMaterial.CausticsIntensity;
        }

        private void ApplyMaskTransparencySettings(MaskTextureTransparencySettings transparency)
        {
            // Called even when transparency is null, in which case a null texture goes to
            // ToArchicadTexture. TranspPc, tint and refraction are never touched for the types
            // that use this.
            _material.EltadorMaterialData.MaskTexture = CadTextureParser.ToArchicadTexture(transparency?.MaskTexture);
        }

        private void ApplyFullReflectionSettings(FullReflectionSettings reflection)
        {
            if (reflection == null)
                return;

            _material.EltadorMaterialData.Metallic = reflection.Metallic;
            _material.SpecularPc = reflection.Specular;

            ApplyRoughnessSettings(reflection.Roughness);
        }

        /// <summary>
        /// The parameter defaults to null, so types called without an argument get black emission
        /// with zero attenuation.
        /// </summary>
        private void ApplyIlluminationSettings(IlluminationSettings illumination = null)
        {
            if (illumination == null)
            {
                _material.EmissionRgb = Black;
                _material.EmissionAtt = 0.0;
                return;
            }

            _material.EltadorMaterialData.EmissiveColor = illumination.Color;
            _material.EltadorMaterialData.EmissiveStrength = illumination.Strength;

            _material.EmissionRgb = ArchicadColorUtils.ToApiRgbColor(illumination.Color.Color);
            // The strength is stored unscaled in EltadorMaterialData, while the native attenuation
            // is that strength divided by ArchicadMaterialParameterDefaults.EmissionFactor.
            _material.EmissionAtt = illumination.Strength / ArchicadMaterialParameterDefaults.EmissionFactor;
        }

        private void ApplyTransparencySettings(TransparencySettings transparency)
        {
            // TranspPc is 1 - Opacity, so an opacity of 0.25 gives 0.75. IsSolidGlass is set true
            // for frosted glass, false for alpha, and left alone for texture transparency. Mask
            // transparency sets only the mask texture, and null changes nothing.
            switch (transparency)
            {
                case FrostedGlassTransparencySettings frostedGlassTransparencySettings:
                    _material.TranspPc = 1.0 - frostedGlassTransparencySettings.Opacity;
                    _material.EltadorMaterialData.TintColor = frostedGlassTransparencySettings.TintColor as ExplicitColor;
                    _material.EltadorMaterialData.IndexOfRefraction = frostedGlassTransparencySettings.RefractiveIndex;
                    _material.EltadorMaterialData.IsSolidGlass = true;
                    break;
                case TransparencyTextureTransparencySettings transparencyTextureTransparencySettings:
                    _material.TranspPc = 1.0 - transparencyTextureTransparencySettings.Opacity;
                    _material.EltadorMaterialData.TintColor = transparencyTextureTransparencySettings.TintColor as ExplicitColor;
                    _material.EltadorMaterialData.IndexOfRefraction = transparencyTextureTransparencySettings.RefractiveIndex;
                    ApplyTransparencyTexture(transparencyTextureTransparencySettings.TransparencyTexture);
                    break;
                case MaskTextureTransparencySettings maskTextureTransparencySettings:
                    ApplyTransparencyTexture(maskTextureTransparencySettings.MaskTexture);
                    break;
                case AlphaTransparencySettings alphaTransparencySettings:
                    _material.TranspPc = 1.0 - alphaTransparencySettings.Opacity;
                    _material.EltadorMaterialData.TintColor = alphaTransparencySettings.TintColor as ExplicitColor;
                    _material.EltadorMaterialData.IndexOfRefraction = alphaTransparencySettings.RefractiveIndex;
                    _material.EltadorMaterialData.IsSolidGlass = false;
                    break;
                case null:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(transparency));
            }
        }

        /// <summary>
        /// A transparency texture and a mask texture share the same output field, MaskTexture.
        /// </summary>
        private void ApplyTransparencyTexture(ImageTexture transparencyTexture)
        {
            _material.EltadorMaterialData.MaskTexture = CadTextureParser.ToArchicadTexture(transparencyTexture);
        }

        private void ApplyAlbedoTexture(Texture texture)
        {
            // For a video, the native texture location and content come from its thumbnail source,
            // while DiffuseTexture gets the full video texture. An image uses its own source for
            // both. A null texture changes nothing.
            switch (texture)
            {
                case VideoTexture videoTexture:
                    ApplyTextureSourceToNative(videoTexture.ThumbnailSource);
                    _material.EltadorMaterialData.DiffuseTexture = CadTextureParser.ToArchicadTexture(videoTexture);
                    break;
                case ImageTexture imageTexture:
                    ApplyTextureSourceToNative(imageTexture.ImageSource);
                    _material.EltadorMaterialData.DiffuseTexture = CadTextureParser.ToArchicadTexture(imageTexture);
                    break;
                case null:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(texture));
            }
        }

        private void ApplyAlbedoTextureTransformationToNative(Texture texture)
        {
            if (texture == null)
                return;

            // An explicit transformation is split into width, height and rotation. Any other
            // value, including null, starts a size lookup.
            switch (texture.Transformation)
            {
                case ExplicitTransformation explicitTransformation:
                    var decomposedTransformation = TextureTransformationHelper.DecomposeTransformation(explicitTransformation);
                    ApplyTextureTransformationToNative(decomposedTransformation);
                    break;
                default:
                {
                    // When a size is measured, it becomes the native X and Y size with rotation
                    // 0.0. The texture's Transformation is then overwritten with it, so parsing
                    // changes the input CAD material. Otherwise the size falls back to 1.0 by 1.0.
                    if (TryGetTextureSizeForVideo(out var size))
                    {
                        DecomposedTransformation newTransformation = new(size.x, size.y, DefaultTextureTransformation.RotationAngle);
                        ApplyTextureTransformationToNative(newTransformation);
                        texture.Transformation = TextureTransformationHelper.GetTransformationDouble(newTransformation);
                    }
                    else
                    {
                        ApplyTextureTransformationToNative(DefaultTextureTransformation);
                    }

                    break;
                }
            }

            return;

            // For a video, the size is measured from its thumbnail's path; any other texture is
            // passed to the parser directly.
            bool TryGetTextureSizeForVideo(out GlmSharp.dvec2 size)
            {
                if (texture is VideoTexture videoTexture)
                {
                    var thumbnailImage = videoTexture.ThumbnailSource.GetTexturePath();
                    return _textureParser.TryGetScaledTextureSize(thumbnailImage, out size);
                }

                return _textureParser.TryGetScaledTextureSize(texture, out size);
            }
        }

        private void ApplyTextureTransformationToNative(DecomposedTransformation transformation)
        {
            _material.XSize = transformation.Width;
            _material.YSize = transformation.Height;
            _material.RotAng = transformation.RotationAngle;
        }

        /// <summary>
        /// The source is dereferenced here, so the image or thumbnail source passed in must not be
        /// null.
        /// </summary>
        private void ApplyTextureSourceToNative(TextureSource textureSource)
        {
            var texturePath = textureSource.GetTexturePath();
            var textureContent = textureSource.GetTextureContent();

            // TextureLocation falls back to the filename hint when the source has no path, and
            // TextureContent becomes null when the source yields no content.
            _material.TextureLocation = texturePath ?? textureSource.GetTextureFilenameHint();
            _material.TextureContent = textureContent?.Data;
        }
    }
}
