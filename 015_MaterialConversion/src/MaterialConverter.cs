/*
 * Turns material descriptions into renderer bundles, each pairing material parameters with texture
 * slot parameters, and moves material settings between a Material's attached data and a
 * MaterialDefinition. ReadRecord handles an emissive resource and CreateRecord a surface material
 * with optional texture paths. CreateBundleWithTint runs a MaterialDefinition through
 * ConvertToMaterialParams and ConvertToTextureParams. CreateElement builds a definition from a
 * Material's Attached object, falling back to name-keyword defaults when it is null, then lets the
 * mapper classes pull shader settings into it. WriteRecord does the reverse: it pushes settings
 * through the same mappers and then copies the definition's fields into Attached.
 */
using System;

using Eltador.Materials;
using Eltador.RendererApi;

using GlmSharp;

namespace MaterialConversion;

/// <summary>
/// Holds no instance state; the only shared data is the static keyword family list below.
/// </summary>
public sealed class MaterialConverter : IRecordStore
{
    /// <summary>
    /// Keyword families passed to KeywordApplier so a material's name can adjust its parameters;
    /// CreateRecord and CreateFromName both use this one array, so both paths apply the same
    /// families.
    /// </summary>
    private static readonly MaterialKeywordFamily[] keywordFamilies =
    [
        MaterialKeywordFamily.Wall,
        MaterialKeywordFamily.Outdoor
    ];

    /// <summary>
    /// Builds a glow-only bundle by copying the resource's colour channels and brightness, narrowed
    /// to float, into the emissive fields of default parameters; textures stay at their defaults.
    /// </summary>
    public MaterialBundle ReadRecord(EmissiveResource material)
    {
        var glowMaterialParameters = MaterialParameter.Default;
        glowMaterialParameters.emissiveColorR = (float)material.Color.r;
        glowMaterialParameters.emissiveColorG = (float)material.Color.g;
        glowMaterialParameters.emissiveColorB = (float)material.Color.b;
        glowMaterialParameters.emissiveStrength = (float)material.Brightness;
        // Opacity is forced to 0 whatever the default parameters hold.
        glowMaterialParameters.opacity = 0;
        return new MaterialBundle
        {
            Texture = TextureParams.Default,
            Material = glowMaterialParameters,
        };
    }

    /// <summary>
    /// Each texture argument that is null or empty leaves its slot at the default and skips the
    /// material values tied to it; with only a bump path, for example, bumpAmount comes from
    /// BumpAmplitude while roughness and specular keep their defaults. Keyword adjustment runs
    /// last, so it sees and can override everything set above.
    /// </summary>
    public MaterialBundle CreateRecord(SurfaceMaterial material, string diffuseTexture,
        string maskTexture, string bumpTexture, string roughnessTexture)
    {
        var materialParams = MaterialParameter.Default;
        // The colour is converted once; its alpha becomes the opacity unless the mask branch below
        // replaces it.
        var color = ColorMath.ToSinglePrecision(material.Color);
        materialParams.diffuseColorR = color.r;
        materialParams.diffuseColorG = color.g;
        materialParams.diffuseColorB = color.b;
        materialParams.opacity = color.a;

        var textureParams = TextureParams.Default;
        if (!string.IsNullOrEmpty(diffuseTexture))
        {
            // With a diffuse texture, the tint takes the same colour as the diffuse channels and
            // imageFade is set to 1; every slot filled in this method gets only the Y-flip matrix,
            // with no UV scaling.
            materialParams.imageFade = 1;
            materialParams.tintColorR = color.r;
            materialParams.tintColorG = color.g;
            materialParams.tintColorB = color.b;
            textureParams.DiffuseTexture.File = diffuseTexture;
            textureParams.DiffuseTexture.Transformation = TextureParameterHelper.YFlipMatrix;
        }

        if (!string.IsNullOrEmpty(maskTexture))
        {
            // Opacity can be assigned up to three times and the last one wins: colour alpha, then
            // MaterialOpacity for any mask, then 0.9499f for a multi-channel mask. The alpha
            // channel is chosen as the mask source only when the mask has multiple channels and
            // one of them is alpha.
            materialParams.opacity = RenderDefaults.MaterialOpacity;
            textureParams.MaskTexture.File = maskTexture;
            textureParams.MaskTexture.Transformation = TextureParameterHelper.YFlipMatrix;
            if (TextureParameterHelper.HasMultipleChannels(material.Mask))
            {
                materialParams.opacity = 0.9499f;

                if (TextureParameterHelper.HasAlphaChannel(material.Mask))
                {
                    textureParams.MaskTexture.Source = TextureSlotParams.SourceChannel.Alpha;
                }
            }
        }

        if (!string.IsNullOrEmpty(bumpTexture))
        {
            materialParams.bumpAmount = (float)material.BumpAmplitude;
            textureParams.BumpTexture.File = bumpTexture;
            textureParams.BumpTexture.Transformation = TextureParameterHelper.YFlipMatrix;
        }

        if (!string.IsNullOrEmpty(roughnessTexture))
        {
            materialParams.roughness = (float)material.ReflectionRoughness;
            materialParams.specular = (float)material.ReflectionAmplitude;
            textureParams.RoughnessTexture.File = roughnessTexture;
            textureParams.RoughnessTexture.Transformation = TextureParameterHelper.YFlipMatrix;
            // The roughness slot is the only slot in this method marked inverted.
            textureParams.RoughnessTexture.IsInverted = true;
        }

        // The applier takes the parameters by ref, so any change it makes lands in the bundle
        // returned below.
        KeywordApplier.AdjustMaterialForKeywords(ref materialParams, material.Name, keywordFamilies);

        return new MaterialBundle { Material = materialParams, Texture = textureParams };
    }

    /// <summary>
    /// The free-space colour replaces any tint, water or diffuse colour equal to transparent white;
    /// texture paths may be null, which leaves their slots at defaults.
    /// </summary>
    public MaterialBundle CreateBundleWithTint(MaterialDefinition material, dvec4 freeSpaceToSpaceColor,
        string? diffuseTexture, string? maskTexture, string? bumpTexture,
        string? roughnessTexture)
    {
        var materialParams = ConvertToMaterialParams(material, freeSpaceToSpaceColor);
        var textureParams = ConvertToTextureParams(material, diffuseTexture, maskTexture, bumpTexture, roughnessTexture);
        return new MaterialBundle
        {
            Material = materialParams,
            Texture = textureParams
        };
    }

    /// <summary>
    /// FromAttached must run first, because the four mappers then pull settings from the Material
    /// into the definition it returns; the optional colour reaches only the colour mapper.
    /// </summary>
    public MaterialDefinition CreateElement(Material localVwMaterial, System.Windows.Media.Color? freeSpaceToSpaceColor = default)
    {
        var newLocalMaterial = FromAttached(localVwMaterial.Attached, localVwMaterial.Name);
        MaterialColorMapper.ApplyColorSettings(localVwMaterial, newLocalMaterial, freeSpaceToSpaceColor);
        BumpMapConverter.CopyBumpToSettings(localVwMaterial, newLocalMaterial);
        MaterialTransparencyMapper.PullTransparencyShader(localVwMaterial, newLocalMaterial);
        MaterialReflectivityMapper.PullReflectivityShader(localVwMaterial, newLocalMaterial);

        return newLocalMaterial;
    }

    /// <summary>
    /// Attached is created when null before anything runs, so the merge at the end always has a
    /// target; since the merge comes last, the fields it copies end up equal to the definition's
    /// values.
    /// </summary>
    public void WriteRecord(MaterialDefinition newLocalMaterial, Material localVwMaterial)
    {
        localVwMaterial.Attached = localVwMaterial.Attached ?? new AttachedObject();
        MaterialColorMapper.PushColorShader(newLocalMaterial, localVwMaterial);
        BumpMapConverter.ApplyBumpToMaterial(newLocalMaterial, localVwMaterial);
        MaterialTransparencyMapper.PushTransparencyShader(newLocalMaterial, localVwMaterial);
        MaterialReflectivityMapper.PushReflectivityShader(newLocalMaterial, localVwMaterial);
        MergeAttachedIntoData(newLocalMaterial, localVwMaterial.Attached);
    }

    /// <summary>
    /// Diffuse alpha is not used; opacity comes from the definition's Opacity property instead.
    /// </summary>
    private static MaterialParameter ConvertToMaterialParams(MaterialDefinition localVwMaterial, dvec4 freeSpaceToSpaceColor)
    {
        var diffuse = localVwMaterial.DiffuseColor;
        var tintColor = localVwMaterial.TintColor;
        var waterColor = localVwMaterial.WaterColor;

        // Each of tint, water and diffuse that equals transparent white takes the free-space
        // colour.
        if (tintColor == MaterialColorMapper.TransparentWhite)
        {
            // The dvec4 free-space colour is converted to a media colour so it can stand in for
            // the stored colour.
            tintColor = ColorMath.ToMediaColor(freeSpaceToSpaceColor);
        }
        if (waterColor == MaterialColorMapper.TransparentWhite)
        {
            waterColor = ColorMath.ToMediaColor(freeSpaceToSpaceColor);
        }
        if (diffuse == MaterialColorMapper.TransparentWhite)
        {
            diffuse = ColorMath.ToMediaColor(freeSpaceToSpaceColor);
        }

        // Prepare core values
        var materialParams = MaterialParameter.Default;
        // The mapped renderer enum is stored as its ulong value.
        materialParams.materialType = (ulong)MaterialTypeMapper.ToRendererMaterialType(localVwMaterial.Type);
        materialParams.diffuseColorR = ByteConverter.Normalize((float)diffuse.R);
        materialParams.diffuseColorG = ByteConverter.Normalize((float)diffuse.G);
        materialParams.diffuseColorB = ByteConverter.Normalize((float)diffuse.B);
        materialParams.imageFade = (float)localVwMaterial.ImageFade;
        materialParams.bumpMapKind = localVwMaterial.BumpMapType;
        // Only one of the two stored bump values reaches the renderer: Normal mode with
        // NormalMapIntensity 1 and BumpAmount 0.3 gives bumpAmount 1, and any other mode gives
        // 0.3.
        if (localVwMaterial.BumpMapType == BumpMapMode.Normal)
        {
            materialParams.bumpAmount = (float)localVwMaterial.NormalMapIntensity;
        }
        else
        {
            materialParams.bumpAmount = (float)localVwMaterial.BumpAmount;
        }

        materialParams.doubleSided = localVwMaterial.IsDoubleSided;
        materialParams.emissiveColorR = ByteConverter.Normalize((float)localVwMaterial.EmissiveColor.R);
        materialParams.emissiveColorG = ByteConverter.Normalize((float)localVwMaterial.EmissiveColor.G);
        materialParams.emissiveColorB = ByteConverter.Normalize((float)localVwMaterial.EmissiveColor.B);
        materialParams.emissiveStrength = (float)localVwMaterial.EmissiveStrength;
        materialParams.tintColorR = ByteConverter.Normalize((float)tintColor.R);
        materialParams.tintColorG = ByteConverter.Normalize((float)tintColor.G);
        materialParams.tintColorB = ByteConverter.Normalize((float)tintColor.B);
        materialParams.opacity = (float)localVwMaterial.Opacity;
        materialParams.refraction = (float)localVwMaterial.IndexOfRefraction;
        materialParams.isSolidGlass = localVwMaterial.IsSolidGlass;
        materialParams.specular = (float)localVwMaterial.Specular;
        materialParams.roughness = (float)localVwMaterial.Roughness;
        materialParams.metallic = (float)localVwMaterial.Metallic;
        // The water parameters receive the water colour after the transparent-white substitution
        // above.
        materialParams.waterParams = WaterSettingsConverter.ToWaterParams(localVwMaterial, waterColor);
        materialParams.grassParams = ConvertGrassParams(localVwMaterial);
        return materialParams;
    }

    /// <summary>
    /// A non-empty video path overrides the diffuse texture argument, then each of the four slots
    /// is filled by the local Convert.
    /// </summary>
    private static TextureParams ConvertToTextureParams(MaterialDefinition localVwMaterial, string? diffuseTexture,
        string? maskTexture, string? bumpTexture, string? roughnessTexture)
    {
        if (!string.IsNullOrEmpty(localVwMaterial.VideoFilePath))
        {
            diffuseTexture = localVwMaterial.VideoFilePath;
        }

        var textureParams = TextureParams.Default;
        Convert(ref textureParams.DiffuseTexture, diffuseTexture,
            localVwMaterial.DiffuseTextureParameters);
        Convert(ref textureParams.BumpTexture, bumpTexture,
            localVwMaterial.BumpTextureParameters);
        Convert(ref textureParams.MaskTexture, maskTexture,
            localVwMaterial.MaskTextureParameters);
        Convert(ref textureParams.RoughnessTexture, roughnessTexture,
            localVwMaterial.RoughnessTextureParameters);

        return textureParams;

        // <summary>
        // Takes a texture file path and converts it to a TextureSlotParams struct,
        // filling in all necessary textureParams according to underlying <paramref name="textureParameters"/>.
        // </summary>
        void Convert(ref TextureSlotParams target, string? textureFile,
            TextureParameters? textureParameters)
        {
            // A slot stays at its default when its parameters are null or its file is empty; this
            // also covers a video path when DiffuseTextureParameters is null.
            if (textureParameters == null
                || string.IsNullOrEmpty(textureFile)) return;

            target.File = textureFile;
            target.IsInverted = textureParameters.IsInverted;
            target.Brightness = (float)textureParameters.Brightness;

            var uvScaling = mat3.Identity;

            // The UV transform has three levels of precedence: the slot's own explicit transform,
            // then the diffuse slot's explicit transform, then identity. A bump slot without its
            // own transform therefore follows an explicit diffuse transform.
            if (textureParameters.UseExplicitTransformation)
            {
                uvScaling = TransformFactory.Create(textureParameters.Width,
                    textureParameters.Height,
                    textureParameters.Rotation);
            }
            else if (localVwMaterial.DiffuseTextureParameters is { UseExplicitTransformation: true } dtParams)
            {
                uvScaling = TransformFactory.Create(dtParams.Width, dtParams.Height, dtParams.Rotation);
            }

            // The Y-flip is the left factor of the product, and matrix order matters, so swapping
            // the operands changes the result.
            target.Transformation = TextureParameterHelper.YFlipMatrix * uvScaling;
        }
    }

    /// <summary>
    /// Height and variation are copied first; for the Grass type the struct is then passed to
    /// ApplyGrassDefaults and replaced by its result.
    /// </summary>
    private static GrassParams ConvertGrassParams(MaterialDefinition localVwMaterial)
    {
        var grassParams = GrassParams.Default;
        grassParams.Height = (float)localVwMaterial.GrassHeight;
        grassParams.HeightVariation = (float)localVwMaterial.GrassHeightVariation;
        if (localVwMaterial.Type == EltadorMaterialType.Grass)
        {
            grassParams = GrassParamsFactory.ApplyGrassDefaults(grassParams);
        }

        return grassParams;
    }

    /// <summary>
    /// Default parameters are keyword-adjusted by the name, and the definition is built from the
    /// adjusted values, with its type mapped from them. Colours come from RenderDefaults instead of
    /// the parameters, while ImageFade and NormalMapIntensity are fixed at 1 and the bump mode at
    /// Bump.
    /// </summary>
    internal static MaterialDefinition CreateFromName(string name)
    {
        var materialParameter = CreateDefaultParameters();
        KeywordApplier.AdjustMaterialForKeywords(ref materialParameter, name, keywordFamilies);
        var material = new MaterialDefinition
        {
            Type = MaterialTypeMapper.ToMaterialType(materialParameter),
            IsDoubleSided = materialParameter.doubleSided,
            DiffuseColor = RenderDefaults.HighlightColor,
            ImageFade = 1,
            BumpAmount = materialParameter.bumpAmount,
            NormalMapIntensity = 1,
            BumpMapType = BumpMapMode.Bump,
            EmissiveColor = RenderDefaults.PrimaryColor,
            EmissiveStrength = materialParameter.emissiveStrength,
            Roughness = materialParameter.roughness,
            Metallic = materialParameter.metallic,
            Specular = materialParameter.specular,
            TintColor = RenderDefaults.SecondaryColor,
            Opacity = materialParameter.opacity,
            IndexOfRefraction = materialParameter.refraction,
            IsSolidGlass = materialParameter.isSolidGlass,
            GrassHeight = materialParameter.grassParams.Height,
            GrassHeightVariation = materialParameter.grassParams.HeightVariation
        };
        // Water settings are written into the definition after construction, with ShadowColor as
        // the colour argument.
        WaterSettingsConverter.ApplyWaterParams(ref material, materialParameter.waterParams, RenderDefaults.ShadowColor);
        return material;
    }

    /// <summary>
    /// A null Attached object falls back to keyword defaults from the name. Texture file paths are
    /// copied here, while MergeAttachedIntoData writes back only their parameter objects.
    /// </summary>
    private static MaterialDefinition FromAttached(AttachedObject attached, string name)
    {
        if (attached == null)
        {
            return CreateFromName(name);
        }

        return new MaterialDefinition
        {
            Type = attached.Type,
            IsDoubleSided = attached.IsDoubleSided,
            DiffuseColor = attached.DiffuseColor,
            DiffuseTexture = attached.DiffuseTexture,
            DiffuseTextureParameters = attached.DiffuseTextureParameters,
            ImageFade = attached.ImageFade,
            VideoFilePath = attached.VideoFilePath,
            BumpTexture = attached.BumpTexture,
            BumpTextureParameters = attached.BumpTextureParameters,
            BumpAmount = attached.BumpAmount,
            NormalMapIntensity = attached.NormalMapIntensity,
            BumpMapType = attached.BumpMapType,
            EmissiveColor = attached.EmissiveColor,
            EmissiveStrength = attached.EmissiveStrength,
            RoughnessTexture = attached.RoughnessTexture,
            RoughnessTextureParameters = attached.RoughnessTextureParameters,
            Roughness = attached.Roughness,
            Metallic = attached.Metallic,
            Specular = attached.Specular,
            MaskTexture = attached.MaskTexture,
            MaskTextureParameters = attached.MaskTextureParameters,
            TintColor = attached.TintColor,
            Opacity = attached.Opacity,
            IndexOfRefraction = attached.IndexOfRefraction,
            IsSolidGlass = attached.IsSolidGlass,
            WaterColor = attached.WaterColor,
            OverrideWindSettings = attached.OverrideWindSettings,
            WindIntensity = attached.WindIntensity,
            WindDirectionAngle = attached.WindDirectionAngle,
            WaveHeight = attached.WaveHeight,
            WaveScale = attached.WaveScale,
            CausticsIntensity = attached.CausticsIntensity,
            GrassHeight = attached.GrassHeight,
            GrassHeightVariation = attached.GrassHeightVariation
        };
    }

    /// <summary>
    /// The grass and water sub-parameters are set to their own defaults on top of
    /// MaterialParameter.Default.
    /// </summary>
    private static MaterialParameter CreateDefaultParameters()
    {
        var materialParameter = MaterialParameter.Default;
        materialParameter.grassParams = GrassParams.Default;
        materialParameter.waterParams = WaterParams.Default;
        return materialParameter;
    }

    /// <summary>
    /// The parameter named localVwMaterial is the AttachedObject target. Texture file path fields
    /// are not copied, so Attached keeps whatever paths it already held.
    /// </summary>
    private static void MergeAttachedIntoData(MaterialDefinition newLocalMaterial, AttachedObject localVwMaterial)
    {
        localVwMaterial.Type = newLocalMaterial.Type;
        localVwMaterial.IsDoubleSided = newLocalMaterial.IsDoubleSided;
        localVwMaterial.DiffuseTextureParameters = newLocalMaterial.DiffuseTextureParameters;
        localVwMaterial.DiffuseColor = newLocalMaterial.DiffuseColor;
        localVwMaterial.ImageFade = newLocalMaterial.ImageFade;
        localVwMaterial.VideoFilePath = newLocalMaterial.VideoFilePath;
        localVwMaterial.BumpTextureParameters = newLocalMaterial.BumpTextureParameters;
        localVwMaterial.BumpAmount = newLocalMaterial.BumpAmount;
        localVwMaterial.NormalMapIntensity = newLocalMaterial.NormalMapIntensity;
        localVwMaterial.BumpMapType = newLocalMaterial.BumpMapType;
        localVwMaterial.EmissiveColor = newLocalMaterial.EmissiveColor;
        localVwMaterial.EmissiveStrength = newLocalMaterial.EmissiveStrength;
        localVwMaterial.RoughnessTextureParameters = newLocalMaterial.RoughnessTextureParameters;
        localVwMaterial.Roughness = newLocalMaterial.Roughness;
        localVwMaterial.Metallic = newLocalMaterial.Metallic;
        localVwMaterial.Specular = newLocalMaterial.Specular;
        localVwMaterial.MaskTextureParameters = newLocalMaterial.MaskTextureParameters;
        localVwMaterial.TintColor = newLocalMaterial.TintColor;
        localVwMaterial.Opacity = newLocalMaterial.Opacity;
        localVwMaterial.IndexOfRefraction = newLocalMaterial.IndexOfRefraction;
        localVwMaterial.IsSolidGlass = newLocalMaterial.IsSolidGlass;
        localVwMaterial.WaterColor = newLocalMaterial.WaterColor;
        localVwMaterial.OverrideWindSettings = newLocalMaterial.OverrideWindSettings;
        localVwMaterial.WindIntensity = newLocalMaterial.WindIntensity;
        localVwMaterial.WindDirectionAngle = newLocalMaterial.WindDirectionAngle;
        localVwMaterial.WaveHeight = newLocalMaterial.WaveHeight;
        localVwMaterial.WaveScale = newLocalMaterial.WaveScale;
        localVwMaterial.CausticsIntensity = newLocalMaterial.CausticsIntensity;
        localVwMaterial.GrassHeight = newLocalMaterial.GrassHeight;
        localVwMaterial.GrassHeightVariation = newLocalMaterial.GrassHeightVariation;
    }
}
