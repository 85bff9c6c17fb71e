/*
 * Converts one Archicad material into a renderer Material whose class is chosen by its Eltador
 * Type. CreateCadMaterial wraps the build in a catch-all, so an exception from any step is logged
 * and the build returns a named fallback material instead. Each material class is assembled from
 * Parse helpers. They read Archicad surface values (SurfaceRgb, SpecularPc, TranspPc) and the
 * Eltador data, and leave texture lookup to ArchicadTextureParser. The parser also writes to the
 * shared ArchicadMaterialData: the albedo step can clear bump, roughness and mask textures, and
 * the later height and roughness steps see that change.
 */
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.ArchicadApi.Materials.Colors;
using Eltador.Archicad.ArchicadApi.Materials.Textures;
using Eltador.Archicad.Plugin.Materials.Colors;
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.Cad.Materials;
using Eltador.Materials;

namespace Eltador.Archicad.Plugin.Materials;

/// <summary>
/// Turns one Archicad material, whose Eltador data must already be set, into a typed renderer
/// material.
/// </summary>
public class ArchicadMaterialParser
{
    /// <summary>
    /// Read throughout and also modified, because ParseAlbedoProperties rewrites texture fields of
    /// its EltadorMaterialData.
    /// </summary>
    private readonly ArchicadMaterialData _material;
    private readonly ArchicadTextureParser _textureParser;
    private readonly ILogger _logger;

    public ArchicadMaterialParser(
        ArchicadMaterialData material, 
        ArchicadTextureParser textureParser, 
        ILogger logger)
    {
        _material = material;
        _textureParser = textureParser;
        _logger = logger;
    }
    
    /// <summary>
    /// Name is set inside the try, after the typed build. The catch path passes the same name to
    /// the fallback, so the result always carries the Archicad material's name.
    /// </summary>
    public Material CreateCadMaterial()
    {
        Material portedMaterial;
        
        try
        {
            portedMaterial = CreateTypedCadMaterial();
            portedMaterial.Name = _material.Name;
        }
        catch (Exception exception)
        {
            // Catches every exception type. That includes a NullReferenceException when
            // EltadorMaterialData is null, which happens if the data was never initialised.
            portedMaterial = MaterialConstants.CreateFallbackMaterial(_material.Name);
            
            _logger.LogException(
                exception,
                $"Failed to parse material \"{_material.Name}\". Using the fallback material instead.");
        }

        return portedMaterial;
    }

    /// <summary>
    /// The Eltador Type decides which material class and which settings are built. A type not
    /// listed here throws, and that exception becomes the fallback material.
    /// </summary>
    private Material CreateTypedCadMaterial()
    {
        // Object initializers run in written order, so ParseAlbedoProperties runs before
        // ParseHeightProperties and ParseRoughnessSettings. Their reads therefore see any texture
        // fields the albedo step just cleared.
        return _material.EltadorMaterialData.Type switch
        {
            MaterialType.Grass => new GrassMaterial
            {
                Albedo = ParseAlbedoProperties(),
                Height = ParseHeightProperties(),
                Reflection = ParseBasicReflectionProperties(),
                Straw = ParseStrawProperties()
            },
            MaterialType.Water => ParseWaterProperties(),
            MaterialType.Foliage => new FoliageMaterial
            {
                Albedo = ParseAlbedoProperties(),
                Height = ParseHeightProperties(),
                Reflection = ParseBasicReflectionProperties(),
                Transparency = ParseMaskTransparencyProperties()
            },
            MaterialType.Clearcoat => new ClearcoatMaterial
            {
                Albedo = ParseAlbedoProperties(),
                Height = ParseHeightProperties(),
                Reflection = ParseFullReflectionProperties()
            },
            MaterialType.Carpet => new CarpetMaterial
            {
                Albedo = ParseAlbedoProperties(),
                Height = ParseHeightProperties(),
                Reflection = ParseBasicReflectionProperties(),
                Straw = ParseStrawProperties()
            },
            MaterialType.SelfIlluminated => new SelfIlluminatedMaterial
            {
                Albedo = ParseAlbedoProperties(),
                Height = ParseHeightProperties(),
                Reflection = ParseBasicReflectionProperties(),
                Transparency = ParseMaskTransparencyProperties(),
                Illumination = ParseIlluminationProperties()
            },
            MaterialType.Glass => new GlassMaterial
            {
                Albedo = ParseAlbedoProperties(),
                Height = ParseHeightProperties(),
                Reflection = ParseBasicReflectionProperties(),
                Transparency = ParseGlassTransparencyProperties()
            },
            MaterialType.Default => IsImplicitSelfIlluminatedMaterial(_material.EltadorMaterialData)
                ? new SelfIlluminatedMaterial
                {
                    Albedo = ParseAlbedoProperties(),
                    Height = ParseHeightProperties(),
                    Reflection = ParseBasicReflectionProperties(),
                    Transparency = ParseMaskTransparencyProperties(),
                    Illumination = ParseIlluminationProperties()
                }
                : new DefaultMaterial
                {
                    Albedo = ParseAlbedoProperties(),
                    Height = ParseHeightProperties(),
                    Reflection = ParseFullReflectionProperties(),
                    Transparency = ParseTransparencyProperties()
                },
            _ => throw new ArgumentOutOfRangeException(nameof(_material.EltadorMaterialData.Type), _material.EltadorMaterialData.Type, null)
        };
    }

    /// <summary>
    /// A Default-type material becomes self-illuminated only when its data exists, its emissive
    /// color passes ColorQualifiesForEmission, and its strength is above zero. For example, a
    /// strength of 0 yields a DefaultMaterial even when the color qualifies.
    /// </summary>
    private static bool IsImplicitSelfIlluminatedMaterial(EltadorMaterialData? material)
    {
        return material is not null
               && ArchicadColorUtils.ColorQualifiesForEmission(material.EmissiveColor)
               && material.EmissiveStrength > 0;
    }

    /// <summary>
    /// Returns a flat color from SurfaceRgb when no diffuse image texture can be made. Otherwise it
    /// returns a textured albedo that keeps that color together with the tint and image fade.
    /// </summary>
    private AlbedoSettings ParseAlbedoProperties()
    {
        // Copies inversion and brightness from the Eltador diffuse texture onto the image texture
        // when that entry exists. It returns the same texture object it was given.
        Texture? ApplyEltadorData(ImageTexture targetTexture)
        {
            if (_material.EltadorMaterialData.DiffuseTexture is not null)
            {
                targetTexture.IsInverted = _material.EltadorMaterialData.DiffuseTexture.IsInverted;
                targetTexture.Brightness = _material.EltadorMaterialData.DiffuseTexture.Brightness;
            }

            return targetTexture;
        }

        // Drops a texture whose file path equals the diffuse texture's path. For example, a bump
        // "wood.jpg" beside a diffuse "wood.jpg" becomes null. When both paths are null they also
        // count as equal, and the result is null.
        ArchicadTexture? GetValidEltadorTexture(ArchicadTexture? target)
        {
            return target?.Filepath == _material.EltadorMaterialData.DiffuseTexture?.Filepath
                ? null
                : target;
        }

        var color = _material.SurfaceRgb.ToDvec3();
        
        // Reached with no usable diffuse image. The clearing below is written back into the shared
        // Eltador data, so it stays for every later step and after this call.
        if (_textureParser.NativeToImageTexture(_material, _material.EltadorMaterialData.DiffuseTexture) is not { } imageTexture)
        {
            _material.EltadorMaterialData.BumpTexture = GetValidEltadorTexture(_material.EltadorMaterialData.BumpTexture);
            _material.EltadorMaterialData.RoughnessTexture = GetValidEltadorTexture(_material.EltadorMaterialData.RoughnessTexture);
            _material.EltadorMaterialData.MaskTexture = GetValidEltadorTexture(_material.EltadorMaterialData.MaskTexture);

            return new ColorAlbedoSettings
            {
                Color = color
            };
        }

        // A video texture is tried first. Only when it is null are inversion and brightness
        // applied, so a video texture does not get them.
        var texture = _textureParser.ToVideoTexture(_material.EltadorMaterialData.DiffuseTexture, imageTexture)
                      ?? ApplyEltadorData(imageTexture);
        
        var colorTint = _material.EltadorMaterialData.TintColor;
        var imageFade = _material.EltadorMaterialData.ImageFade;

        return new ColoredTextureAlbedoSettings
        {
            Texture = texture,
            ImageFade = imageFade,
            Color = color,
            TintColor = colorTint
        };
    }

    /// <summary>
    /// Returns null when the bump entry yields no image texture. Otherwise BumpMapKind picks the
    /// settings class: Normal uses NormalMapIntensity, and the other kinds use BumpAmount. An
    /// unknown kind throws, and CreateCadMaterial turns that into the fallback material.
    /// </summary>
    private HeightSettings? ParseHeightProperties()
    {
        if (_textureParser.ToImageTexture(_material.EltadorMaterialData.BumpTexture) is not { } texture)
            return null;
        
        return _material.EltadorMaterialData.BumpMapKind switch
        {
            BumpMapKind.Unspecified => new UnspecifiedHeightSettings
            {
                Texture = texture,
                Height = _material.EltadorMaterialData.BumpAmount
            },
            BumpMapKind.Bump => new BumpHeightSettings
            {
                BumpTexture = texture,
                Amount = _material.EltadorMaterialData.BumpAmount
            },
            BumpMapKind.Normal => new NormalHeightSettings
            {
                NormalTexture = texture,
                Intensity = _material.EltadorMaterialData.NormalMapIntensity
            },
            BumpMapKind.Displacement => new DisplacementHeightSettings
            {
                DisplacementTexture = texture,
                Amount = _material.EltadorMaterialData.BumpAmount
            },
            _ => throw new ArgumentOutOfRangeException(nameof(_material.EltadorMaterialData.BumpMapKind), _material.EltadorMaterialData.BumpMapKind.ToString())
        };
    }

    private BasicReflectionSettings ParseBasicReflectionProperties()
    {
        return new BasicReflectionSettings
        {
            Specular = _material.SpecularPc,
            Roughness = ParseRoughnessSettings()
        };
    }

    /// <summary>
    /// Differs from the basic settings only by adding Metallic. Only Clearcoat and non-emissive
    /// Default materials take this path.
    /// </summary>
    private FullReflectionSettings ParseFullReflectionProperties()
    {
        return new FullReflectionSettings
        {
            Metallic = _material.EltadorMaterialData.Metallic,
            Specular = _material.SpecularPc,
            Roughness = ParseRoughnessSettings()
        };
    }

    private StrawSettings ParseStrawProperties()
    {
        return new StrawSettings
        {
            Height = _material.EltadorMaterialData.GrassHeight,
            HeightVariation = _material.EltadorMaterialData.GrassHeightVariation
        };
    }

    /// <summary>
    /// Water reads no textures or albedo. Wind overrides are built only when OverrideWindSettings
    /// is set, and are null otherwise.
    /// </summary>
    private WaterMaterial ParseWaterProperties()
    {
        return new WaterMaterial
        {
            WaterColor = _material.EltadorMaterialData.WaterColor,
            WindSettingsOverrides = _material.EltadorMaterialData.OverrideWindSettings ? new WindSettings
            {
                Intensity = _material.EltadorMaterialData.WindIntensity,
                DirectionAngle = _material.EltadorMaterialData.WindDirectionAngle
            } : null,
            WaveHeight = _material.EltadorMaterialData.WaveHeight,
            WaveScale = _material.EltadorMaterialData.WaveScale,
            CausticsIntensity = _material.EltadorMaterialData.CausticsIntensity
        };
    }

    /// <summary>
    /// Used by Foliage and SelfIlluminated materials. Without a transparency texture there is no
    /// transparency at all, rather than a plain opacity.
    /// </summary>
    private MaskTextureTransparencySettings? ParseMaskTransparencyProperties()
    {
        if (_textureParser.ParseTransparencyTexture(_material) is not { } imageTexture)
            return null;

        return new MaskTextureTransparencySettings
        {
            MaskTexture = imageTexture
        };
    }
    
    private TransparencySettings ParseTransparencyProperties()
    {
        // Opacity is 1 minus TranspPc, so a TranspPc of 0.25 gives 0.75.
        var opacity = 1 - _material.TranspPc;
        var tintColor = _material.EltadorMaterialData.TintColor;
        var refractiveIndex = _material.EltadorMaterialData.IndexOfRefraction;

        // With no transparency texture, IsSolidGlass chooses frosted glass over plain alpha. Both
        // keep opacity, refractive index and tint.
        if (_textureParser.ParseTransparencyTexture(_material) is not { } imageTexture)
        {
            if (_material.EltadorMaterialData.IsSolidGlass)
            {
                return new FrostedGlassTransparencySettings
                {
                    Opacity = opacity,
                    RefractiveIndex = refractiveIndex,
                    TintColor = tintColor
                };
            }

            return new AlphaTransparencySettings
            {
                Opacity = opacity,
                RefractiveIndex = refractiveIndex,
                TintColor = tintColor
            };
        }

        // When MaterialThresholds accepts this opacity as a mask, the texture becomes a pure mask
        // and the opacity, tint and refractive index are dropped.
        if (MaterialThresholds.IsTransparancyMask(opacity))
        {
            return new MaskTextureTransparencySettings
            {
                MaskTexture = imageTexture
            };
        }
        
        return new TransparencyTextureTransparencySettings
        {
            Opacity = opacity,
            TintColor = tintColor,
            RefractiveIndex = refractiveIndex,
            TransparencyTexture = imageTexture
        };
    }

    /// <summary>
    /// Same as ParseTransparencyProperties but without the mask branch, so a found texture always
    /// yields TransparencyTextureTransparencySettings. Both other settings classes returned here
    /// must be assignable to AlphaTransparencySettings, which the return type requires.
    /// </summary>
    private AlphaTransparencySettings? ParseGlassTransparencyProperties()
    {
        var opacity = 1 - _material.TranspPc;
        var tintColor = _material.EltadorMaterialData.TintColor;
        var refractiveIndex = _material.EltadorMaterialData.IndexOfRefraction;
        
        if (_textureParser.ParseTransparencyTexture(_material) is not { } imageTexture)
        {
            if (_material.EltadorMaterialData.IsSolidGlass)
            {
                return new FrostedGlassTransparencySettings
                {
                    Opacity = opacity,
                    RefractiveIndex = refractiveIndex,
                    TintColor = tintColor
                };
            }

            return new AlphaTransparencySettings
            {
                Opacity = opacity,
                RefractiveIndex = refractiveIndex,
                TintColor = tintColor
            };
        }

        return new TransparencyTextureTransparencySettings
        {
            Opacity = opacity,
            TintColor = tintColor,
            RefractiveIndex = refractiveIndex,
            TransparencyTexture = imageTexture
        };
    }

    /// <summary>
    /// A roughness image texture takes priority. The scalar Roughness, including a value set by a
    /// keyword preset, is used only when no texture is produced.
    /// </summary>
    private RoughnessSettings ParseRoughnessSettings()
    {
        if (_textureParser.ToImageTexture(_material.EltadorMaterialData.RoughnessTexture) is { } roughnessTexture)
        {
            return new TextureRoughnessSettings
            {
                RoughnessTexture = roughnessTexture
            };
        }
        
        return new PlainRoughnessSettings
        {
            Roughness = _material.EltadorMaterialData.Roughness
        };
    }

    /// <summary>
    /// Uses the Eltador emissive color when it is set, and otherwise asks the Archicad material for
    /// a valid emissive color. Strength always comes from the Eltador data.
    /// </summary>
    private IlluminationSettings ParseIlluminationProperties()
    {
        return new IlluminationSettings
        {
            Color = _material.EltadorMaterialData.EmissiveColor ?? _material.GetValidEmissiveColor(),
            Strength = _material.EltadorMaterialData.EmissiveStrength
        };
    }
}
