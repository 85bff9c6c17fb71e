/*
 * Turns SketchUp materials into world graph materials. The bulk entry point walks every material
 * in a model and keys each result by its export id; the external-document entry point keeps the
 * keys it is given. ParseMaterial first reads the native name, colour, alpha and optional texture
 * into NativeMaterialData, then looks for serialized custom attributes on the material. Without
 * attributes, ParseNativeMaterial applies fixed defaults, opacity and texture rules, and presets
 * chosen from the material name. With attributes, ParseNativeAndCustomMaterial picks the material
 * kind from the serialized type and builds each channel through the helper parsers. Extracted
 * textures pass through a cache that this instance shares with any parser it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Materials;
using Eltador.Materials.Textures;
using Eltador.Sketchup.SketchupApi;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;
using PixelFormat = Eltador.Cad.Materials.PixelFormat;
using MaterialType = Eltador.Sketchup.SketchupApi.Sketchup.MaterialType;

namespace Eltador.Sketchup.Plugin.Export
{
    /// <summary>
    /// Parses SketchUp materials and their textures to world graph materials.
    /// </summary>
    public class SketchupMaterialParser : ISketchupMaterialParser
    {
        /// <summary>
        /// Reads the custom attributes stored on a material; ParseMaterial treats a null result as
        /// "no custom settings" and takes the native-only path.
        /// </summary>
        private readonly SerializedMaterialAttributeSerializer _materialAttributeSerializer;
        private readonly ISketchupTextureExtractor _textureExtractor;
        /// <summary>
        /// Checked before every extraction and filled on each miss. The parser built in
        /// ParseAllMaterialsFromExternalDocument receives this same instance.
        /// </summary>
        private readonly SketchupTextureCache _textureCache;
        /// <summary>
        /// Consulted in three places: the native path's alpha-mask detection, the mask fallback in
        /// ParseMaskTransparencySettings, and the slot choice for external mask files.
        /// </summary>
        private readonly IAlphaMaskDetector _alphaMaskDetector;
        /// <summary>
        /// Supplies the dictionary keys in ParseAllMaterialsAndTextures.
        /// </summary>
        private readonly ISketchupExportIdGenerator _exportIdGenerator;

        public SketchupMaterialParser(
            SerializedMaterialAttributeSerializer materialAttributeSerializer,
            ISketchupTextureExtractor textureExtractor,
            SketchupTextureCache textureCache,
            IAlphaMaskDetector alphaMaskDetector,
            ISketchupExportIdGenerator exportIdGenerator
        )
        {
            _materialAttributeSerializer = materialAttributeSerializer;
            _textureExtractor = textureExtractor;
            _textureCache = textureCache;
            _alphaMaskDetector = alphaMaskDetector;
            _exportIdGenerator = exportIdGenerator;
        }

        /// <exception cref="OperationCanceledException">
        /// <paramref name="cancellationToken"/> was canceled
        /// </exception>
        public Dictionary<ExportId, WorldGraphMaterial> ParseAllMaterialsAndTextures(
            IModel model,
            Action<Tuple<int, int>> progress,
            CancellationToken cancellationToken
        )
        {
            // Results are stored through the indexer, so two materials with the same export id
            // leave only the later one. An empty model returns an empty dictionary and never calls
            // progress.
            Dictionary<ExportId, WorldGraphMaterial> materials = new Dictionary<ExportId, WorldGraphMaterial>();
            IMaterial[] nativeMaterials = model.Materials.GetAllMaterials();

            int count = 0;
            foreach (IMaterial nativeMaterial in nativeMaterials)
            {
                // Cancellation is checked before each material. A cancel throws and the partly
                // filled dictionary is discarded.
                cancellationToken.ThrowIfCancellationRequested();

                // Textures are always extracted here (true), so every textured material goes
                // through the cache or the extractor.
                materials[_exportIdGenerator.Export(nativeMaterial)] =
                    new WorldGraphMaterial { MainMaterial = ParseMaterial(nativeMaterial, true) };

                // Reports (done, total) after each material. With three materials the calls are
                // (1,3), (2,3), (3,3); a null callback is skipped.
                if (progress != null)
                    progress(Tuple.Create(++count, nativeMaterials.Length));
            }

            return materials;
        }

        /// <exception cref="OperationCanceledException">
        /// <paramref name="cancellationToken"/> was canceled
        /// </exception>
        public Dictionary<ExportId, WorldGraphMaterial> ParseAllMaterialsFromExternalDocument(
            IReadOnlyDictionary<ExportId, IMaterial> materials,
            ISketchupExportIdGenerator idGenerator,
            CancellationToken cancellationToken
        )
        {
            // Builds a second parser with the same serializer, extractor, cache and detector but
            // the caller's id generator, so cached textures are reused across documents.
            SketchupMaterialParser materialParser = new SketchupMaterialParser(
                _materialAttributeSerializer, _textureExtractor, _textureCache, _alphaMaskDetector, idGenerator);

            Dictionary<ExportId, WorldGraphMaterial> parsedMaterials = new Dictionary<ExportId, WorldGraphMaterial>();
            // Keys are copied unchanged from the input dictionary. No progress is reported, and
            // cancellation is checked before each entry.
            foreach (var keyValue in materials)
            {
                cancellationToken.ThrowIfCancellationRequested();

                parsedMaterials[keyValue.Key] = new WorldGraphMaterial { MainMaterial = materialParser.ParseMaterial(
                    keyValue.Value, true) };
            }

            return parsedMaterials;
        }

        /// <summary>
        /// Parses a SketchUp material (in combination with its texture and its serialized attributes if present)
        /// into a world graph material
        /// </summary>
        /// <param name="material">SketchUp material to parse into a world graph material</param>
        /// <param name="shouldExtractTexture">
        /// Whether the native and embedded textures should be extracted from SketchUp (should be false for the purpose
        /// of image thumbnail generation)
        /// </param>
        /// <returns>World graph material resembling the SketchUp material as closely as possible</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// The <see cref="SerializedMaterial"/> has an invalid material type, bump map type or texture source
        /// </exception>
        public Material ParseMaterial(IMaterial material, bool shouldExtractTexture)
        {
            // Native data is read first and unconditionally, because both branches below need the
            // name, colour, opacity and texture. Texture extraction therefore happens even when
            // custom attributes override most channels.
            NativeMaterialData nativeMaterialData = ReadNativeMaterial(material, shouldExtractTexture);
            SerializedMaterial serializedMaterial = _materialAttributeSerializer.ReadFrom(material);

            // The custom path throws ArgumentOutOfRangeException for an unknown material type,
            // texture source or bump map type; the native path has no such throws.
            Material worldGraphMaterial = serializedMaterial == null
                ? ParseNativeMaterial(nativeMaterialData)
                : ParseNativeAndCustomMaterial(
                    nativeMaterialData, serializedMaterial);

            // The native SketchUp name is written onto whatever object was returned, including the
            // water presets taken from MaterialKeywordConstants.
            worldGraphMaterial.Name = nativeMaterialData.Name;
            return worldGraphMaterial;
        }

        /// <summary>
        /// Collects name, RGB colour, opacity and, for textured materials, a texture source and the
        /// texture's dimensions. A null TextureSource later means "untextured" to every parser.
        /// </summary>
        private NativeMaterialData ReadNativeMaterial(IMaterial material, bool shouldExtractTexture)
        {
            string materialName = material.Name;
            gvec4<byte> color = material.Color;
            // The colour's alpha byte is not used; opacity comes only from material.Alpha.
            SerializedColor nativeColor = new SerializedColor(color.r, color.g, color.b);
            double opacity = material.Alpha;
            ITexture texture = material.Texture;
            // A material typed ColorOnly counts as untextured even when it has a texture, so no
            // extraction runs and TextureSize keeps its default.
            if (texture == null || material.MaterialType == MaterialType.ColorOnly)
                return new NativeMaterialData
                {
                    Name = materialName,
                    Color = nativeColor,
                    Opacity = opacity,
                };

            // For thumbnails no texture is extracted. A 1x1 pixel of the material colour stands in
            // for it. The bytes are ordered blue, green, red, alpha to match BGRA32.
            // TextureSize below still uses the real texture dimensions, so UV scaling is
            // unchanged.
            BitmapTextureSource textureSource = shouldExtractTexture
                ? ExtractTexture(material)
                : new BitmapTextureSource
                {
                    Bitmap = new byte[] { color.b, color.g, color.r, byte.MaxValue },
                    FilenameHint = texture.FileName,
                    PixelFormat = PixelFormat.BGRA32,
                    PixelWidth = 1,
                    PixelHeight = 1,
                };

            return new NativeMaterialData
            {
                Name = materialName,
                Color = nativeColor,
                Opacity = opacity,
                TextureSource = textureSource,
                TextureSize = new dvec2(texture.Width, texture.Height),
            };
        }

        /// <summary>
        /// Returns the cached source for this material when present. On a miss it extracts from
        /// material.Texture and stores the result, so later calls for the same material skip
        /// extraction.
        /// </summary>
        private BitmapTextureSource ExtractTexture(IMaterial material)
        {
            BitmapTextureSource textureSource;
            if (!_textureCache.TryGetCachedTexture(material, out textureSource))
            {
                textureSource = _textureExtractor.ExtractTexture(material.Texture);
                _textureCache.StoreTexture(material, textureSource);
            }

            return textureSource;
        }

        /// <summary>
        /// Starts from fixed defaults: roughness 0.9, metallic 0, specular 0.5, colour albedo from
        /// the native colour, and no transparency. It then applies opacity and texture rules and
        /// finally name-based presets, falling back to a DefaultMaterial.
        /// </summary>
        private Material ParseNativeMaterial(NativeMaterialData nativeMaterial)
        {
            FullReflectionSettings reflection = new FullReflectionSettings
            {
                Roughness = new PlainRoughnessSettings { Roughness = 0.9 },
                Metallic = 0,
                Specular = 0.5,
            };
            // Becomes true for the Frosted family, or after a keyword family leaves a non-zero
            // plain roughness on a material whose opacity is below 1. Only read at the
            // frosted-glass conversion near the end.
            bool isSolidGlass = false;
            AlbedoSettings albedo = new ColorAlbedoSettings { Color = (ColorSource)nativeMaterial.Color.ToDvec3() };
            TransparencySettings transparency = null;

            // Keeps roughness and specular and drops metallic, for material kinds that take basic
            // reflection.
            BasicReflectionSettings ConvertToBasicReflectionSettings(
                FullReflectionSettings fullReflectionSettings) =>
                new BasicReflectionSettings
                {
                    Roughness = fullReflectionSettings.Roughness,
                    Specular = fullReflectionSettings.Specular,
                };

            // Local function that captures albedo, reflection, transparency and isSolidGlass, so
            // it must run after the opacity and texture blocks to see their results. Water,
            // foliage, grass, clearcoat, emissive and carpet families return a finished material.
            // The other listed families only replace reflection and return null, so the caller
            // continues to DefaultMaterial.
            Material CreateMaterialFromKeyword()
            {
                MaterialKeywordFamily family = MaterialKeywords.GetMaterialFamily(nativeMaterial.Name);
                switch (family)
                {
                    // Water
                    case MaterialKeywordFamily.Water:
                        // Ocean is tested before River, and anything else in the family gets the
                        // generic water preset. The native colour, texture and opacity are not
                        // used for water.
                        return MaterialKeywords.Matches(nativeMaterial.Name, MaterialKeyword.Ocean)
                            ? MaterialKeywordConstants.OceanMaterial
                            : MaterialKeywords.Matches(nativeMaterial.Name, MaterialKeyword.River)
                                ? MaterialKeywordConstants.RiverMaterial
                                : MaterialKeywordConstants.WaterMaterial;

                    // Foliage
                    case MaterialKeywordFamily.Foliage:
                        // The `as` cast keeps only a mask transparency. For example, a foliage
                        // material with opacity 0.5 and no alpha texture carries
                        // AlphaTransparencySettings, which becomes null here.
                        return new FoliageMaterial
                        {
                            Albedo = albedo,
                            Reflection = ConvertToBasicReflectionSettings(reflection),
                            Transparency = transparency as MaskTextureTransparencySettings,
                        };

                    // Grass
                    case MaterialKeywordFamily.Grass:
                        StrawSettings settings;
                        // Tested in order short, tall, wild; the first match wins, and a name
                        // matching none gets the general grass straw settings.
                        if (MaterialKeywords.Matches(nativeMaterial.Name, MaterialKeyword.ShortGrass))
                            settings = MaterialKeywordConstants.ShortGrassStrawSettings;
                        else if (MaterialKeywords.Matches(nativeMaterial.Name, MaterialKeyword.TallGrass))
                            settings = MaterialKeywordConstants.TallGrassStrawSettings;
                        else if (MaterialKeywords.Matches(nativeMaterial.Name, MaterialKeyword.WildGrass))
                            settings = MaterialKeywordConstants.WildGrassStrawSettings;
                        else settings = MaterialKeywordConstants.GrassStrawSettings;

                        return new GrassMaterial
                        {
                            Albedo = albedo,
                            Reflection = ConvertToBasicReflectionSettings(reflection),
                            Straw = settings,
                        };

                    // Glass
                    case MaterialKeywordFamily.Frosted:
                        // Frosted forces isSolidGlass whatever the opacity. Without opacity below
                        // 1, though, transparency stays null and no glass transparency is
                        // produced.
                        reflection = MaterialKeywordConstants.FrostedGlassReflection;
                        isSolidGlass = true;
                        break;
                    case MaterialKeywordFamily.Glass:
                        reflection = MaterialKeywordConstants.GlassReflection;
                        break;
                    case MaterialKeywordFamily.Glazing:
                        reflection = MaterialKeywordConstants.GlazingReflection;
                        break;

                    // Mirror
                    case MaterialKeywordFamily.Mirror:
                        reflection = MaterialKeywordConstants.MirrorReflection;
                        break;

                    // Metal family
                    case MaterialKeywordFamily.Metal:
                        reflection = MaterialKeywordConstants.MetalReflection;
                        break;
                    case MaterialKeywordFamily.Polished:
                        reflection = MaterialKeywordConstants.PolishedReflection;
                        break;

                    // LayeredSurface
                    case MaterialKeywordFamily.Clearcoat:
                        // Clearcoat ignores the computed reflection and transparency and uses a
                        // fixed clearcoat reflection with no height.
                        return new ClearcoatMaterial
                        {
                            Albedo = albedo,
                            Height = null,
                            Reflection = MaterialKeywordConstants.ClearcoatReflection,
                        };
                    case MaterialKeywordFamily.Ceramic:
                        reflection = MaterialKeywordConstants.CeramicReflection;
                        break;
                    case MaterialKeywordFamily.Plastic:
                        reflection = MaterialKeywordConstants.PlasticReflection;
                        break;
                    case MaterialKeywordFamily.Cloth:
                        reflection = MaterialKeywordConstants.ClothReflection;
                        break;
                    case MaterialKeywordFamily.Marble:
                        reflection = MaterialKeywordConstants.MarbleReflection;
                        break;

                    // Simple material
                    case MaterialKeywordFamily.Emissive:
                        // Illumination strength is fixed at 5000, and the emitted colour is the
                        // native material colour even when the albedo is a texture.
                        return new SelfIlluminatedMaterial
                        {
                            Albedo = albedo,
                            Reflection = ConvertToBasicReflectionSettings(reflection),
                            Transparency = transparency as MaskTextureTransparencySettings,
                            Illumination = new IlluminationSettings
                            {
                                Strength = 5000,
                                Color = (ExplicitColor)nativeMaterial.Color.ToDvec3(),
                            },
                        };

                    // Carpet
                    case MaterialKeywordFamily.Carpet:
                        return new CarpetMaterial
                        {
                            Albedo = albedo,
                            Reflection = ConvertToBasicReflectionSettings(reflection),
                            Straw = MaterialKeywords.Matches(nativeMaterial.Name, MaterialKeyword.LongCarpet)
                                ? MaterialKeywordConstants.LongCarpetStrawSettings
                                : MaterialKeywordConstants.CarpetStrawSettings,
                        };

                    default:
                        break;
                }

                // If opacity is below 1 and no family matched, the opacity block already set
                // roughness to 0, so this test is false. It only fires when a keyword family
                // replaced reflection with a preset whose roughness is above 0, for example a
                // translucent Glass-named material.
                if (nativeMaterial.Opacity < 1 && ((PlainRoughnessSettings)reflection.Roughness).Roughness > 0)
                    isSolidGlass = true;

                return null;
            }

            // Any opacity below 1 gives plain alpha transparency with white tint and refractive
            // index 1.5. An alpha of 0.4 yields Opacity 0.4. Roughness is forced to 0 while
            // metallic and specular are kept.
            if (nativeMaterial.Opacity < 1)
            {
                transparency = new AlphaTransparencySettings
                {
                    Opacity = nativeMaterial.Opacity,
                    TintColor = (ColorSource)dvec3.Ones,
                    RefractiveIndex = 1.5,
                };

                reflection = new FullReflectionSettings
                {
                    Roughness = new PlainRoughnessSettings { Roughness = 0 },
                    Metallic = reflection.Metallic,
                    Specular = reflection.Specular,
                };
            }

            // A texture replaces the colour albedo. The UV transformation is built from the
            // texture dimensions with rotation 0, and the tint is white so the texture colours
            // pass through.
            if (nativeMaterial.TextureSource != null)
            {
                dmat3 uvTransformation = TextureTransformationHelper.GetTransformationDouble(
                    nativeMaterial.TextureSize.x, nativeMaterial.TextureSize.y, 0);
                albedo = new TextureAlbedoSettings
                {
                    Texture = new ImageTexture
                    {
                        Brightness = 1,
                        IsInverted = false,
                        Transformation = uvTransformation,
                        ImageSource = nativeMaterial.TextureSource,
                        Slot = SlotSource.Default,
                    },
                    TintColor = (ColorSource)dvec3.Ones,
                };

                // When the texture has an alpha channel, the same image is used again through its
                // Alpha slot with an implicit transformation.
                if (_alphaMaskDetector.HasAlphaChannel(nativeMaterial.TextureSource))
                {
                    ImageTexture imageTexture = new ImageTexture
                    {
                        Brightness = 1,
                        IsInverted = false,
                        Transformation = new ImplicitTransformation(),
                        ImageSource = nativeMaterial.TextureSource,
                        Slot = SlotSource.Alpha,
                    };

                    // If opacity below 1 already set alpha transparency, the opacity, tint and
                    // index are kept and the alpha texture is added. Otherwise a pure cut-out mask
                    // is used.
                    if (transparency is AlphaTransparencySettings alphaTransparency)
                    {
                        transparency = new TransparencyTextureTransparencySettings
                        {
                            TintColor = alphaTransparency.TintColor,
                            RefractiveIndex = alphaTransparency.RefractiveIndex,
                            Opacity = alphaTransparency.Opacity,
                            TransparencyTexture = imageTexture,
                        };
                    }
                    else
                    {
                        transparency = new MaskTextureTransparencySettings
                        {
                            MaskTexture = imageTexture,
                        };
                    }
                }
            }

            // Runs only after transparency and albedo are final, because the presets copy those
            // values.
            Material materialFromKeyword = CreateMaterialFromKeyword();
            if (materialFromKeyword != null)
                return materialFromKeyword;

            // Only a plain alpha transparency is turned into frosted glass, copying its opacity,
            // tint and index. A transparency that carries a texture keeps its texture and is left
            // unchanged.
            if (isSolidGlass && transparency is AlphaTransparencySettings alphaTransparencySettings &&
                !(alphaTransparencySettings is TransparencyTextureTransparencySettings))
            {
                transparency = new FrostedGlassTransparencySettings
                {
                    Opacity = alphaTransparencySettings.Opacity,
                    TintColor = alphaTransparencySettings.TintColor,
                    RefractiveIndex = alphaTransparencySettings.RefractiveIndex,
                };
            }

            // Height is left unset on the native path; only the custom path can supply bump,
            // normal or displacement data.
            return new DefaultMaterial
            {
                Albedo = albedo,
                Reflection = reflection,
                Transparency = transparency,
            };
        }

        /// <summary>
        /// Dispatches on the serialized type, and each kind only reads the channels it has: for
        /// example grass and carpet get no transparency, and clearcoat no transparency either. Each
        /// helper call re-derives its value from the native data and custom attributes, so
        /// roughness is parsed separately for each reflection. An unknown type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private Material ParseNativeAndCustomMaterial(
            NativeMaterialData nativeMaterial,
            SerializedMaterial custom) =>
            custom.Type switch
            {
                SerializedMaterialType.GENERIC => new DefaultMaterial
                {
                    Albedo = ParseAlbedoSettings(nativeMaterial, custom),
                    Height = ParseHeightSettings(nativeMaterial, custom),
                    Transparency = ParseTransparencySettings(nativeMaterial, custom),
                    Reflection = ParseFullReflectionSettings(nativeMaterial, custom),
                },
                SerializedMaterialType.WATER => ParseWaterMaterial(custom),
                SerializedMaterialType.FOLIAGE => new FoliageMaterial
                {
                    Albedo = ParseAlbedoSettings(nativeMaterial, custom),
                    Height = ParseHeightSettings(nativeMaterial, custom),
                    Transparency = ParseMaskTransparencySettings(nativeMaterial, custom),
                    Reflection = ParseBasicReflectionSettings(nativeMaterial, custom),
                },
                SerializedMaterialType.CLEARCOAT => new ClearcoatMaterial
                {
                    Albedo = ParseAlbedoSettings(nativeMaterial, custom),
                    Height = ParseHeightSettings(nativeMaterial, custom),
                    Reflection = ParseFullReflectionSettings(nativeMaterial, custom),
                },
                SerializedMaterialType.GRASS => new GrassMaterial
                {
                    Albedo = ParseAlbedoSettings(nativeMaterial, custom),
                    Height = ParseHeightSettings(nativeMaterial, custom),
                    Reflection = ParseBasicReflectionSettings(nativeMaterial, custom),
                    Straw = ParseStrawSettings(custom.GrassParameters),
                },
                SerializedMaterialType.CARPET => new CarpetMaterial
                {
                    Albedo = ParseAlbedoSettings(nativeMaterial, custom),
                    Height = ParseHeightSettings(nativeMaterial, custom),
                    Reflection = ParseBasicReflectionSettings(nativeMaterial, custom),
                    Straw = ParseStrawSettings(custom.GrassParameters),
                },
                SerializedMaterialType.SELF_ILLUMINATED => new SelfIlluminatedMaterial
                {
                    Albedo = ParseAlbedoSettings(nativeMaterial, custom),
                    Height = ParseHeightSettings(nativeMaterial, custom),
                    Transparency = ParseMaskTransparencySettings(nativeMaterial, custom),
                    Reflection = ParseBasicReflectionSettings(nativeMaterial, custom),
                    Illumination = new IlluminationSettings
                    {
                        Color = (ExplicitColor)custom.EmissiveColor.ToDvec3(),
                        Strength = custom.EmissiveStrength,
                    },
                },
                _ => throw new ArgumentOutOfRangeException(
                    nameof(custom),
                    $"Invalid {nameof(custom.Type)}: {custom.Type}")
            };

        /// <summary>
        /// Missing water parameters fall back to SerializedWaterMaterial.GetDefault(). Wind
        /// overrides are created only when OverrideWindSettings is set; otherwise they are null. No
        /// native data is used.
        /// </summary>
        private static WaterMaterial ParseWaterMaterial(SerializedMaterial custom)
        {
            SerializedWaterMaterial waterParameters = custom.WaterParameters ?? SerializedWaterMaterial.GetDefault();
            return new WaterMaterial
            {
                CausticsIntensity = waterParameters.CausticsIntensity,
                WaterColor = (ColorSource)waterParameters.WaterColor.ToDvec3(),
                WaveHeight = waterParameters.WaveHeight,
                WaveScale = waterParameters.WaveScale,
                WindSettingsOverrides = !waterParameters.OverrideWindSettings
                    ? null
                    : new WindSettings
                    {
                        DirectionAngle = waterParameters.WindDirectionAngle,
                        Intensity = waterParameters.WindIntensity,
                    },
            };
        }

        /// <summary>
        /// Has three outcomes. Without a native texture the native colour is used and custom
        /// diffuse, fade and tint are ignored. With a native texture but no custom diffuse texture,
        /// the result matches the native path's texture albedo. Otherwise the custom rotation,
        /// brightness and inversion are applied to the native image.
        /// </summary>
        private AlbedoSettings ParseAlbedoSettings(
            NativeMaterialData nativeMaterial,
            SerializedMaterial custom)
        {
            if (nativeMaterial.TextureSource == null)
                return new ColorAlbedoSettings
                {
                    Color = (ColorSource)nativeMaterial.Color.ToDvec3(),
                };

            SerializedTexture texture = custom.DiffuseTexture;
            if (texture == null)
                return new TextureAlbedoSettings
                {
                    Texture = new ImageTexture
                    {
                        Transformation = TextureTransformationHelper.GetTransformationDouble(
                            nativeMaterial.TextureSize.x, nativeMaterial.TextureSize.y, 0),
                        Brightness = 1,
                        IsInverted = false,
                        Slot = SlotSource.Default,
                        ImageSource = nativeMaterial.TextureSource,
                    },
                    TintColor = (ColorSource)dvec3.Ones,
                };

            Texture diffuse = new ImageTexture
            {
                Transformation = TextureTransformationHelper.GetTransformationDouble(
                    nativeMaterial.TextureSize.x, nativeMaterial.TextureSize.y, texture.Rotation),
                Brightness = texture.Brightness,
                IsInverted = texture.IsInverted,
                Slot = SlotSource.Default,
                ImageSource = nativeMaterial.TextureSource,
            };

            // A video file path swaps in a VideoTexture. It keeps the same transformation,
            // brightness and inversion, plays from the custom file path and uses the native
            // texture as its thumbnail.
            if (TextureFileExtensions.IsVideoTextureFile(texture.Filepath))
                diffuse = new VideoTexture
                {
                    Transformation = diffuse.Transformation,
                    Brightness = diffuse.Brightness,
                    IsInverted = diffuse.IsInverted,
                    Slot = SlotSource.Default,
                    VideoSource = new FilepathTextureSource { Filepath = texture.Filepath },
                    ThumbnailSource = nativeMaterial.TextureSource,
                };

            // An ImageFade below 1 blends the texture with the custom diffuse colour. For example,
            // 0.7 gives ColoredTextureAlbedoSettings with ImageFade 0.7, while 1 or more gives a
            // plain tinted texture.
            return custom.ImageFade < 1
                ? new ColoredTextureAlbedoSettings
                {
                    ImageFade = custom.ImageFade,
                    Color = (ColorSource)custom.DiffuseColor.ToDvec3(),
                    TintColor = (ColorSource)custom.TintColor.ToDvec3(),
                    Texture = diffuse,
                }
                : new TextureAlbedoSettings
                {
                    TintColor = (ColorSource)custom.TintColor.ToDvec3(),
                    Texture = diffuse,
                };
        }

        /// <summary>
        /// Resolves a custom roughness, bump or mask texture. It returns null when none is
        /// configured, or when it points at SketchUp's texture and the material has none; callers
        /// treat null as "channel absent".
        /// </summary>
        private ImageTexture ParseNonAlbedoTexture(
            NativeMaterialData nativeMaterial,
            SerializedTexture texture,
            SlotSource embeddedSlotSource)
        {
            if (texture == null)
                return null;

            Transformation transformation;
            // Precedence: an explicit flag uses the texture's own width, height and rotation.
            // Otherwise a native texture present means implicit mapping, then a positive width and
            // height are used, else implicit. With no native texture, width 2 and height 0 fall
            // through to implicit.
            if (texture.UseExplicitTransformation)
                transformation = TextureTransformationHelper.GetTransformationDouble(
                    texture.Width, texture.Height, texture.Rotation);
            else if (nativeMaterial.TextureSource != null)
                transformation = new ImplicitTransformation();
            else if (texture.Width > 0 && texture.Height > 0)
                transformation = TextureTransformationHelper.GetTransformationDouble(
                    texture.Width, texture.Height, texture.Rotation);
            else
                transformation = new ImplicitTransformation();

            switch (texture.Source)
            {
                // Reuses the native texture's image through the caller's slot. If the material has
                // no native texture, the method returns null instead of throwing.
                case SerializedTextureSource.SKETCHUP:
                    if (nativeMaterial.TextureSource == null)
                        return null;

                    return new ImageTexture
                    {
                        Transformation = transformation,
                        Brightness = texture.Brightness,
                        IsInverted = texture.IsInverted,
                        Slot = embeddedSlotSource,
                        ImageSource = nativeMaterial.TextureSource,
                    };
                // Points at the file path stored in the custom attributes, without reading the
                // file except for the alpha check below.
                case SerializedTextureSource.TEXTURE_PATH_ABSOLUTE:
                    FilepathTextureSource source = new FilepathTextureSource
                    {
                        Filepath = texture.Filepath
                    };

                    SlotSource slotSource;
                    // Only mask lookups pass the Alpha slot. Roughness and bump textures get
                    // slot Default.
                    if (embeddedSlotSource == SlotSource.Alpha)
                    {
                        // The texture is intended as the source for the alpha mask, but if its an external texture we need to check if it contains an alpha mask
                        slotSource = _alphaMaskDetector.HasAlphaChannel(source)
                            ? SlotSource.Alpha
                            : SlotSource.Default;
                    }
                    else slotSource = SlotSource.Default;

                    return new ImageTexture
                    {
                        Transformation = transformation,
                        Brightness = texture.Brightness,
                        IsInverted = texture.IsInverted,
                        Slot = slotSource,
                        ImageSource = source,
                    };
                // Any other source value throws, which propagates out of ParseMaterial.
                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(texture),
                        $@"Invalid texture source: {texture.Source}");
            }
        }

        /// <summary>
        /// Prefers the custom mask texture. Otherwise it falls back to the native texture's alpha
        /// channel, but only when the material has a native texture, no custom diffuse texture is
        /// set, and the detector finds alpha; it returns null when neither applies.
        /// </summary>
        private MaskTextureTransparencySettings ParseMaskTransparencySettings(
            NativeMaterialData nativeMaterial,
            SerializedMaterial custom)
        {
            ImageTexture mask = ParseNonAlbedoTexture(nativeMaterial, custom.MaskTexture, SlotSource.Alpha);
            if (mask == null)
            {
                if (nativeMaterial.TextureSource != null &&
                    custom.DiffuseTexture == null &&
                    _alphaMaskDetector.HasAlphaChannel(nativeMaterial.TextureSource))
                {
                    mask = new ImageTexture
                    {
                        Transformation = new ImplicitTransformation(),
                        IsInverted = false,
                        Brightness = 1,
                        Slot = SlotSource.Alpha,
                        ImageSource = nativeMaterial.TextureSource,
                    };
                }
                else
                    return null;
            }

            return new MaskTextureTransparencySettings
            {
                MaskTexture = mask,
            };
        }

        private TransparencySettings ParseTransparencySettings(
            NativeMaterialData nativeMaterial,
            SerializedMaterial custom)
        {
            // With no mask, solid glass always yields frosted glass, even at opacity 1. Otherwise
            // opacity below 1 gives alpha transparency and anything else gives none; tint and
            // index come from the custom attributes.
            MaskTextureTransparencySettings transparency = ParseMaskTransparencySettings(nativeMaterial, custom);
            if (transparency == null)
            {
                if (custom.IsSolidGlass)
                {
                    return new FrostedGlassTransparencySettings
                    {
                        Opacity = nativeMaterial.Opacity,
                        TintColor = (ColorSource)custom.TintColor.ToDvec3(),
                        RefractiveIndex = custom.IndexOfRefraction,
                    };
                }

                return nativeMaterial.Opacity < 1.0
                    ? new AlphaTransparencySettings
                    {
                        Opacity = nativeMaterial.Opacity,
                        TintColor = (ColorSource)custom.TintColor.ToDvec3(),
                        RefractiveIndex = custom.IndexOfRefraction,
                    }
                    : null;
            }

            // A mask with opacity above 0.95 stays a pure cut-out and the opacity is dropped. At
            // 0.8 the mask becomes the transparency texture with Opacity 0.8; at 0.96 only the
            // mask is kept.
            return nativeMaterial.Opacity > 0.95
                ? transparency
                : new TransparencyTextureTransparencySettings
                {
                    Opacity = nativeMaterial.Opacity,
                    TintColor = (ColorSource)custom.TintColor.ToDvec3(),
                    RefractiveIndex = custom.IndexOfRefraction,
                    TransparencyTexture = transparency.MaskTexture,
                };
        }

        /// <summary>
        /// A resolvable roughness texture takes precedence; the scalar custom roughness is used
        /// only when the texture is absent or resolves to null.
        /// </summary>
        private RoughnessSettings ParseRoughnessSettings(
            NativeMaterialData nativeMaterial,
            SerializedMaterial custom)
        {
            ImageTexture texture = ParseNonAlbedoTexture(nativeMaterial, custom.RoughnessTexture, SlotSource.Default);
            return texture == null
                ? new PlainRoughnessSettings { Roughness = custom.Roughness }
                : new TextureRoughnessSettings
                {
                    RoughnessTexture = texture,
                };
        }

        /// <summary>
        /// Returns null when no bump texture is configured or it cannot be resolved. BumpAmount
        /// feeds bump, displacement and unspecified height, while NormalMapIntensity feeds normal
        /// maps.
        /// </summary>
        private HeightSettings ParseHeightSettings(NativeMaterialData nativeMaterial, SerializedMaterial custom)
        {
            ImageTexture heightTexture =
                ParseNonAlbedoTexture(nativeMaterial, custom.BumpTexture, SlotSource.Default);
            if (heightTexture == null)
                return null;

            switch (custom.BumpMapType)
            {
                case SerializedBumpMapKind.UNDEFINED:
                    // custom.BumpTexture is non-null here because a resolved texture exists. A
                    // SketchUp-sourced texture is treated as a bump map, and an external file as
                    // UnspecifiedHeightSettings.
                    return custom.BumpTexture.Source == SerializedTextureSource.SKETCHUP
                        ? new BumpHeightSettings
                        {
                            BumpTexture = heightTexture,
                            Amount = custom.BumpAmount,
                        }
                        : new UnspecifiedHeightSettings
                        {
                            Texture = heightTexture,
                            Height = custom.BumpAmount,
                        };
                case SerializedBumpMapKind.BUMP:
                    return new BumpHeightSettings
                    {
                        BumpTexture = heightTexture,
                        Amount = custom.BumpAmount,
                    };
                case SerializedBumpMapKind.NORMAL:
                    return new NormalHeightSettings
                    {
                        Intensity = custom.NormalMapIntensity,
                        NormalTexture = heightTexture,
                    };
                case SerializedBumpMapKind.DISPLACEMENT:
                    return new DisplacementHeightSettings
                    {
                        Amount = custom.BumpAmount,
                        DisplacementTexture = heightTexture,
                    };
                // An unknown bump map type throws only after a texture has resolved; without a
                // texture the method has already returned null.
                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(custom),
                        $@"Invalid {nameof(custom.BumpMapType)}: {custom.BumpMapType}");
            }
        }

        /// <summary>
        /// With no grass parameters the general grass straw constants are returned, and this
        /// applies to carpet materials as well.
        /// </summary>
        private static StrawSettings ParseStrawSettings(SerializedGrassMaterial grassParameters)
        {
            if (grassParameters == null)
                return MaterialKeywordConstants.GrassStrawSettings;

            return new StrawSettings
            {
                Height = grassParameters.Height,
                HeightVariation = grassParameters.HeightVariation,
            };
        }

        /// <summary>
        /// Basic reflection carries specular and roughness but no metallic value.
        /// </summary>
        private BasicReflectionSettings ParseBasicReflectionSettings(
            NativeMaterialData nativeMaterialData,
            SerializedMaterial serializedMaterial) =>
            new BasicReflectionSettings
            {
                Specular = serializedMaterial.Specular,
                Roughness = ParseRoughnessSettings(nativeMaterialData, serializedMaterial),
            };

        /// <summary>
        /// Same as the basic form plus the custom metallic value; used for generic and clearcoat
        /// materials.
        /// </summary>
        private FullReflectionSettings ParseFullReflectionSettings(
            NativeMaterialData nativeMaterial,
            SerializedMaterial custom) =>
            new FullReflectionSettings
            {
                Metallic = custom.Metallic,
                Specular = custom.Specular,
                Roughness = ParseRoughnessSettings(nativeMaterial, custom),
            };
    }
}
