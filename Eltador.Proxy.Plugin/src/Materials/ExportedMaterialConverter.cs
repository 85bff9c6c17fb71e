/*
 * Turns an exported renderer material and its texture slots into one of the CAD-side material
 * classes. Convert maps the renderer material to an Eltador material type and hands off to a
 * per-type builder. Each builder assembles its object from shared helpers for albedo, height,
 * reflection, roughness and transparency, all reading the same ExportedMaterial. Every texture
 * becomes an image or video texture object that points at the file path given in its slot. Only
 * albedo textures can become videos, or get a transformation sized from the image file. A video
 * albedo texture also writes a thumbnail file under the exporter's imported-textures path.
 */
using Eltador.Cad.Materials;
using Eltador.ExtensionMethods;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.IO;
using Eltador.Materials;
using Eltador.Materials.ExchangeableExport;
using Eltador.Materials.Textures;
using Eltador.RendererApi;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using DisplacementHeightSettings = Eltador.Cad.Materials.DisplacementHeightSettings;
using EltadorMaterialTypeConverter = Eltador.Materials.EltadorMaterialTypeConverter;
using Eltador.FileSystem;

namespace Eltador.Proxy.Plugin.Materials
{
    /// <summary>
    /// Class knows how to convert exported materials
    /// into internal <see cref="Cad.Materials.Material"/>.
    /// </summary>
    public class ExportedMaterialConverter
    {
        /// <summary>
        /// Used only to detect video files' thumbnails; a failed thumbnail attempt leaves the video
        /// texture without a thumbnail source.
        /// </summary>
        private readonly IVideoTextureHandler _videoTextureHandler;
        /// <summary>
        /// Read only for ImportedTexturesPath, the folder that generated video thumbnails are
        /// copied into.
        /// </summary>
        private readonly IExchangeableMaterialExporter _materialExporter;
        /// <summary>
        /// Reads thumbnail and bitmap bytes, and creates the thumbnail folder and file.
        /// </summary>
        private readonly IFileSystemProvider _fileSystemProvider;
        /// <summary>
        /// Consulted only for TextureTransformationUnit when an albedo texture carries no explicit
        /// transformation.
        /// </summary>
        private readonly ICadMaterials _cadMaterials;
        /// <summary>
        /// Receives exceptions from reading a bitmap's physical size; conversion continues with
        /// default sizes after logging.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportedMaterialConverter"/> class.
        /// </summary>
        public ExportedMaterialConverter(IVideoTextureHandler videoTextureHandler,
            IExchangeableMaterialExporter materialExporter, IFileSystemProvider fileSystemProvider,
            ICadMaterials cadMaterials, ILogger logger)
        {
            _videoTextureHandler = videoTextureHandler;
            _materialExporter = materialExporter;
            _fileSystemProvider = fileSystemProvider;
            _cadMaterials = cadMaterials;
            _logger = logger;
        }

        /// <summary>
        /// Converts an exported material
        /// into generic Cad material.
        /// </summary>
        public Cad.Materials.Material Convert(string name, ExportedMaterial exportedMaterial)
        {
            // The rendering API material is first mapped to a Eltador material type; any type
            // without a case here, including ones added later, throws instead of producing a
            // partial material.
            switch (EltadorMaterialTypeConverter.ConvertFromRenderingApiMaterial(exportedMaterial.Material))
            {
                // Default and Clearcoat get full reflection settings including metallic, while
                // Grass, Foliage, Carpet and SelfIlluminated get basic reflection without it;
                // Water uses no textures or reflection at all.
                case EltadorMaterialType.DEFAULT:
                    return CreateDefaultMaterial(name, exportedMaterial);
                case EltadorMaterialType.GRASS:
                    return CreateGrassMaterial(name, exportedMaterial);
                case EltadorMaterialType.WATER:
                    return CreateWaterMaterial(name, exportedMaterial);
                case EltadorMaterialType.FOLIAGE:
                    return CreateFoliageMaterial(name, exportedMaterial);
                case EltadorMaterialType.CLEARCOAT:
                    return CreateClearcoatMaterial(name, exportedMaterial);
                case EltadorMaterialType.CARPET:
                    return CreateCarpetMaterial(name, exportedMaterial);
                case EltadorMaterialType.SELF_ILLUMINATED:
                    return CreateSelfIlluminatedMaterial(name, exportedMaterial);
                default:
                    throw new ArgumentOutOfRangeException("materialType");
            }
        }

        /// <summary>
        /// Create an Internal <see cref="DefaultMaterial"/>
        /// used for nonspecific object materials.
        /// </summary>
        private Cad.Materials.Material CreateDefaultMaterial(string name, ExportedMaterial exportedMaterial)
        {
            // Default is the only type whose transparency goes through CreateTransparencySettings,
            // so it can end up as mask, texture, frosted-glass or alpha transparency, or none.
            var material = new DefaultMaterial
            {
                Name = name,
                Albedo = CreateAlbedoSettings(exportedMaterial),
                Height = CreateHeightSettings(exportedMaterial),
                Reflection = CreateFullReflectionSettings(exportedMaterial),
                Transparency = CreateTransparencySettings(exportedMaterial),
            };
            return material;
        }

        /// <summary>
        /// Create an Internal <see cref="GrassMaterial"/>
        /// used for meshes represented as grass.
        /// </summary>
        private Cad.Materials.Material CreateGrassMaterial(string name, ExportedMaterial exportedMaterial)
        {
            // Grass and Carpet are assembled from exactly the same helpers; they differ only in
            // the resulting class.
            var material = new GrassMaterial
            {
                Name = name,
                Albedo = CreateAlbedoSettings(exportedMaterial),
                Height = CreateHeightSettings(exportedMaterial),
                Reflection = CreateBasicReflectionSettings(exportedMaterial),
                Straw = CreateStrawSettings(exportedMaterial),
            };
            return material;
        }

        /// <summary>
        /// Create an Internal <see cref="WaterMaterial"/>
        /// used for water material.
        /// </summary>
        private Cad.Materials.Material CreateWaterMaterial(string name, ExportedMaterial exportedMaterial)
        {
            // Built only from the water parameters; any texture slots in the exported material are
            // ignored here.
            var material = new WaterMaterial
            {
                Name = name,
                CausticsIntensity = exportedMaterial.Material.waterParams.CausticsIntensity,
                WaveHeight = exportedMaterial.Material.waterParams.WaveHeight,
                WaveScale = exportedMaterial.Material.waterParams.WaveScale,
                WindSettingsOverrides = CreateWindSettingsOverride(exportedMaterial.Material.waterParams),
                WaterColor = exportedMaterial.Material.waterParams.GetWaterColor()
            };
            return material;
        }

        /// <summary>
        /// Create an Internal <see cref="FoliageMaterial"/>
        /// used for mesh represented as leaves or bushes.
        /// </summary>
        private Cad.Materials.Material CreateFoliageMaterial(string name, ExportedMaterial exportedMaterial)
        {
            // Transparency comes only from a mask texture, so without one the property is null
            // whatever the opacity value is.
            var material = new FoliageMaterial
            {
                Name = name,
                Albedo = CreateAlbedoSettings(exportedMaterial),
                Height = CreateHeightSettings(exportedMaterial),
                Reflection = CreateBasicReflectionSettings(exportedMaterial),
                Transparency = CreateMaskTextureTransparencySettings(exportedMaterial)
            };
            return material;
        }

        /// <summary>
        /// Create an Internal <see cref="ClearcoatMaterial"/>
        /// used for top layer of somewhat thick glossy or metallic paint.
        /// </summary>
        private Cad.Materials.Material CreateClearcoatMaterial(string name, ExportedMaterial exportedMaterial)
        {
            // No transparency is set, so opacity, refraction and mask texture of the export are
            // not carried over.
            var  material = new ClearcoatMaterial
            {
                Name = name,
                Albedo = CreateAlbedoSettings(exportedMaterial),
                Height = CreateHeightSettings(exportedMaterial),
                Reflection = CreateFullReflectionSettings(exportedMaterial),
            };
            return material;
        }

        /// <summary>
        /// Create an Internal <see cref="CarpetMaterial"/>
        /// used for mesh represented as any kind of carpet materials.
        /// </summary>
        private Cad.Materials.Material CreateCarpetMaterial(string name, ExportedMaterial exportedMaterial)
        {
            // Straw height values come from the grass parameters, the same source the grass
            // builder uses.
            var material = new CarpetMaterial
            {
                Name = name,
                Albedo = CreateAlbedoSettings(exportedMaterial),
                Height = CreateHeightSettings(exportedMaterial),
                Reflection = CreateBasicReflectionSettings(exportedMaterial),
                Straw = CreateStrawSettings(exportedMaterial),
            };
            return material;
        }

        /// <summary>
        /// Create an Internal <see cref="SelfIlluminatedMaterial"/>
        /// used for meshes with illumination.
        /// </summary>
        private Cad.Materials.Material CreateSelfIlluminatedMaterial(string name, ExportedMaterial exportedMaterial)
        {
            // Same albedo, height, reflection and mask transparency as foliage, plus emissive
            // colour and strength.
            var material = new SelfIlluminatedMaterial
            {
                Name = name,
                Albedo = CreateAlbedoSettings(exportedMaterial),
                Height = CreateHeightSettings(exportedMaterial),
                Reflection = CreateBasicReflectionSettings(exportedMaterial),
                Transparency = CreateMaskTextureTransparencySettings(exportedMaterial),
                Illumination = CreateIlluminationSettings(exportedMaterial)
            };
            return material;
        }

        /// <summary>
        /// Copies the grass height and its variation unchanged; no range check or scaling happens
        /// here.
        /// </summary>
        private static StrawSettings CreateStrawSettings(ExportedMaterial exportedMaterial)
        {
            return new StrawSettings
            {
                Height = exportedMaterial.Material.grassParams.Height,
                HeightVariation = exportedMaterial.Material.grassParams.HeightVariation
            };
        }

        /// <summary>
        /// A wind override exists only when the water parameters set OverrideWindDirection;
        /// otherwise the material's WindSettingsOverrides stays null.
        /// </summary>
        private static WindSettings CreateWindSettingsOverride(WaterParams waterParams)
        {
            if (waterParams.OverrideWindDirection)
            {
                // The X/Y wind direction vector is turned into an intensity and a normalized angle
                // by the helper; the raw components are not stored.
                var (intensity, angle) = WaterParamsHelper.ConvertWindDirectionToIntensityAndNormalizedAngle(waterParams.WindDirectionX, waterParams.WindDirectionY);
                return new WindSettings
                {
                    Intensity = intensity,
                    DirectionAngle = angle
                };
            }

            return null;
        }

        /// <summary>
        /// Chooses the transparency model in a fixed priority: a defined mask texture comes first,
        /// then solid glass, then plain opacity.
        /// </summary>
        private TransparencySettings CreateTransparencySettings(ExportedMaterial exportedMaterial)
        {
            var textureParams = exportedMaterial.Texture;
            if (textureParams.MaskTexture.IsDefined)
            {
                // With a mask texture, the opacity threshold decides whether the texture is a
                // cut-out mask, which drops opacity, refraction and tint, or a graded transparency
                // texture.
                if (MaterialThresholds.IsTransparancyMask(exportedMaterial.Material.opacity))
                {
                    return CreateMaskTextureTransparencySettings(exportedMaterial);
                }
                return new TransparencyTextureTransparencySettings
                {
                    TransparencyTexture = CreateImageTexture(exportedMaterial.Texture.MaskTexture),
                    Opacity = exportedMaterial.Material.opacity,
                    RefractiveIndex = exportedMaterial.Material.refraction,
                    TintColor = exportedMaterial.Material.GetTintColor(),
                };
            }

            // Solid glass wins over the opacity test, so a solid-glass material becomes frosted
            // glass even at full opacity.
            if (exportedMaterial.Material.isSolidGlass)
            {
                return new FrostedGlassTransparencySettings
                {
                    Opacity = exportedMaterial.Material.opacity,
                    RefractiveIndex = exportedMaterial.Material.refraction,
                    TintColor = exportedMaterial.Material.GetTintColor(),
                };
            }

            // Fully opaque materials get no transparency settings. For example, opacity 1.0
            // returns null here, while opacity 0.5 falls through to alpha transparency with
            // Opacity 0.5.
            if (exportedMaterial.Material.opacity >= 1)
            {
                return null;
            }

            return new AlphaTransparencySettings
            {
                Opacity = exportedMaterial.Material.opacity,
                RefractiveIndex = exportedMaterial.Material.refraction,
                TintColor = exportedMaterial.Material.GetTintColor(),
            };
        }

        /// <summary>
        /// Returns null rather than an empty settings object when no mask texture exists, and
        /// callers store that null directly.
        /// </summary>
        private MaskTextureTransparencySettings CreateMaskTextureTransparencySettings(ExportedMaterial exportedMaterial)
        {
            var textureParams = exportedMaterial.Texture;
            if (textureParams.MaskTexture.IsDefined)
            {
                return new MaskTextureTransparencySettings
                {
                    MaskTexture = CreateImageTexture(exportedMaterial.Texture.MaskTexture),
                };
            }

            return null;
        }

        private BasicReflectionSettings CreateBasicReflectionSettings(ExportedMaterial exportedMaterial)
        {
            return new BasicReflectionSettings
            {
                Roughness = CreateRoughnessSettings(exportedMaterial),
                Specular = exportedMaterial.Material.specular
            };
        }

        private FullReflectionSettings CreateFullReflectionSettings(ExportedMaterial exportedMaterial)
        {
            return new FullReflectionSettings
            {
                Metallic = exportedMaterial.Material.metallic,
                Roughness = CreateRoughnessSettings(exportedMaterial),
                Specular = exportedMaterial.Material.specular
            };
        }

        /// <summary>
        /// A defined roughness texture replaces the scalar roughness entirely; the scalar is only
        /// used when there is no texture.
        /// </summary>
        private RoughnessSettings CreateRoughnessSettings(ExportedMaterial exportedMaterial)
        {
            var textureParams = exportedMaterial.Texture;
            if (textureParams.RoughnessTexture.IsDefined)
            {
                return new TextureRoughnessSettings
                {
                     RoughnessTexture = CreateImageTexture(exportedMaterial.Texture.RoughnessTexture)
                };
            }

            return new PlainRoughnessSettings
            {
                Roughness = exportedMaterial.Material.roughness
            };
        }

        private HeightSettings CreateHeightSettings(ExportedMaterial exportedMaterial)
        {
            var textureParams = exportedMaterial.Texture;
            // Without a bump texture there are no height settings at all, even if bumpMapKind and
            // bumpAmount are set.
            if (!textureParams.BumpTexture.IsDefined)
            {
                return null;
            }

            // The same bumpAmount and bump texture slot feed all three kinds; only the target
            // class and its property name, Amount or Intensity, differ.
            switch (exportedMaterial.Material.bumpMapKind)
            {
                case BumpMapKind.BUMP:
                    return new BumpHeightSettings
                    {
                        Amount = exportedMaterial.Material.bumpAmount,
                        BumpTexture = CreateImageTexture(exportedMaterial.Texture.BumpTexture)
                    };
                case BumpMapKind.NORMAL:
                    return new NormalHeightSettings
                    {
                        Intensity = exportedMaterial.Material.bumpAmount,
                        NormalTexture = CreateImageTexture(exportedMaterial.Texture.BumpTexture)
                    };
                case BumpMapKind.DISPLACEMENT:
                    return new DisplacementHeightSettings
                    {
                        Amount = exportedMaterial.Material.bumpAmount,
                        DisplacementTexture = CreateImageTexture(exportedMaterial.Texture.BumpTexture)
                    };
                // An unrecognised bump map kind throws, but only when a bump texture is defined,
                // because the check above returns first.
                default:
                    throw new ArgumentOutOfRangeException(nameof(exportedMaterial.Material.bumpMapKind));
            }
        }

        /// <summary>
        /// Emissive colour and strength are copied as they are; no validation of strength is done.
        /// </summary>
        private static IlluminationSettings CreateIlluminationSettings(ExportedMaterial exportedMaterial)
        {
            return new IlluminationSettings
            {
                Color = exportedMaterial.Material.GetEmissiveColor(),
                Strength = exportedMaterial.Material.emissiveStrength
            };
        }

        private AlbedoSettings CreateAlbedoSettings(ExportedMaterial exportedMaterial)
        {
            var textureParams = exportedMaterial.Texture;
            // A defined diffuse texture selects a texture-based albedo; otherwise only the diffuse
            // colour is kept and the tint colour is dropped.
            if (textureParams.DiffuseTexture.IsDefined)
            {
                // The image fade threshold decides whether the diffuse colour is blended with the
                // texture; the plain texture variant keeps only tint and texture.
                if (MaterialThresholds.IsColoredAlbedoTexture(exportedMaterial.Material.imageFade))
                {
                    return new ColoredTextureAlbedoSettings
                    {
                        Color = exportedMaterial.Material.GetDiffuseColor(),
                        TintColor = exportedMaterial.Material.GetTintColor(),
                        Texture = CreateAlbedoTexture(exportedMaterial.Texture.DiffuseTexture),
                        ImageFade = exportedMaterial.Material.imageFade
                    };
                }
                return new TextureAlbedoSettings
                {
                    TintColor = exportedMaterial.Material.GetTintColor(),
                    Texture = CreateAlbedoTexture(exportedMaterial.Texture.DiffuseTexture),
                };
            }
            return new ColorAlbedoSettings
            {
                Color = exportedMaterial.Material.GetDiffuseColor(),
            };
        }

        /// <summary>
        /// Video detection goes by the file path check; anything not recognised as video is treated
        /// as an image.
        /// </summary>
        private Cad.Materials.Texture CreateAlbedoTexture(TextureSlotParams texture)
        {
            if (texture.File.IsVideoTextureFile())
            {
                return CreateVideoTexture(texture);
            }
            return CreateAlbedoImageTexture(texture);
        }

        private VideoTexture CreateVideoTexture(TextureSlotParams texture)
        {
            Cad.Materials.TextureSource thumbnailSource = null;
            var thumbnailLocalPath = string.Empty;

            // The thumbnail is produced at a temporary path and then copied, so the stored source
            // points at a file inside the imported-textures folder instead.
            if (_videoTextureHandler.TryGenerateVideoThumbnail(texture.File, out var temporaryThumbnailPath))
            {
                var bytes = _fileSystemProvider.ReadAllBytes(temporaryThumbnailPath);

                // Only the path from GetTexturePathAndHash is used; the hash it also computes from
                // the bytes is discarded here.
                thumbnailLocalPath = ExchangeableMaterialTextureFilesHelper.GetTexturePathAndHash(_materialExporter.ImportedTexturesPath, Path.GetFileName(temporaryThumbnailPath), bytes).Item1;
                // The target folder is created first so the write below has a directory to go
                // into.
                _fileSystemProvider.CreateDirectory(Path.GetDirectoryName(thumbnailLocalPath));
                _fileSystemProvider.WriteAllBytes(thumbnailLocalPath, bytes);

                thumbnailSource = new FilepathTextureSource
                {
                    Filepath = thumbnailLocalPath
                };
            }

            // The video file itself stays the video source; the thumbnail is attached separately
            // and may be null.
            var convertedTexture = new VideoTexture
            {
                VideoSource = new FilepathTextureSource
                {
                    Filepath = texture.File
                },
                Brightness = texture.Brightness,
                Slot = Convert(texture.Source),
                IsInverted = texture.IsInverted,
                Transformation = GetAlbedoTransformation(texture.Transformation, thumbnailLocalPath),
                ThumbnailSource = thumbnailSource
            };

            return convertedTexture;
        }

        private Transformation GetAlbedoTransformation(GlmSharp.mat3 textureTransformation, string file)
        {
            // Only a transformation exactly equal to the unset sentinel is treated as missing; any
            // other matrix is passed through below.
            if (textureTransformation == TextureTransformationHelper.UnsetTextureTransformation)
            {
                // When the CAD side gives relative scale factors it works out the scale itself, so
                // no explicit matrix is built.
                if (_cadMaterials.TextureTransformationUnit == TextureTransformationUnit.Factor)
                {
                    return new ImplicitTransformation();
                }

                // Both sizes default to 1, so if reading or measuring the file fails the
                // transformation is built from 1 and 1 instead of aborting the conversion.
                var dimensions = 1d;
                var physicalDimensions = 1d;
                // On success the tuple assignment replaces both defaults together; if the call
                // throws, neither is changed.
                try
                {
                    (dimensions, physicalDimensions) = Eltador.IO.BitmapTools.GetPhysicalSizeInMetersScaledToOneMeter(_fileSystemProvider.ReadAllBytes(file));
                }
                catch (Exception e)
                {
                    _logger.LogException(e);
                }

                // The measured pixel and physical sizes are turned into an explicit
                // double-precision matrix.
                var transformation = TextureTransformationHelper.GetTransformationDouble(dimensions, physicalDimensions, 0);

                return new ExplicitTransformation { Transformation = transformation };
            }

            return textureTransformation.ToDoubleMat3();
        }

        /// <summary>
        /// Used for mask, roughness and bump textures: unlike the albedo version it never reads the
        /// image file and returns an implicit transformation whenever the sentinel is set.
        /// </summary>
        private static Transformation GetTransformation(GlmSharp.mat3 textureTransformation)
        {
            if (textureTransformation == TextureTransformationHelper.UnsetTextureTransformation)
            {
                return new ImplicitTransformation();
            }

            return textureTransformation.ToDoubleMat3();
        }

        /// <summary>
        /// Same fields as CreateImageTexture, except that the transformation may be derived from
        /// the image's physical size.
        /// </summary>
        private ImageTexture CreateAlbedoImageTexture(TextureSlotParams texture)
        {
            var convertedTexture = new ImageTexture
            {
                ImageSource = new FilepathTextureSource
                {
                    Filepath = texture.File
                },
                Brightness = texture.Brightness,
                Slot = Convert(texture.Source),
                IsInverted = texture.IsInverted,
                Transformation = GetAlbedoTransformation(texture.Transformation, texture.File)
            };

            return convertedTexture;
        }

        /// <summary>
        /// Non-albedo texture objects always point at the original slot file and use the simpler
        /// transformation rule.
        /// </summary>
        private ImageTexture CreateImageTexture(TextureSlotParams texture)
        {
            var convertedTexture = new ImageTexture
            {
                ImageSource = new FilepathTextureSource
                {
                    Filepath = texture.File
                },
                Brightness = texture.Brightness,
                Slot = Convert(texture.Source),
                IsInverted = texture.IsInverted,
                Transformation = GetTransformation(texture.Transformation)
            };

            return convertedTexture;
        }

        private static SlotSource Convert(TextureSlotParams.SlotSource slot)
        {
            // The CAD slot source names colour channels only; the renderer's full-size and tiled
            // layouts have no counterpart there, so every slot reads the channels by default.
            return SlotSource.Default;
        }
    }
}
