/*
 * Turns Revit material appearance assets into engine materials such as DefaultMaterial,
 * GlassMaterial and WaterMaterial. ParseAppearance finds the asset for a material and asks
 * GetSchema which schema it belongs to. It then runs the parser registered for that schema in the
 * _schemas table, or, when none fits, builds a flat material from the MaterialNode's color. Each
 * schema parser reads named asset properties and turns colors, bitmaps and numbers into albedo,
 * reflection, height and transparency settings through shared Create* helpers; ParseTexture builds
 * image textures whose UV transform is converted from feet to meters. Results then get
 * video-texture substitution, texture transformation updates and keyword typing by name.
 * ParseGraphics builds a simpler material from the element's shaded color, and ParseDecals walks a
 * chain of decal assets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Materials;
using Eltador.Materials.Textures;
using Eltador.Revit.Plugin.Materials.Colors;
using Eltador.Revit.Plugin.Materials.Textures;
using Eltador.Revit.Plugin.RenderingSync;
using Eltador.UnitConversion;
using GlmSharp;
using Material = Eltador.Cad.Materials.Material;

namespace Eltador.Revit.Plugin.Materials
{
    /// <summary>
    /// Each instance builds its own schema table in the constructor, and the parsers in it are
    /// bound to that instance, so they can use its file locator and logger.
    /// </summary>
    public class MaterialParser
    {
        /// <summary>
        /// Resolves bitmap paths stored in assets against the document's own path; the resolved
        /// path becomes the file path of every image texture built here.
        /// </summary>
        private readonly IFileLocator _fileLocator;
        /// <summary>
        /// Receives the unknown-schema warning from ParseSchema and is also passed to each
        /// ParseDistance call.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Consulted after schema parsing; when it yields a video texture for the element, that
        /// texture replaces the image in the albedo.
        /// </summary>
        private readonly VideoTextureExtractor _videoTextureExtractor;
        /// <summary>
        /// Created in the constructor and applied to every material that passes through
        /// PostProcessAppearance.
        /// </summary>
        private readonly TextureTransformationPostProcessor _textureTransformationPostProcessor;
        /// <summary>
        /// Maps schema keys to their parser and to a property whose presence identifies the schema
        /// when the asset does not name its schema. Filled once in the constructor and only read
        /// afterwards.
        /// </summary>
        private readonly Dictionary<string, SchemaDescription> _schemas;
        /// <summary>
        /// Locates the appearance asset for a material and optional node; a null result makes the
        /// public ParseAppearance return null.
        /// </summary>
        private readonly AssetFinder _assetFinder;
        
        /// <summary>
        /// Values of a bump asset's "bumpmap_Type" property; ParseHeightSettings treats a missing
        /// value as Bump.
        /// </summary>
        private enum BumpMapType
        {
            Bump,
            Normal
        }

        /// <summary>
        /// Ceramic relief setting: Off reads no height data, Custom reads a bump map and an amount,
        /// and Wavy reads only the amount.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum CeramicBump
        {
            Off,
            Wavy,
            Custom
        }

        /// <summary>
        /// Ceramic glaze, which sets the roughness through RoughnessOf(CeramicApplication?).
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum CeramicApplication
        {
            HighGlossGlazed,
            Satin,
            Matte
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum CeramicType
        {
            Ceramic,
            Porcelain,
        }

        /// <summary>
        /// Concrete sealant, which sets the concrete roughness through
        /// RoughnessOf(ConcreteSealant?).
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum ConcreteSealant
        {
            None,
            Epoxy,
            Acrylic,
        }

        /// <summary>
        /// Concrete finish; only StampedCustom reads a bump map and amount, and every other finish
        /// leaves the concrete without height.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum ConcreteFinish
        {
            BroomStraight,
            BroomCurved,
            Smooth,
            Polished,
            StampedCustom
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum ConcreteWeathering
        {
            Off,
            Automatic,
            CustomImage
        }

        /// <summary>
        /// Builds a ceramic material. The "ceramic_color" property supplies both a plain color and,
        /// when a bitmap is connected to it, the albedo texture. Height comes from the pattern map
        /// when the pattern is on and resolves to a texture, otherwise from the custom bump map.
        /// Roughness follows the application, and specularity is fixed at 0.5.
        /// </summary>
        private Material ParseCeramicSchema(Document document, Asset asset)
        {
            var ceramicType = asset.FindByName("ceramic_type").ParseEnum<CeramicType>();
            var color = asset.FindByName("ceramic_color").ParseColor();
            var albedoTexture = ParseTexture(document, asset.FindByName("ceramic_color"));
            
            var finish = asset.FindByName("ceramic_application").ParseEnum<CeramicApplication>();
            
            
            // A missing or unparsed bump setting counts as Off, so neither the map nor the amount
            // is read.
            var bump = asset.FindByName("ceramic_bump").ParseEnum<CeramicBump>() ?? CeramicBump.Off;
            ImageTexture heightTexture = null;
            if (bump == CeramicBump.Custom)
            {
                heightTexture = ParseTexture(document, asset.FindByName("ceramic_bump_map"));
            }

            // Any bump setting other than Off reads an amount, even without a custom map. Without
            // a map the amount only matters if the pattern supplies a texture, and then the
            // pattern amount is used instead.
            double? height = null;
            if (bump != CeramicBump.Off)
            {
                height = asset.FindByName("ceramic_bump_amount").ParseDouble();
            }

            // A missing pattern flag counts as false, so the pattern map and its amount are not
            // read.
            var isPattern = asset.FindByName("ceramic_pattern").ParseBoolean() ?? false;
            ImageTexture patternTexture = null;
            double? patternHeight = null;
            if (isPattern)
            {
                patternTexture = ParseTexture(document, asset.FindByName("ceramic_pattern_map"));
                patternHeight = asset.FindByName("ceramic_pattern_amount").ParseDouble();
            }

            
            // ParseTint yields white unless the common tint toggle is on, so by default the albedo
            // color is left unchanged.
            var tintColor = ParseTint(asset);
            var albedoColor = color ?? dvec3.Ones;
            // The pattern takes precedence over the bump. With both textures present, the pattern
            // map and its amount are used: pattern amount 0.3 and bump amount 0.8 give height 0.3.
            // Without a pattern texture the bump amount 0.8 is used. A missing amount becomes 0.
            var finalHeightTexture= patternTexture ?? heightTexture;
            var finalHeightAmount = patternTexture != null ? patternHeight ?? 0 : height ?? 0;

            // Missing application gives the fallback roughness 0.20.
            var roughness = RoughnessOf(finish);
            var specularity = 0.5;
 
            // CreateUnspecifiedHeightSettings returns null when no height texture resolved, so an
            // amount alone leaves the ceramic flat.
            return new DefaultMaterial
            {                
                Albedo = CreateAlbedoSettings(albedoColor, albedoTexture, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specularity),
                Height = CreateUnspecifiedHeightSettings(finalHeightTexture, finalHeightAmount),
            };
        }

        /// <summary>
        /// Maps the glaze to roughness: high gloss 0.10, satin 0.40, matte 0.70. A missing value,
        /// or any value outside the three cases, falls back to 0.20.
        /// </summary>
        private static double RoughnessOf(CeramicApplication? finish)
        {
            if (finish.HasValue)
                switch (finish.Value)
                {
                    case CeramicApplication.HighGlossGlazed:
                        return 0.10;
                    case CeramicApplication.Satin:
                        return 0.40;
                    case CeramicApplication.Matte:
                        return 0.70;
                }
            return 0.20;
        }

        /// <summary>
        /// Builds a concrete material. The "concrete_color" property gives the color and, when a
        /// bitmap is connected, the albedo texture. The sealant sets the roughness, specularity is
        /// fixed at 0.4, and height exists only for the stamped custom finish with a resolvable
        /// bump map.
        /// </summary>
        private Material ParseConcreteSchema(Document document, Asset asset)
        {
            var color = asset.FindByName("concrete_color").ParseColor();
            var albedoTexture = ParseTexture(document, asset.FindByName("concrete_color"));
            var seal = asset.FindByName("concrete_sealant").ParseEnum<ConcreteSealant>();
              
            
            var finish = asset.FindByName("concrete_finish").ParseEnum<ConcreteFinish>();
            ImageTexture heightTexture = null;
            double? heightAmount = null;
            // A missing finish parses to null, which is not StampedCustom, so no bump data is
            // read.
            if (finish == ConcreteFinish.StampedCustom)
            {
                heightTexture = ParseTexture(document, asset.FindByName("concrete_bump_map"));
                heightAmount = asset.FindByName("concrete_bump_amount").ParseDouble();
            }
            
            var weathering = asset.FindByName("concrete_brightmode").ParseEnum<ConcreteWeathering>();
            if (weathering == ConcreteWeathering.CustomImage)
            {
                var customWeathering = ParseTexture(document, asset.FindByName("concrete_bm_map"));                
            }
            
            var tintColor = ParseTint(asset);
            var albedoColor = color ?? dvec3.Ones;
            // Outside the stamped custom finish the amount is 0 and the texture null, so no height
            // settings are created.
            var finalHeightAmount = heightAmount ?? 0;

            var roughness = RoughnessOf(seal);
            var specularity = 0.4;

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, albedoTexture, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specularity),
                Height = CreateUnspecifiedHeightSettings(heightTexture, finalHeightAmount),
            };
        }

        /// <summary>
        /// Maps the sealant to roughness: none 0.95, epoxy 0.9, acrylic 0.8. A missing sealant also
        /// gives 0.8.
        /// </summary>
        private static double RoughnessOf(ConcreteSealant? finish)
        {
            if (finish.HasValue)
                switch (finish.Value)
                {
                    case ConcreteSealant.None:
                        return 0.95;
                    case ConcreteSealant.Epoxy:
                        return 0.9;
                    case ConcreteSealant.Acrylic:
                        return 0.8;
                }
            return 0.8;
        }

        /// <summary>
        /// Stores the dependencies and builds the schema table. Each entry pairs a key, as found in
        /// an asset's "BaseSchema" property or derived from its "UIDefinition", with the parser to
        /// run and with the property GetSchema probes when neither naming property leads to a known
        /// key.
        /// </summary>
        public MaterialParser(IFileLocator fileLocator, ILogger logger, VideoTextureExtractor videoTextureExtractor, AssetFinder assetFinder)
        {
            _fileLocator = fileLocator;
            _logger = logger;
            _videoTextureExtractor = videoTextureExtractor;
            _assetFinder = assetFinder;
            _textureTransformationPostProcessor = new TextureTransformationPostProcessor();
            // Detecting properties must be exact names. Related schemas are told apart only by
            // them: "metal_type" marks MetalSchema and "metal_f0" marks PrismMetalSchema, while
            // "glazing_transmittance_color" and "glazing_transmission_color" separate
            // GlazingSchema from PrismGlazingSchema.
            _schemas = new Dictionary<string, SchemaDescription>
            {
                {
                    "CeramicSchema",
                    new SchemaDescription(ParseCeramicSchema, "ceramic_color")
                },
                {
                    "ConcreteSchema",
                    new SchemaDescription(ParseConcreteSchema, "concrete_color")
                },
                {
                    "GenericSchema",
                    new SchemaDescription(ParseGenericSchema, "generic_diffuse")
                },
                {
                    "GlazingSchema",
                    new SchemaDescription(ParseGlazingSchema, "glazing_transmittance_color")
                },
                {
                    "HardwoodSchema",
                    new SchemaDescription(ParseHardwoodSchema, "hardwood_color")
                },
                {
                    "MasonryCMUSchema",
                    new SchemaDescription(ParseMasonrySchema, "masonrycmu_color")
                },
                {
                    "MetallicPaintSchema",
                    new SchemaDescription(ParseMetallicPaintSchema, "metallicpaint_base_color")
                },
                {
                    "MetalSchema",
                    new SchemaDescription(ParseMetalSchema, "metal_type")
                },
                {
                    "MirrorSchema",
                    new SchemaDescription(ParseMirrorSchema, "mirror_tintcolor")
                },
                {
                    "PlasticVinylSchema",
                    new SchemaDescription(ParsePlasticVinylSchema, "plasticvinyl_color")
                },
                {
                    "PrismGlazingSchema",
                    new SchemaDescription(ParsePrismGlazingSchema, "glazing_transmission_color")
                },
                {
                    "PrismLayeredSchema",
                    new SchemaDescription(ParsePrismLayeredSchema, "layered_diffuse")
                },
                {
                    "PrismMetalSchema",
                    new SchemaDescription(ParsePrismMetalSchema, "metal_f0")
                },
                {
                    "PrismOpaqueSchema",
                    new SchemaDescription(ParsePrismOpaqueSchema, "opaque_albedo")
                },
                {
                    "PrismTransparentSchema",
                    new SchemaDescription(ParsePrismTransparentSchema, "transparent_color")
                },
                {
                    "SolidGlassSchema",
                    new SchemaDescription(ParseSolidGlassSchema, "solidglass_transmittance")
                },
                {
                    "StoneSchema",
                    new SchemaDescription(ParseStoneSchema, "stone_color")
                },
                {
                    "WallPaintSchema",
                    new SchemaDescription(ParseWallPaintSchema, "wallpaint_color")
                },
                {
                    "WaterSchema",
                    new SchemaDescription(ParseWaterSchema, "water_type")
                }
            };
        }

        /// <summary>
        /// Builds a material from the element's shaded-view settings rather than from its
        /// appearance asset. It sets the name, a solid albedo when the color is valid, and alpha
        /// transparency when Transparency is nonzero. Reflection stays null, and no schema, texture
        /// or post-processing is involved.
        /// </summary>
        public Material ParseGraphics(Autodesk.Revit.DB.Material materialElement)
        {
            DefaultMaterial result = new DefaultMaterial()
            {
                Name = materialElement.Name,
                Albedo = null,
                Reflection = null
            };

            var color = materialElement.Color;
            // A null or invalid color leaves Albedo null rather than substituting a default.
            if (color != null && color.IsValid)
            {
                result.Albedo = new ColorAlbedoSettings { Color = color.ToDvec3() }; 
            }
            // Transparency is an integer percentage here; 0 means fully opaque, so no transparency
            // settings are attached.
            if (materialElement.Transparency != 0)
            {
                // For example 40 gives opacity 0.6; the refractive index and tint come from
                // MaterialConstants fallbacks.
                var opacity = TransparencyToOpacity(materialElement.Transparency);
                result.Transparency = new AlphaTransparencySettings
                {
                    Opacity = opacity, RefractiveIndex = MaterialConstants.IndexOfRefractionFallback, TintColor = MaterialConstants.TintColorFallback
                };
            }
            return result;
        }

        /// <summary>
        /// Parses a material's rendering appearance. Returns null when no asset is found or when
        /// parsing yields nothing. Otherwise the element name is copied onto the result before
        /// PostProcess, so the keyword typifier sees the final name. The node is optional and is
        /// used only for the asset lookup and the color fallback.
        /// </summary>
        public Material ParseAppearance(Autodesk.Revit.DB.Material material, MaterialNode node = null)
        {
            var document = material.Document;
            var asset = _assetFinder.FindAsset(material, node);
            if (asset == null)
                return null;
            var result = ParseAppearance(node, asset, document, material);
            if (result == null)
                return null;
            result.Name = material.Name;
            return PostProcess(result);
        }

        /// <summary>
        /// Converts a 0–100 percentage to opacity: 30 gives 1.0 - 0.3 = 0.7, and 100 gives 0.
        /// Nothing clamps, so values outside that range give an opacity outside 0..1.
        /// </summary>
        public static double TransparencyToOpacity(int transparency)
        {
            return 1.0 - transparency / 100.0;
        }

        /// <summary>
        /// Resolves the schema material for the asset, with two fallbacks. An asset with fewer than
        /// two properties is swapped for the application's appearance asset of the same name, but
        /// only when exactly one such asset exists; zero or several matches keep the original. When
        /// no schema parser applies and a node is given, a flat material is built from the node's
        /// color and transparency.
        /// </summary>
        private Material ParseAppearance(MaterialNode node, Asset asset, Document document, Autodesk.Revit.DB.Material materialElement)
        {
            if (asset.Size <2)
            {
                var assets = document.Application.GetAssets(AssetType.Appearance);
                var assetName = asset.Name;
                // Name comparison is exact and case-sensitive, as with the string == operator.
                var filtered = assets.Where(x => x.Name == assetName).ToList();
                if (filtered.Count == 1)
                {
                    asset = filtered[0];
                }
            }


            
            
            var result = ParseSchema(document, asset);

            // Without a node, a null schema result is not replaced.
            if (result == null && node != null)
            {
                var simpleMaterial = new DefaultMaterial()
                {
                    Albedo = null,
                    Reflection = null
                };
                var color = node.Color;
                // The node color is used as is, with no tint and no texture.
                simpleMaterial.Albedo = new ColorAlbedoSettings { Color = color.ToDvec3() };
                // Node transparency is treated as a 0..1 fraction, unlike the element's
                // percentage: 0.25 gives opacity 0.75. The refractive index 1.5 and the white tint
                // are fixed.
                if (node.Transparency > 0)
                {
                    simpleMaterial.Transparency = new AlphaTransparencySettings()
                    {
                        Opacity = 1.0 - node.Transparency, RefractiveIndex = 1.5, TintColor = dvec3.Ones
                    };
                }
                result = simpleMaterial;
            }

            // Post-processing runs for both schema results and the node fallback.
            result = PostProcessAppearance(result, materialElement);

            return result;
        }   

        /// <summary>
        /// Only a DefaultMaterial goes through MaterialKeywordTypifier.ApplyName, whose return
        /// value replaces it; other material types are returned as they are.
        /// </summary>
        private Material PostProcess(Material result)
        {
            return result is DefaultMaterial m
                ? MaterialKeywordTypifier.ApplyName(m)
                : result;
        }

        /// <summary>
        /// If the element carries a video texture, that texture replaces the albedo of the material
        /// types listed in the switch. Texture transformations are then updated for the material in
        /// every case. Types not listed, such as glass or water materials, keep their albedo.
        /// </summary>
        private Material PostProcessAppearance(Material material, Autodesk.Revit.DB.Material materialElement)
        {
            if (_videoTextureExtractor.TryExtractVideoTexture(materialElement, out var videoTexture))
            { 
                // Builds a new albedo around the video texture. A colored-texture albedo keeps its
                // color, image fade and tint, and a texture albedo keeps its tint. Any other
                // albedo, including a plain color or null, becomes a texture albedo with a white
                // tint, so a plain color is dropped.
                AlbedoSettings CreateWithVideoTexture(AlbedoSettings albedo)
                {
                    return albedo switch
                    {
                        ColoredTextureAlbedoSettings coloredTextureAlbedoSettings
                            => new ColoredTextureAlbedoSettings
                            {
                                Color = coloredTextureAlbedoSettings.Color,
                                Texture = videoTexture,
                                ImageFade = coloredTextureAlbedoSettings.ImageFade,
                                TintColor = coloredTextureAlbedoSettings.TintColor
                            },
                        TextureAlbedoSettings textureAlbedoSettings
                            => new TextureAlbedoSettings { Texture = videoTexture, TintColor = textureAlbedoSettings.TintColor },
                        _ => new TextureAlbedoSettings { Texture = videoTexture, TintColor = dvec3.Ones }
                    };
                }

                // The first case whose type matches the runtime type wins, and the albedo is
                // replaced in place on that material.
                switch (material)
                {
                    case CarpetMaterial carpetMaterial: carpetMaterial.Albedo = CreateWithVideoTexture(carpetMaterial.Albedo); break;
                    case ClearcoatMaterial clearcoatMaterial: clearcoatMaterial.Albedo = CreateWithVideoTexture(clearcoatMaterial.Albedo); break;
                    case DefaultMaterial defaultMaterial: defaultMaterial.Albedo = CreateWithVideoTexture(defaultMaterial.Albedo); break;
                    case SelfIlluminatedMaterial selfIlluminatedMaterial: selfIlluminatedMaterial.Albedo = CreateWithVideoTexture(selfIlluminatedMaterial.Albedo); break;
                    case FoliageMaterial foliageMaterial: foliageMaterial.Albedo = CreateWithVideoTexture(foliageMaterial.Albedo); break;
                    case GrassMaterial grassMaterial: grassMaterial.Albedo = CreateWithVideoTexture(grassMaterial.Albedo); break;                    
                }
            }
            // Runs after the video substitution, so a replaced texture is processed too.
            _textureTransformationPostProcessor.UpdateTextureTransformations(material);
            
            return material;
        }

        /// <summary>
        /// Collects decals by walking a chain. Each ParseDecal call reads one decal from the
        /// current asset and moves `asset` on to the asset it references as "surface_material". The
        /// loop stops at the first asset that yields no decal, so decals come out in the order the
        /// chain is walked.
        /// </summary>
        public ParsedDecal[] ParseDecals(Asset asset, Document document)
        {
            var result = new List<ParsedDecal>();
            while (ParseDecal(ref asset, document) is { } decal)
            {
                result.Add(decal);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Decides the schema key in three steps, and the first that succeeds wins. An explicit
        /// "BaseSchema" string is returned as is, even if the table lacks it. Next comes a
        /// "UIDefinition" path whose middle backslash-separated part plus "Schema" is a known key.
        /// Last comes the first table entry whose detecting property exists on the asset. Returns
        /// null when none applies.
        /// </summary>
        private string GetSchema(Asset asset)
        {
            if (asset.FindByName("BaseSchema") is AssetPropertyString baseSchemaProperty)
            {
                return baseSchemaProperty.Value;
            }
            if (asset.FindByName("UIDefinition") is AssetPropertyString uiDefinitionProperty)
            {
                // Splitting into at most three parts keeps any further backslashes inside the last
                // part. For example "A\Ceramic\B\C" splits into "A", "Ceramic" and "B\C", giving
                // "CeramicSchema". Fewer than three parts skips this step.
                var components = uiDefinitionProperty.Value.Split(new[] { '\\' }, 3);
                if (components.Length == 3)
                {
                    var baseSchema = components[1] + "Schema";
                    if (_schemas.ContainsKey(baseSchema))
                    {
                        return baseSchema;
                    }
                }
            }
            // Probing follows the dictionary's enumeration order, so an asset that carries the
            // detecting properties of two schemas gets whichever entry comes first.
            foreach (var schema in _schemas)
            {
                if (asset.FindByName(schema.Value.DetectingProperty) != null)
                {
                    return schema.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the parser registered for the asset's schema. A null key or one missing from the
        /// table logs a warning with the asset's debug dump and returns null. This includes a
        /// "BaseSchema" value the table lacks. The null lets ParseAppearance fall back to the node
        /// color.
        /// </summary>
        public Material ParseSchema(Document document, Asset asset)
        {
            var schema = GetSchema(asset);
            if (schema != null && _schemas.TryGetValue(schema, out var s))
            {
                return s.Parser(document, asset);
            }
            var assetAsString = AssetDebugger.GetDebugString(asset);
            _logger.LogWarning("Unknown BaseSchema: " + assetAsString);
            return null;
        }

        /// <summary>
        /// Finds the first connected asset that carries a "unifiedbitmap_Bitmap" string and turns
        /// it into an ImageTexture; other connected properties are skipped. Scale and offset are
        /// read as distances and converted from feet to meters, and rotation is read in degrees.
        /// Each prefers the "texture_" name over the "unifiedbitmap_" one. Inversion and RGB amount
        /// are carried along. Returns null for a null property or when no connected asset matches.
        /// </summary>
        private ImageTexture ParseTexture(Document document, AssetProperty property)
        {
            if (property == null)
            {
                return null;
            }
            foreach (var connectedProperty in property.GetAllConnectedProperties())
            {
                if (connectedProperty is Asset bitmapAsset
                    && bitmapAsset.FindByName("unifiedbitmap_Bitmap") is AssetPropertyString filepathProperty)
                {                    
                    var filepath = filepathProperty.Value;
                    // Resolves the stored path relative to the document's path; the out value is
                    // the path the texture will load.
                    _fileLocator.Search(filepath, document.PathName, out var filepathAbsolute);

                    // A missing invert flag means not inverted, and a missing RGB amount means
                    // brightness 1.
                    var invert = bitmapAsset.FindByName("unifiedbitmap_Invert").ParseBoolean() ?? false;
                    var resultBrightness = bitmapAsset.FindByName("unifiedbitmap_RGBAmount").ParseDouble() ?? 1;
                    // A missing scale counts as 1 foot before conversion, and a missing offset
                    // counts as 0.
                    var resultScaleXInMeters = LengthUnitConverter.FootToMeter(
                        (bitmapAsset.FindByName("texture_RealWorldScaleX").ParseDistance(_logger) 
                         ?? bitmapAsset.FindByName("unifiedbitmap_RealWorldScaleX").ParseDistance(_logger)) ?? 1);
                    var resultScaleYInMeters = LengthUnitConverter.FootToMeter(
                        (bitmapAsset.FindByName("texture_RealWorldScaleY").ParseDistance(_logger) 
                         ?? bitmapAsset.FindByName("unifiedbitmap_RealWorldScaleY").ParseDistance(_logger)) ?? 1);
                    var resultOffsetXinMeters = LengthUnitConverter.FootToMeter(
                        (bitmapAsset.FindByName("texture_RealWorldOffsetX").ParseDistance(_logger) 
                         ?? bitmapAsset.FindByName("unifiedbitmap_RealWorldOffsetX").ParseDistance(_logger)) ?? 0);
                    var resultOffsetYinMeters = LengthUnitConverter.FootToMeter(
                        (bitmapAsset.FindByName("texture_RealWorldOffsetY").ParseDistance(_logger) 
                         ?? bitmapAsset.FindByName("unifiedbitmap_RealWorldOffsetY").ParseDistance(_logger)) ?? 0);
                    // The angle is converted from degrees to radians, so 90 gives π/2. A missing
                    // angle is 0.
                    var resultRotationInRadian = Calculator.DegreeToRadian(bitmapAsset.FindByName("texture_WAngle").ParseDouble()
                                                                           ?? bitmapAsset.FindByName("unifiedbitmap_WAngle").ParseDouble() ?? 0);


                    // Builds the linear scale-and-rotation part of the UV transform from the
                    // converted values.
                    var transformationXYPart =
                        TextureTransformationHelper.GetTransformationDouble(resultScaleXInMeters,
                            resultScaleYInMeters, resultRotationInRadian);

                    // The offset is mapped through the same linear part, and its xy is stored
                    // negated as the translation column. Texture lookups are therefore shifted by
                    // the scaled and rotated offset rather than by raw meters.
                    var transformationOffset = transformationXYPart * new dvec3(resultOffsetXinMeters, resultOffsetYinMeters, 1.0);
                    var transformationComplete = new dmat3(transformationXYPart.Column0, transformationXYPart.Column1,
                        new dvec3(-transformationOffset.xy, 1.0));
 
                    return new ImageTexture
                    {
                        ImageSource = new FilepathTextureSource{Filepath = filepathAbsolute },
                        Transformation = transformationComplete,
                        IsInverted = invert,
                        Brightness = resultBrightness,
                        Slot = SlotSource.Red
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Reads a bump property of the Prism schemas. The first connected asset with a
        /// "bumpmap_Bitmap" string decides the result. Its "bumpmap_Type" selects either a bump
        /// map, whose amount comes from ParseBumpAmount, or a normal map, whose intensity comes
        /// from ParseNormalIntensity; a missing type counts as Bump. A null property or no bitmap
        /// asset gives null.
        /// </summary>
        private HeightSettings ParseHeightSettings(Document document, AssetProperty property)
        {
            if (property == null)
            {
                return null;
            }
            foreach (var connectedProperty in property.GetAllConnectedProperties())
            {
                if (connectedProperty is Asset bitmapAsset
                    && bitmapAsset.FindByName("bumpmap_Bitmap") is AssetPropertyString)
                {
                    // The same texture is used for either kind of map; only the settings type and
                    // its strength value differ.
                    var texture = ParseBumpmapTexture(document, bitmapAsset);
                    var type = bitmapAsset.FindByName("bumpmap_Type").ParseEnum<BumpMapType>() ?? BumpMapType.Bump;
                    switch (type)
                    {
                        case BumpMapType.Bump:
                            var bumpAmount = ParseBumpAmount(bitmapAsset, _logger);
                            return new BumpHeightSettings
                            {
                                BumpTexture = texture,
                                Amount = bumpAmount
                            };
                        case BumpMapType.Normal:
                            var normalIntensity = ParseNormalIntensity(bitmapAsset);
                            return new NormalHeightSettings()
                            {
                                NormalTexture = texture,
                                Intensity = normalIntensity
                            };
                        default:
                            return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the texture for a bump asset with the same transform as ParseTexture. It reads
        /// only the "texture_" names for scale, offset and angle, with no "unifiedbitmap_"
        /// fallback. Inversion is fixed to false and brightness to 1. Returns null when the bitmap
        /// path is missing.
        /// </summary>
        private ImageTexture ParseBumpmapTexture(Document document, Asset bitmapAsset)
        {
            if (bitmapAsset.FindByName("bumpmap_Bitmap") is not AssetPropertyString filepathProperty)
            {
                return null;
            }
            var filepath = filepathProperty.Value;
            _fileLocator.Search(filepath, document.PathName, out var filepathAbsolute);

            var resultScaleXInMeters = LengthUnitConverter.FootToMeter(bitmapAsset.FindByName("texture_RealWorldScaleX").ParseDistance(_logger) ?? 1);
            var resultScaleYInMeters = LengthUnitConverter.FootToMeter(bitmapAsset.FindByName("texture_RealWorldScaleY").ParseDistance(_logger) ?? 1);
            var resultOffsetXinMeters = LengthUnitConverter.FootToMeter(bitmapAsset.FindByName("texture_RealWorldOffsetX").ParseDistance(_logger) ?? 0);
            var resultOffsetYinMeters = LengthUnitConverter.FootToMeter(bitmapAsset.FindByName("texture_RealWorldOffsetY").ParseDistance(_logger) ?? 0);
            var resultRotationInRadian = Calculator.DegreeToRadian(bitmapAsset.FindByName("texture_WAngle").ParseDouble() ?? 0);

            var transformationXYPart =
                TextureTransformationHelper.GetTransformationDouble(resultScaleXInMeters,
                    resultScaleYInMeters, resultRotationInRadian);

            var transformationOffset = transformationXYPart * new dvec3(resultOffsetXinMeters, resultOffsetYinMeters, 1.0);
            var transformationComplete = new dmat3(transformationXYPart.Column0, transformationXYPart.Column1,
                new dvec3(-transformationOffset.xy, 1.0));

            return new ImageTexture
            {
                ImageSource = new FilepathTextureSource { Filepath = filepathAbsolute },
                IsInverted = false,
                Brightness = 1,
                Slot = SlotSource.Red,
                Transformation = transformationComplete
            };
        }

        /// <summary>
        /// Turns the bump depth distance into an amount by multiplying it by 12 and then by 5, so
        /// by 60 in all. For example a depth of 0.05 gives 12 × 0.05 × 5 = 3. A missing depth gives
        /// 1.
        /// </summary>
        private static double ParseBumpAmount(Asset bitmapAsset, ILogger logger)
        {
            var depth = bitmapAsset.FindByName("bumpmap_Depth").ParseDistance(logger);
            if (depth is not { } someDepth)
            {
                return 1;
            }
            const double convertFootToInches = 12;
            const double scale = 5;
            return convertFootToInches * someDepth * scale;
        }

        /// <summary>
        /// Divides the normal scale by 2.5. A missing scale counts as 1 and gives 0.4, and a scale
        /// of 2.5 gives 1.0.
        /// </summary>
        private static double ParseNormalIntensity(Asset bitmapAsset)
        {
            return (bitmapAsset.FindByName("bumpmap_NormalScale").ParseDouble() ?? 1) / 2.5;
        }

        /// <summary>
        /// Returns white unless "common_Tint_toggle" parses as true; then it returns the tint
        /// color, or white if that color cannot be read. Callers multiply colors by the result, so
        /// white leaves them unchanged.
        /// </summary>
        private dvec3 ParseTint(Asset asset)
        {
            if (asset.FindByName("common_Tint_toggle").ParseBoolean() ?? false)
            {
                return asset.FindByName("common_Tint_color").ParseColor() ?? dvec3.Ones;
            }
            return dvec3.Ones;
        }

        /// <summary>
        /// Keeps the color unchanged; this overload is used where no tint is applied, as for Prism
        /// transparent and solid glass.
        /// </summary>
        private static AlbedoSettings CreateColorAlbedoSettings(dvec3 albedoColor)
        {
            return new ColorAlbedoSettings
            {
                Color = albedoColor,
            };
        }
        
        /// <summary>
        /// Multiplies per channel: color (0.8, 0.6, 0.4) with tint (0.5, 1, 1) gives (0.4, 0.6,
        /// 0.4).
        /// </summary>
        private static AlbedoSettings CreateColorAlbedoSettings(dvec3 albedoColor, dvec3 tintColor)
        {
            return new ColorAlbedoSettings
            {
                Color = albedoColor * tintColor,
            };
        }

        /// <summary>
        /// Chooses the albedo form. Without a texture it is a plain color of albedo × tint. With a
        /// texture and a fade of exactly 1.0 it is a pure texture albedo carrying the tint. With
        /// any other fade it is a colored-texture albedo that mixes the tinted color and the
        /// texture by that fade; hardwood with a tint passes 0.5 and gets this mixed form.
        /// </summary>
        private static AlbedoSettings CreateAlbedoSettings(dvec3 albedoColor, ImageTexture albedoTexture,
            dvec3 tintColor, double albedoImageFade = 1.0)
        {
            if (albedoTexture is null)
            {
                return CreateColorAlbedoSettings(albedoColor, tintColor);
            }

            // Exact comparison: a fade that differs from 1.0 even slightly selects the mixed form.
            if (albedoImageFade.Equals(1.0))
            {
                return new TextureAlbedoSettings
                {
                    Texture = albedoTexture,
                    TintColor = tintColor,
                };
            }

            return new ColoredTextureAlbedoSettings
            {
                Texture = albedoTexture,
                TintColor = tintColor,
                Color = albedoColor * tintColor,
                ImageFade = albedoImageFade
            };
        }

        /// <summary>
        /// Returns null without a texture, so an amount alone never produces height. The optional
        /// displacement height is passed only by the generic schema.
        /// </summary>
        private HeightSettings CreateUnspecifiedHeightSettings(ImageTexture heightTexture, double height,
            double? upgradedBumpToDisplacementHeight = null)
        {
            if (heightTexture == null)
            {
                return null;
            }
            return new UnspecifiedHeightSettings()
            {
                Height = height,
                Texture = heightTexture,
                UpgradedBumpToDisplacementHeight = upgradedBumpToDisplacementHeight
            };
        }
        
        /// <summary>
        /// Basic reflection carries roughness and specular but no metallic; it is used by glass,
        /// self-illuminated and decal materials.
        /// </summary>
        private static BasicReflectionSettings CreateBasicReflectionSettings(double roughness, double specular)
        {
            return new BasicReflectionSettings
            {
                Roughness = new PlainRoughnessSettings
                {
                    Roughness = roughness
                },
                Specular = specular
            };
        }

        /// <summary>
        /// When a roughness texture is present it replaces the scalar, and the roughness argument
        /// is ignored.
        /// </summary>
        private BasicReflectionSettings CreateBasicReflectionSettings(ImageTexture roughnessTexture, double roughness,
            double specular)
        {
            RoughnessSettings roughnessSettingsResult;
            if (roughnessTexture != null)
            {
                roughnessSettingsResult = new TextureRoughnessSettings()
                {
                    RoughnessTexture = roughnessTexture,
                };
            }
            else
            {
                roughnessSettingsResult = new PlainRoughnessSettings
                {                                     
                    Roughness = roughness
                };
            }
            
            return new BasicReflectionSettings
            {
                Roughness = roughnessSettingsResult,
                Specular = specular
            };
        }
        
        /// <summary>
        /// Full reflection adds metallic, which defaults to 0 for non-metals.
        /// </summary>
        private static FullReflectionSettings CreateFullReflectionSettings(double roughness, double specular,
            double metallic = 0.0)
        {
            return new FullReflectionSettings
            {
                Roughness = new PlainRoughnessSettings
                {
                    Roughness = roughness
                },
                Specular = specular,
                Metallic = metallic
            };
        }

        /// <summary>
        /// Selects texture or scalar roughness the same way as the basic overload, and adds
        /// metallic.
        /// </summary>
        private FullReflectionSettings CreateFullReflectionSettings(ImageTexture roughnessTexture, double roughness,
            double specular, double metallic = 0.0)
        {
            RoughnessSettings roughnessSettingsResult;
            if (roughnessTexture != null)
            {
                roughnessSettingsResult = new TextureRoughnessSettings()
                {
                    RoughnessTexture = roughnessTexture,
                };
            }
            else
            {
                roughnessSettingsResult = new PlainRoughnessSettings
                {                                     
                    Roughness = roughness
                };
            }
            return new FullReflectionSettings
            {
                Roughness = roughnessSettingsResult,
                Specular = specular,
                Metallic = metallic
            };
        }

        /// <summary>
        /// A transparency texture combined with an opacity of exactly 1.0 is treated as a cutout
        /// mask; every other case goes to CreateAlphaTransperancySettings. So a generic material
        /// with a cutout map and no transparency value (opacity 1) gets a mask, while the same map
        /// with opacity 0.8 becomes a transparency texture.
        /// </summary>
        private static TransparencySettings CreateTransparencySettings(ImageTexture transparencyTexture, double opacity,
            double refractiveIndex, dvec3 tintColor, bool isFrostedGlass = false)
        {
            if (transparencyTexture != null && opacity.Equals(1.0))
            {
                return new MaskTextureTransparencySettings
                {
                    MaskTexture = transparencyTexture
                };
            }
            return CreateAlphaTransperancySettings(transparencyTexture, opacity, refractiveIndex, tintColor, isFrostedGlass);
        }

        /// <summary>
        /// Checks in priority order. A texture gives texture-driven transparency whatever the
        /// opacity. Otherwise the frosted flag gives frosted glass. Otherwise it is plain alpha,
        /// which is null at opacity exactly 1.0. Both special settings are returned as
        /// AlphaTransparencySettings, so they carry opacity, refractive index and tint too.
        /// </summary>
        private static AlphaTransparencySettings CreateAlphaTransperancySettings(ImageTexture transparencyTexture, double opacity,
            double refractiveIndex, dvec3 tintColor, bool isFrostedGlass = false)
        {
            if (transparencyTexture != null)
            {
                return new TransparencyTextureTransparencySettings
                {
                    TransparencyTexture = transparencyTexture,
                    Opacity = opacity,
                    RefractiveIndex = refractiveIndex,
                    TintColor = tintColor,
                };
            }
            if (isFrostedGlass)
            {
                return new FrostedGlassTransparencySettings
                {
                    Opacity = opacity,
                    RefractiveIndex = refractiveIndex,
                    TintColor = tintColor,
                };
            }
            else return CreateAlphaTransparencySettings(opacity, refractiveIndex, tintColor);
        }
        
        /// <summary>
        /// Returns null at opacity exactly 1.0, so a fully opaque material gets no transparency.
        /// The overload further down takes the tint first, always returns settings, and is chosen
        /// by the argument types.
        /// </summary>
        private static AlphaTransparencySettings CreateAlphaTransparencySettings(double opacity,
            double refractiveIndex, dvec3 tintColor)
        {
            if (opacity.Equals(1.0))
            {
                return null;
            }
            return new AlphaTransparencySettings
            {                
                Opacity = opacity,
                RefractiveIndex = refractiveIndex,
                TintColor = tintColor
            };
        }

        /// <summary>
        /// Null without a texture, so materials without a cutout get no transparency.
        /// </summary>
        private MaskTextureTransparencySettings CreateMaskTrasparencySettings(ImageTexture transparencyMaskTexture)
        {
            if (transparencyMaskTexture == null)
            {
                return null;
            }
            return new MaskTextureTransparencySettings
            {
                MaskTexture = transparencyMaskTexture
            };
        }

        /// <summary>
        /// The color goes through the explicit conversion to ExplicitColor. The strength is passed
        /// unchanged: callers pass a luminance or a default lumen value.
        /// </summary>
        private IlluminationSettings CreateIlluminationSettings(dvec3 color, double strength)
        {
            return new IlluminationSettings
            {
                Color = (ExplicitColor)color,
                Strength = strength
            };
        }

        /// <summary>
        /// Starts from the color, or from white when it is missing. When a temperature is given, it
        /// multiplies per channel by the RGB of that temperature, which is first narrowed to float.
        /// It always returns a value, which lets callers use .Value on the result.
        /// </summary>
        private static dvec3 ScaleWithTemperature(dvec3? color, double? temperature)
        {
            dvec3 result = color ?? dvec3.Ones;
            if (temperature.HasValue)
            {
                result *= ColorUtils.GetRgbFromTemperature((float)temperature.Value);
            }

            return result;
        }

        /// <summary>
        /// Reads one decal from `asset` and, on success, moves `asset` on to the asset referenced
        /// by "surface_material" so the caller can read the next decal. Returns null and leaves
        /// `asset` unchanged in three cases: "decal-1" is not a reference, no "DecalAppearance"
        /// asset is connected, or "surface_material" is missing. In the last case the decal already
        /// parsed is dropped.
        /// </summary>
        private ParsedDecal ParseDecal(ref Asset asset, Document document)
        {
            if (asset.FindByName("decal-1") is not AssetPropertyReference decalProperty)
            {
                return null;
            }
            const double convertFromFootToMeters = RevitConstants.FeetToMeter;
            // SingleOrDefault gives null when no connected property has that name and throws when
            // more than one does.
            var decalAppearance = decalProperty.GetAllConnectedProperties().SingleOrDefault(x => x.Name == "DecalAppearance") as Asset;
            if (decalAppearance == null)
            {
                return null;
            }
            // The appearance is parsed directly, without GetSchema, because decal appearances use
            // their own "decApp_" properties.
            var decalMaterial = ParseDecalAppearanceSchema(document, decalAppearance);
            var id = asset.FindByName("materialId").ParseElementId();
            // Corner positions are read in feet, scaled to meters and narrowed to float vec2; a
            // missing corner becomes (0, 0).
            var position = new DecalPosition()
            {
                TopLeftUv = (vec2)((asset.FindByName("top_left-1").ParseDvec2() ?? dvec2.Zero) * convertFromFootToMeters),
                TopRightUv = (vec2)((asset.FindByName("top_right-1").ParseDvec2() ?? dvec2.Zero) * convertFromFootToMeters),
                BottomLeftUv = (vec2)((asset.FindByName("bottom_left-1").ParseDvec2() ?? dvec2.Zero) * convertFromFootToMeters),
                BottomRightUv= (vec2)((asset.FindByName("bottom_right-1").ParseDvec2() ?? dvec2.Zero) * convertFromFootToMeters),
            };

            if (asset.FindByName("surface_material") is not AssetPropertyReference surfaceMaterialProperty)
            {
                return null;
            }
            // Moved only after the id, material and position were read, so they all describe this
            // decal rather than the next one.
            asset = surfaceMaterialProperty.GetConnectedProperty(0) as Asset;
            return new ParsedDecal
            {
                Id = id,
                Material = decalMaterial,
                Position = position
            };
        }

        /// <summary>
        /// Builds a decal's material from "decApp_" properties. Textures are parsed as usual, then
        /// their transforms are reset to identity, which discards the scale, offset and rotation
        /// ParseTexture computed. A positive self-illumination luminance yields a self-illuminated
        /// material with mask transparency. Otherwise the result is a default material with full
        /// reflection and transparency from opacity and the cutout map.
        /// </summary>
        private Material ParseDecalAppearanceSchema(Document document, Asset asset)
        {
            var diffuseTexture = ParseTexture(document, asset.FindByName("decApp_diffuse"));
            var directReflectivity = asset.FindByName("decApp_reflectivity_at_0deg").ParseDouble();
            var obliqueReflectivity = asset.FindByName("decApp_reflectivity_at_90deg").ParseDouble();
            var transparency = asset.FindByName("decApp_transparency").ParseDouble();
            var refractiveIndex = asset.FindByName("decApp_refraction_index").ParseDouble();
            var glossiness = asset.FindByName("decApp_glossiness").ParseDouble();
            var selfIlluminationLuminance = asset.FindByName("decApp_self_illum_luminance").ParseDouble() ?? 0;
            dvec3? selfIlluminationColor = null;
            double? temperature = null;
            // The illumination color and temperature are read only for a positive luminance;
            // otherwise they stay null and the default branch is taken.
            if (selfIlluminationLuminance > 0)
            {
                selfIlluminationColor = asset.FindByName("decApp_self_illum_filter_map").ParseColor();
                temperature = asset.FindByName("decApp_self_illum_color_temperature").ParseDouble();
            }
            var bumpTexture = ParseTexture(document, asset.FindByName("decApp_bump_map"));
            var bumpAmount = asset.FindByName("decApp_bump_amount").ParseDouble();
            var maskTexture = ParseTexture(document, asset.FindByName("decApp_cutout_opacity"));

            void RemoveFootMeterConversion()
            {
                if (diffuseTexture != null)
                {
                    diffuseTexture.Transformation = dmat3.Identity;
                }
                if (bumpTexture != null)
                {
                    bumpTexture.Transformation = dmat3.Identity;
                }
                if (maskTexture != null)
                {
                    maskTexture.Transformation = dmat3.Identity;
                }
            }
            
            var tintColor = ParseTint(asset);
            var albedoColor = dvec3.Ones;
            var reflectivities = new List<double>(2);
            if (directReflectivity.HasValue)
                reflectivities.Add(directReflectivity.Value);
            if (obliqueReflectivity.HasValue)
                reflectivities.Add(obliqueReflectivity.Value);
            // Decal specularity is the mean of the reflectivities that are present, raised to 0.4.
            // For example 0.2 and 0.6 average 0.4, giving about 0.693. With neither present it is
            // 0.5.
            var specularity = reflectivities.Count > 0 ? Math.Pow(reflectivities.Average(), 0.4) : 0.5;
            // A glossiness of 0.7 gives roughness 0.3; a missing glossiness gives a fully rough 1.
            var roughness = 1 - (glossiness ?? 0);
            var metallic = 0.0;
            // A transparency of 0.4 gives opacity 0.6. A missing value gives 1, which makes
            // CreateTransparencySettings return null or a mask.
            var opacity = 1 - (transparency ?? 0.0);
            var refractionIndex = refractiveIndex ?? 1.0;
            // The result is never null, which is why the self-illuminated branch can read .Value.
            selfIlluminationColor = ScaleWithTemperature(selfIlluminationColor, temperature);
            var height = bumpAmount ?? 0.0;

            // Runs after all three textures are parsed and before they go into the settings, so
            // both branches receive the identity transforms.
            RemoveFootMeterConversion();
            
            if (selfIlluminationLuminance > 0)
            {
                return new SelfIlluminatedMaterial
                {                
                    Albedo = CreateAlbedoSettings(albedoColor, diffuseTexture, tintColor),
                    Reflection = CreateBasicReflectionSettings(roughness, specularity),
                    Illumination = CreateIlluminationSettings(selfIlluminationColor.Value,
                        selfIlluminationLuminance),
                    Height = CreateUnspecifiedHeightSettings(bumpTexture, height),
                    Transparency = CreateMaskTrasparencySettings(maskTexture),
                };
            }
            // Decals are never metallic; the reflection uses the fixed metallic 0.
            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, diffuseTexture, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specularity, metallic),
                Height = CreateUnspecifiedHeightSettings(bumpTexture, height),
                Transparency = CreateTransparencySettings(maskTexture, opacity, refractionIndex, tintColor)
            };
        }

        /// <summary>
        /// Builds a generic material. Several properties may hold either a value or a connected
        /// bitmap; for glossiness and emission color the scalar is read only when no bitmap is
        /// attached. A positive luminance gives a self-illuminated material. Otherwise the result
        /// is a default material with full reflection, metallic from "generic_is_metal", and
        /// transparency from opacity and maps.
        /// </summary>
        private Material ParseGenericSchema(Document document, Asset asset)
        {
            var diffuseColor = asset.FindByName("generic_diffuse").ParseColor();
            var diffuseTexture = ParseTexture(document, asset.FindByName("generic_diffuse"));
            var diffuseTextureFade = asset.FindByName("generic_diffuse_image_fade").ParseDouble();
            var glossinessTexture = ParseTexture(document, asset.FindByName("generic_glossiness"));
            double? glossinessValue = null;
            if (glossinessTexture == null)
            {
                glossinessValue = asset.FindByName("generic_glossiness").ParseDouble();
            }
            var isMetal = asset.FindByName("generic_is_metal").ParseBoolean();
            var directReflectivity = asset.FindByName("generic_reflectivity_at_0deg").ParseDouble();
            var obliqueReflectivity = asset.FindByName("generic_reflectivity_at_90deg").ParseDouble();
            var transparency = asset.FindByName("generic_transparency").ParseDouble();
            var transparencyTexture = ParseTexture(document, asset.FindByName("generic_transparency"));
            var transparencyTextureFade = asset.FindByName("generic_transparency_image_fade").ParseDouble();
            var translucencyTexture = ParseTexture(document, asset.FindByName("generic_refraction_translucency_weight"));
            if (translucencyTexture == null)
            {
                asset.FindByName("generic_refraction_translucency_weight").ParseDouble();
            }
            var refractiveIndex = asset.FindByName("generic_refraction_index").ParseDouble();
            var transparencyMaskTexture = ParseTexture(document, asset.FindByName("generic_cutout_opacity"));
            var emission = asset.FindByName("generic_self_illum_luminance").ParseDouble();
            var emissionTexture = ParseTexture(document, asset.FindByName("generic_self_illum_filter_map"));
            dvec3? emissionColor = null;
            if (emissionTexture == null)
            {
                emissionColor = asset.FindByName("generic_self_illum_filter_map").ParseColor();
            }
            var emissionTemperature = asset.FindByName("generic_self_illum_color_temperature").ParseDouble();
            var heightTexture = ParseTexture(document, asset.FindByName("generic_bump_map"));
            var heightAmount = asset.FindByName("generic_bump_amount").ParseDouble();
   
            var tintColor = ParseTint(asset);
            var albedoColor = diffuseColor ?? dvec3.Ones;
            // Metallic is 1 only when the flag parses as true; a missing flag gives 0.
            var metallic = isMetal == true ? 1.0 : 0.0;
            emissionColor = ScaleWithTemperature(emissionColor, emissionTemperature);
            // Without its own filter map, emission uses the diffuse texture; this texture becomes
            // the albedo only in the self-illuminated branch.
            if (emissionTexture == null)
            {
                emissionTexture = diffuseTexture;
            }
            var emissionTextureFinal = emissionTexture;
            // The glossiness map's inversion is toggled rather than set, so it can feed the
            // roughness slot, matching roughness = 1 - glossiness for the scalar. An already
            // inverted map becomes non-inverted.
            if (glossinessTexture != null)
            {
                glossinessTexture.IsInverted = !glossinessTexture.IsInverted;
            }
            ImageTexture transparencyTextureFinal = null;
            // The cutout map takes priority. The transparency map is used only without a cutout
            // and is flipped to match opacity = 1 - transparency used for the scalar.
            if (transparencyMaskTexture != null)
            {
                transparencyTextureFinal = transparencyMaskTexture;
            }
            else if (transparencyTexture != null)
            {
                transparencyTexture.IsInverted = !transparencyTexture.IsInverted;
                transparencyTextureFinal = transparencyTexture;
            }
            // A missing fade counts as 1, so a diffuse bitmap becomes a pure texture albedo.
            var diffTextureImageFade = diffuseTextureFade ?? 1;
            var opaqueness = 1 - (transparency ?? 0);
            var roughness = 1 - (glossinessValue ?? 0);
            var refractionIndex = refractiveIndex ?? 1.0;
            var specular = CalculateSpecular(directReflectivity, obliqueReflectivity);
            var depth = heightAmount ?? 0;

            // Counts as transparent when the opacity is below 1 or when any transparency texture
            // was chosen.
            var transparent = opaqueness < 1.0 || transparencyTextureFinal != null;
            double? displacementAmount = null;
            // Displacement applies only to opaque materials with a bump depth of at least 5. It is
            // (depth − 4) raised to log base 6 of 10, about 1.285. Depth 5 gives 1, depth 7 gives
            // about 4.1, and depth 10 gives exactly 10.
            if (depth >= 5 && !transparent)
            {
                displacementAmount = Math.Pow(depth - 4, Math.Log(10, 6));
            }
            var directEmission = emission ?? 0.0;

            // Any positive luminance selects the self-illuminated form. Its albedo uses the
            // emission texture, its reflection is basic with the glossiness-derived roughness, and
            // transparency is only a cutout mask.
            if (directEmission > 0)
            {
                return new SelfIlluminatedMaterial
                {
                    Albedo = CreateAlbedoSettings(albedoColor, emissionTextureFinal, tintColor, diffTextureImageFade),
                    Reflection = CreateBasicReflectionSettings(glossinessTexture, roughness, specular),
                    Height = CreateUnspecifiedHeightSettings(heightTexture, depth, displacementAmount),
                    Transparency = CreateMaskTrasparencySettings(transparencyTextureFinal),
                    Illumination = CreateIlluminationSettings(emissionColor.Value, directEmission)
                };
            }
            // The default form uses the diffuse texture as albedo. Its transparency goes through
            // CreateTransparencySettings, so a texture at opacity 1 becomes a mask.
            return new DefaultMaterial()
            {
                Albedo = CreateAlbedoSettings(albedoColor, diffuseTexture, tintColor, diffTextureImageFade),
                Reflection = CreateFullReflectionSettings(glossinessTexture, roughness, specular, metallic),
                Height = CreateUnspecifiedHeightSettings(heightTexture, depth, displacementAmount),
                Transparency = CreateTransparencySettings(transparencyTextureFinal, opaqueness, refractionIndex, tintColor)
            };
        }

        /// <summary>
        /// Returns 0 without a direct reflectivity and 0.5 when both values are exactly 0.
        /// Otherwise it is the direct value raised to 0.4, and the oblique value is ignored. For
        /// example 0.2 gives about 0.525, and 0 with an oblique of 1 gives 0.
        /// </summary>
        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        private static double CalculateSpecular(double? directReflectivity, double? obliqueReflectivity)
        {
            if (directReflectivity == null)
            {
                return 0.0;
            }
            if (obliqueReflectivity != null)
            {
                if (obliqueReflectivity == 0.0)
                {
                    if (directReflectivity == 0.0)
                    {
                        return 0.5;
                    }
                }
            }
            return Math.Pow(directReflectivity.Value, 0.4);
        }

        /// <summary>
        /// Glass transmittance presets shared by the glazing and solid glass schemas; Custom means
        /// a user-given color or map.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum GlazingTransmittanceColor
        {
            Clear,
            Green,
            Gray,
            Blue,
            BlueGreen,
            Bronze,
            Custom
        }

        /// <summary>
        /// Builds a glass material. A preset transmittance gives the transparency tint through
        /// ColorOf, while Custom reads the map's color and bitmap; either result is multiplied by
        /// the common tint. Opacity is 0.5 only for Custom with a resolvable map and 0 otherwise.
        /// Roughness is 0, and specularity is the reflectance or 0.5.
        /// </summary>
        private Material ParseGlazingSchema(Document document, Asset asset)
        {
            // A missing transmittance counts as Clear.
            var transmittance = asset.FindByName("glazing_transmittance_color").ParseEnum<GlazingTransmittanceColor>() ?? GlazingTransmittanceColor.Clear;
            dvec3? tintMap = null;
            ImageTexture transmissionMap = null;
            if (transmittance == GlazingTransmittanceColor.Custom)
            {
                tintMap = asset.FindByName("glazing_transmittance_map").ParseColor();
                transmissionMap = ParseTexture(document, asset.FindByName("glazing_transmittance_map"));
            }
            var reflectance = asset.FindByName("glazing_reflectance").ParseDouble();
            var numberOfLevels = asset.FindByName("glazing_no_levels").ParseInt();

            var tintColor = ParseTint(asset);
            var albedoColor = dvec3.Ones;
            // For Custom the tint is the map's color, or white if it is unreadable; every other
            // value takes its preset below.
            var transparencyTintColor = tintMap ?? dvec3.Ones;
            if (transmittance != GlazingTransmittanceColor.Custom)
            {
                transparencyTintColor = ColorOf(transmittance);
            }
            // For example the Clear preset under a white tint stays the Clear preset.
            transparencyTintColor *= tintColor;
            var refractiveIndex = 1.5;
            var opacity = transmittance == GlazingTransmittanceColor.Custom && transmissionMap != null ? 0.5 : 0.0;
            var roughness = 0;
            var specularity = reflectance ?? 0.5;
            
            // The albedo texture is the custom transmission map. Without it, the albedo is white ×
            // the common tint.
            return new GlassMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, transmissionMap, tintColor),
                Transparency = CreateAlphaTransparencySettings(transparencyTintColor, opacity,
                    refractiveIndex),
                Reflection = CreateBasicReflectionSettings(roughness, specularity),
            };
        }

        /// <summary>
        /// Unlike the overload that takes opacity first, this one never returns null, so glazing
        /// always gets transparency settings.
        /// </summary>
        private static AlphaTransparencySettings CreateAlphaTransparencySettings(dvec3 transparencyTintColor,
            double opacity, double refraction)
        {
            return new AlphaTransparencySettings
            {
                TintColor = transparencyTintColor,
                Opacity = opacity,
                RefractiveIndex = refraction
            };
        }

        /// <summary>
        /// Fixed RGB for each preset; Custom and any unlisted value give white.
        /// </summary>
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static dvec3 ColorOf(GlazingTransmittanceColor color)
        {
            switch (color)
            {
                case GlazingTransmittanceColor.Clear:
                    return new dvec3(0.858, 0.893, 0.879);
                case GlazingTransmittanceColor.Green:
                    return new dvec3(0.676, 0.797, 0.737);
                case GlazingTransmittanceColor.Gray:
                    return new dvec3(0.451, 0.449, 0.472);
                case GlazingTransmittanceColor.Blue:
                    return new dvec3(0.367, 0.514, 0.651);
                case GlazingTransmittanceColor.BlueGreen:
                    return new dvec3(0.654, 0.788, 0.772);
                case GlazingTransmittanceColor.Bronze:
                    return new dvec3(0.583, 0.516, 0.467);
                default:
                    return dvec3.Ones;
            }
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum HardwoodApplication
        {
            Flooring,
            Furniture,
        }

        /// <summary>
        /// Hardwood finish, which sets roughness through RoughnessOf(HardwoodFinish?).
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum HardwoodFinish
        {
            GlossyVarnish,
            SemiGlossVarnish,
            SatinVarnish,
            Unfinished,
        }

        /// <summary>
        /// Off adds no relief, BasedOnWoodGrain reuses the grain texture as a bump map, and Custom
        /// reads a separate map.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum HardwoodReliefPattern
        {
            Off,
            BasedOnWoodGrain,
            Custom,
        }

        /// <summary>
        /// Builds a hardwood material. There is no plain color: the "hardwood_color" bitmap is the
        /// albedo texture. An enabled tint color is mixed with it at image fade 0.5, and the common
        /// tint multiplies in as well. Relief comes from a custom map as unspecified height or from
        /// the grain texture as a bump map. Specularity is fixed at 0.4.
        /// </summary>
        private Material ParseHardwoodSchema(Document document, Asset asset)
        {
            var color = ParseTexture(document, asset.FindByName("hardwood_color"));
            var hasTint = asset.FindByName("hardwood_tint_enabled").ParseBoolean() ?? false;
            dvec3? tintColor = null;
            // The tint color is read only when "hardwood_tint_enabled" parses as true.
            if (hasTint)
            {
                tintColor = asset.FindByName("hardwood_tint_color").ParseColor();
            }

            var finish = asset.FindByName("hardwood_finish").ParseEnum<HardwoodFinish>();

            asset.FindByName("hardwood_application").ParseEnum<HardwoodApplication>();

            var reliefType = asset.FindByName("hardwood_imperfections").ParseEnum<HardwoodReliefPattern>() ?? HardwoodReliefPattern.Off;
            ImageTexture reliefTexture = null;
            if (reliefType == HardwoodReliefPattern.Custom)
            {
                reliefTexture = ParseTexture(document, asset.FindByName("hardwood_imperfections_shader"));
            }

            double? reliefHeight = null;
            if (reliefType != HardwoodReliefPattern.Off)
            {
                reliefHeight = asset.FindByName("hardwood_imperfections_amount").ParseDouble();
            }

            var tint = ParseTint(asset);
            var albedoColor = tintColor ?? dvec3.Ones;
            var roughness = RoughnessOf(finish);
            var specularity = 0.4;
            // With a tint color the albedo is a colored texture, using tint color × common tint at
            // fade 0.5. Without one it is a texture albedo. Without a bitmap it falls back to a
            // plain color.
            var albedoImageFade = tintColor.HasValue ? 0.5 : 1.0;
            var height = reliefHeight ?? 0;
            HeightSettings heightSettings = null;
            // A Custom relief whose map does not resolve is neither textured nor BasedOnWoodGrain,
            // so it gets no height.
            if (reliefTexture != null)
            {
                heightSettings = CreateUnspecifiedHeightSettings(reliefTexture, height);
            }
            else if (reliefType == HardwoodReliefPattern.BasedOnWoodGrain)
            {
                // The grain texture serves as both albedo and bump source, with the relief amount
                // as the bump amount.
                heightSettings = CreateBumpHeightSettings(color, height);
            }

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, color, tint, albedoImageFade),
                Reflection = CreateFullReflectionSettings(roughness, specularity),
                Height = heightSettings,
            };
        }

        /// <summary>
        /// Returns null without a texture; otherwise a bump map with the given amount.
        /// </summary>
        private static HeightSettings CreateBumpHeightSettings(ImageTexture bumpTexture, double bumpAmount)
        {
            if (bumpTexture == null)
            {
                return null;
            }
            return new BumpHeightSettings
            {
                BumpTexture = bumpTexture,
                Amount = bumpAmount
            };
        }

        /// <summary>
        /// Maps the finish to roughness: glossy varnish 0.1, semi-gloss 0.3, satin 0.6, unfinished
        /// 0.99. A missing finish gives 1.
        /// </summary>
        private static double RoughnessOf(HardwoodFinish? finish)
        {
            if (finish.HasValue)
                switch (finish.Value)
                {
                    case (HardwoodFinish.GlossyVarnish):
                        return 0.1;
                    case HardwoodFinish.SemiGlossVarnish:
                        return 0.3;
                    case HardwoodFinish.SatinVarnish:
                        return 0.6;
                    case HardwoodFinish.Unfinished:
                        return 0.99;
                }
            return 1;
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum MasonryType
        {
            Cmu,
            Masonry,
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum MasonryFinish
        {
            Glossy,
            Matte,
            Unfinished,
        }

        /// <summary>
        /// Builds a masonry or CMU material. The "masonrycmu_color" property gives the color and,
        /// when a bitmap is connected, the albedo texture. An enabled pattern supplies the height
        /// map and height. The application sets the roughness, and specularity is fixed at 0.4.
        /// </summary>
        private Material ParseMasonrySchema(Document document, Asset asset)
        {
            var type = asset.FindByName("masonrycmu_type").ParseEnum<MasonryType>();
            var color = asset.FindByName("masonrycmu_color").ParseColor();
            var colorTexture = ParseTexture(document, asset.FindByName("masonrycmu_color"));
            var finish = asset.FindByName("masonrycmu_application").ParseEnum<MasonryFinish>();
            var hasPattern = asset.FindByName("masonrycmu_pattern").ParseBoolean() ?? false;
            ImageTexture patternTexture = null;
            double? patternHeight = null;
            if (hasPattern)
            {
                patternTexture = ParseTexture(document, asset.FindByName("masonrycmu_pattern_map"));
                patternHeight = asset.FindByName("masonrycmu_pattern_height").ParseDouble();
            }

            var tintColor = ParseTint(asset);
            var albedoColor = color ?? dvec3.Ones;
            var height = patternHeight ?? 0;
            var roughness = RoughnessOf(finish);
            var specularity = 0.4;

            return new DefaultMaterial
            {                
                Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specularity),
                Height = CreateUnspecifiedHeightSettings(patternTexture, height),
            };
        }

        /// <summary>
        /// Maps the finish to roughness: glossy 0, matte 0.8, unfinished 1. A missing finish also
        /// gives 1.
        /// </summary>
        private static double RoughnessOf(MasonryFinish? finish)
        {
            if (finish.HasValue)
                switch (finish.Value)
                {
                    case MasonryFinish.Glossy:
                        return 0;
                    case MasonryFinish.Matte:
                        return 0.8;
                    case MasonryFinish.Unfinished:
                        return 1;
                }
            return 1;
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum MetallicPaintFinish
        {
            Smooth,
            OrangePeel
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum MetallicPaintPearl
        {
            Off,
            Chromatic,
            SecondColor
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum MetallicPaintTopCoat
        {
            CarPaint,
            Chrome,
            Matte,
            Custom
        }

        /// <summary>
        /// Builds a metallic paint material. The albedo comes from the base color and bitmap with
        /// the common tint. The top coat decides the form: CarPaint gives a clearcoat material with
        /// roughness 0.5 and metallic 1, while any other or missing top coat gives a default
        /// material with roughness 0 and metallic 0.1. Specularity is 0.5 in both cases.
        /// </summary>
        private Material ParseMetallicPaintSchema(Document document, Asset asset)
        {
            var color = asset.FindByName("metallicpaint_base_color").ParseColor();
            var colorTexture = ParseTexture(document, asset.FindByName("metallicpaint_base_color"));
            var highlightSpread = asset.FindByName("metallicpaint_base_highlightspread").ParseDouble();
            var hasFlecks = asset.FindByName("metallicpaint_flecks").ParseBoolean() ?? false;
            if (hasFlecks)
            {
                var flecksColor = asset.FindByName("metallicpaint_flecks_color").ParseColor();
                var flecksSpread = asset.FindByName("metallicpaint_flecks_size").ParseDouble();
            }
            
            var pearl = asset.FindByName("metallicpaint_pearl").ParseEnum<MetallicPaintPearl>() ?? MetallicPaintPearl.Off;
            if (pearl == MetallicPaintPearl.SecondColor)
            {
                var pearlColor = asset.FindByName("metallicpaint_pearl_color").ParseColor();
                var pearlIor = asset.FindByName("metallicpaint_pearl_ior").ParseDouble();
            }
            if (pearl != MetallicPaintPearl.Off)
            {
                var pearlAmount = asset.FindByName("metallicpaint_pearl_amount").ParseDouble();
            }
            
            var topCoat = asset.FindByName("metallicpaint_topcoat").ParseEnum<MetallicPaintTopCoat>();
            if (topCoat == MetallicPaintTopCoat.Custom)
            {
                var topCoatGlossy = asset.FindByName("metallicpaint_topcoat_glossy").ParseDouble();
                var topCoatFalloff = asset.FindByName("metallicpaint_topcoat_falloff").ParseDouble();
            }
            
            var finish = asset.FindByName("metallicpaint_finish").ParseEnum<MetallicPaintFinish>();
            if (finish == MetallicPaintFinish.OrangePeel)
            {
                var finishSmoothness = asset.FindByName("metallicpaint_finish_peelamount").ParseDouble();
            }

            var tintColor = ParseTint(asset);
            var albedoColor = color ?? dvec3.Ones;

            // A missing top coat parses to null, which is not CarPaint.
            var carPaint = topCoat == MetallicPaintTopCoat.CarPaint;
            var roughness = carPaint ? 0.5 : 0.0;
            var metallic = carPaint ? 1.0 : 0.1;
            var specularity = 0.5;
            
            if (carPaint)
            {
                // ReSharper disable once HeapView.ObjectAllocation.Evident
                return new ClearcoatMaterial
                {
                    Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tintColor),
                    Reflection = CreateFullReflectionSettings(roughness, specularity, metallic),
                };
            }
            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specularity, metallic),
            };
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum MetalType
        {
            Aluminium, 
            AnodizedAluminium, 
            Chrome, 
            Copper, 
            Brass,            
            Bronze, 
            StainlessSteel, 
            Zinc
        }

        /// <summary>
        /// Builds a metal material with no texture albedo. The color is the anodized color, else
        /// the preset for the metal type, else white. The finish is read only for the types listed
        /// below; anodized aluminium, zinc and a missing type get the fallback roughness 0.75. Only
        /// a custom pattern image adds height, and only custom perforations add a cutout mask.
        /// Metallic is 1 and specularity 0.5.
        /// </summary>
        private Material ParseMetalSchema(Document document, Asset asset)
        {
            var type = asset.FindByName("metal_type").ParseEnum<MetalType>();
            dvec3? anodizedColor = null;
            if (type == MetalType.AnodizedAluminium)
            {
                anodizedColor = asset.FindByName("metal_color").ParseColor();
            }
            if (type == MetalType.Copper || type == MetalType.Bronze)
            {
                var patina = asset.FindByName("metal_patina").ParseDouble();
            }

            MetalFinish? finish = null;
            if (type == MetalType.Aluminium || type == MetalType.Chrome || type == MetalType.Copper ||
                type == MetalType.Brass || type == MetalType.Bronze || type == MetalType.StainlessSteel)
            {
                finish = asset.FindByName("metal_finish").ParseEnum<MetalFinish>();
            }
            
            var patternType = asset.FindByName("metal_pattern").ParseEnum<MetalPattern>() ?? MetalPattern.Off;
            ImageTexture patternTexture = null;
            if (patternType == MetalPattern.CustomImage)
            {
                patternTexture = ParseTexture(document, asset.FindByName("metal_pattern_shader"));
            }

            // Starts at 0, but any pattern other than Off replaces it with the parsed value, which
            // may be null; the `?? 0.0` when building height covers that.
            double? patternHeight = 0;
            if (patternType != MetalPattern.Off)
            {
                patternHeight = asset.FindByName("metal_pattern_height").ParseDouble();
            }

            if (patternType == MetalPattern.Knurl || patternType == MetalPattern.DiamondPlate ||
                patternType == MetalPattern.CheckerPlate)
            {
                var patternScale = asset.FindByName("metal_pattern_scale").ParseDouble();
            }

            var perforationType = asset.FindByName("metal_perforations").ParseEnum<MetalPerforations>() ?? MetalPerforations.Off;
            // Depends on the declaration order of MetalPerforations: StaggeredCircles through
            // Hexagon are the consecutive values between Off and Custom.
            if (perforationType >= MetalPerforations.StaggeredCircles && perforationType <= MetalPerforations.Hexagon)
            {
                var perforationsSize = asset.FindByName("metal_perforations_size").ParseDouble();
                var perforationsCenter = asset.FindByName("metal_perforations_center").ParseDouble();
            }

            ImageTexture perforationTexture = null;
            if (perforationType == MetalPerforations.Custom)
            {
                perforationTexture = ParseTexture(document, asset.FindByName("metal_perforations_shader"));
            }

            var tintColor = ParseTint(asset);
            var albedoColor = dvec3.Ones;
            // Anodized aluminium with an unreadable color falls through to ColorOf, which gives
            // the anodized preset.
            if (anodizedColor != null)
            {
                albedoColor = anodizedColor.Value;
            }
            else if (type != null)
            {
                albedoColor = ColorOf(type.Value);
            }
            var roughness = RoughnessOf(finish);
            var specularity = 0.5;
            var metallic = 1;

            return new DefaultMaterial
            {
                Albedo = CreateColorAlbedoSettings(albedoColor, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specularity, metallic),
                Height = CreateUnspecifiedHeightSettings(patternTexture, patternHeight ?? 0.0),
                Transparency = CreateMaskTrasparencySettings(perforationTexture),
            };
        }

        /// <summary>
        /// Fixed RGB for each metal type; any unlisted value also gives the anodized aluminium
        /// preset.
        /// </summary>
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static dvec3 ColorOf(MetalType color)
        {
            var anodizedAluminium = new dvec3(0.957, 0.957, 0.957);
            switch (color)
            {
                case MetalType.Aluminium:
                    return new dvec3(0.913, 0.921, 0.925);
                case MetalType.AnodizedAluminium:
                    return anodizedAluminium;
                case MetalType.Chrome:
                    return new dvec3(0.550);
                case MetalType.Copper:
                    return new dvec3(0.955, 0.637, 0.538);
                case MetalType.Brass:
                    return new dvec3(0.860, 0.860, 0.500);
                case MetalType.Bronze:
                    return new dvec3(0.720, 0.600, 0.520);
                case MetalType.StainlessSteel:
                    return new dvec3(0.900);
                case MetalType.Zinc:
                    return new dvec3(0.647, 0.678, 0.694);
                default:
                    return anodizedAluminium;
            }
        }

        /// <summary>
        /// Metal finish, which sets roughness through RoughnessOf(MetalFinish?).
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum MetalFinish
        {
            Polished,
            SemiPolished,
            Satin,
            Brushed,
        }

        /// <summary>
        /// Maps the finish to roughness: polished 0, semi-polished 0.2, satin 0.5, brushed 0.8. A
        /// missing finish gives 0.75.
        /// </summary>
        private static double RoughnessOf(MetalFinish? finish)
        {
            if (finish.HasValue)
                switch (finish.Value)
                {
                    case MetalFinish.Polished:
                        return 0;
                    case MetalFinish.SemiPolished:
                        return 0.2;
                    case MetalFinish.Satin:
                        return 0.5;
                    case MetalFinish.Brushed:
                        return 0.8;
                }
            return 0.75;
        }

        /// <summary>
        /// Only CustomImage reads a pattern texture; any value other than Off reads a pattern
        /// height.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum MetalPattern
        {
            Off,
            Knurl,
            DiamondPlate,
            CheckerPlate,
            CustomImage,
        }

        /// <summary>
        /// Declaration order matters: ParseMetalSchema compares these values by range.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum MetalPerforations
        {
            Off,
            StaggeredCircles,
            StraightCircles,
            Squares,
            Grecian,
            Cloverleaf,
            Hexagon,
            Custom
        }

        /// <summary>
        /// Builds a mirror: the mirror tint times the common tint as a plain color, roughness 0,
        /// metallic 1 and specularity 0.5; the integer literals convert to double.
        /// </summary>
        private Material ParseMirrorSchema(Document document, Asset asset)
        {
            var tint = asset.FindByName("mirror_tintcolor").ParseColor();
            var tintColor = ParseTint(asset);
            var albedoColor = tint ?? dvec3.Ones;
            var roughness = 0;
            var specularity = 0.5;
            var metallic = 1;
            return new DefaultMaterial
            {
                Albedo = CreateColorAlbedoSettings(albedoColor, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specularity, metallic),
            };
        }

        /// <summary>
        /// The plastic type sets both opacity and specularity.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum PlasticVinylType
        {
            PlasticSolid,
            PlasticTransparent,
            Vinyl,
        }

        /// <summary>
        /// Plastic finish, which sets roughness through RoughnessOf(PlasticVinylFinish?).
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum PlasticVinylFinish
        {
            Polished,
            Glossy,
            Matte,
        }

        /// <summary>
        /// Builds a plastic or vinyl material. The color comes with an optional bitmap and the
        /// common tint. Opacity and specularity follow the type, and roughness follows the
        /// application. Height comes from the pattern when it resolves, else from the bump.
        /// </summary>
        private Material ParsePlasticVinylSchema(Document document, Asset asset)
        {
            var type = asset.FindByName("plasticvinyl_type").ParseEnum<PlasticVinylType>();
            var color = asset.FindByName("plasticvinyl_color").ParseColor();
            var colorTexture = ParseTexture(document, asset.FindByName("plasticvinyl_color"));            
            var finish = asset.FindByName("plasticvinyl_application").ParseEnum<PlasticVinylFinish>();
            ImageTexture bumpTexture = null;
            double? bumpHeight = null;
            var hasBump = asset.FindByName("plasticvinyl_bump").ParseBoolean() ?? false;
            if (hasBump)
            {
                bumpTexture = ParseTexture(document, asset.FindByName("plasticvinyl_bump_map"));
                bumpHeight = asset.FindByName("plasticvinyl_bump_amount").ParseDouble();
            }
            
            var hasPattern = asset.FindByName("plasticvinyl_pattern").ParseBoolean() ?? false;
            ImageTexture patternTexture = null;
            double? patternHeight = null;
            if (hasPattern)
            {
                patternTexture = ParseTexture(document, asset.FindByName("plasticvinyl_pattern_map"));
                patternHeight = asset.FindByName("plasticvinyl_pattern_amount").ParseDouble();
            }

            var tintColor = ParseTint(asset);
            var albedoColor = color ?? dvec3.Ones;
            var opacity = OpacityOf(type);
            var refractiveIndex = 1.5;
            var roughness = RoughnessOf(finish);
            var specularity = SpecularityOf(type);
            // The pattern takes priority over the bump. If the pattern is on but its map does not
            // resolve, the bump map and bump amount are used instead, and a missing amount becomes
            // 0.
            var heightTexture = patternTexture;
            var height = patternHeight;
            if (heightTexture == null)
            {
                heightTexture = bumpTexture;
                height = bumpHeight;
            }

            var heightAmount = height ?? 0;
            // Solid plastic and vinyl have opacity 1 and so get no transparency. Transparent
            // plastic gets opacity 0.15 with refractive index 1.5, tinted by the common tint.
            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tintColor),
                Transparency = CreateAlphaTransparencySettings(opacity, refractiveIndex, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specularity),
                Height = CreateUnspecifiedHeightSettings(heightTexture, heightAmount),
            };
        }

        /// <summary>
        /// Maps the finish to roughness: polished 0.1, glossy 0.7, matte 0.9. A missing finish also
        /// gives 0.9.
        /// </summary>
        private static double RoughnessOf(PlasticVinylFinish? finish)
        {
            if (finish.HasValue)
                switch (finish.Value)
                {
                    case PlasticVinylFinish.Polished:
                        return 0.1;
                    case PlasticVinylFinish.Glossy:
                        return 0.7;
                    case PlasticVinylFinish.Matte:
                        return 0.9;
                }
            return 0.90;
        }        

        /// <summary>
        /// Only transparent plastic is see-through, at 0.15; every other case, including a missing
        /// type, is opaque.
        /// </summary>
        private static double OpacityOf(PlasticVinylType? type)
        {
            if (type.HasValue)
                switch (type.Value)
                {
                    case PlasticVinylType.PlasticSolid:
                        return 1.0;
                    case PlasticVinylType.PlasticTransparent:
                        return 0.15;
                    case PlasticVinylType.Vinyl:
                        return 1.0;
                }
            return 1.0;
        }

        /// <summary>
        /// Both plastic types give 0.5; vinyl and a missing type give 0.1.
        /// </summary>
        private static double SpecularityOf(PlasticVinylType? type)
        {
            if (type.HasValue)
                switch (type.Value)
                {
                    case PlasticVinylType.PlasticSolid:
                    case PlasticVinylType.PlasticTransparent:
                        return 0.5;
                    case PlasticVinylType.Vinyl:
                        return 0.1;
                }
            return 0.1;
        }

        /// <summary>
        /// Builds a Prism glazing material. It is a glass material unless a roughness texture
        /// exists, in which case it is a default material with texture-driven full reflection.
        /// Transparency has opacity 0 and is tinted by the transmission color; it becomes
        /// texture-driven with a cutout map and frosted with transmission roughness. Specularity is
        /// the luma of the f0 color.
        /// </summary>
        private Material ParsePrismGlazingSchema(Document document, Asset asset)
        {
            var albedoTexture = ParseTexture(document, asset.FindByName("surface_albedo"));
            dvec3? albedoColor = null;
            if (albedoTexture == null)
            {
                albedoColor = asset.FindByName("surface_albedo").ParseColor();
            }

            var roughnessTexture = ParseTexture(document, asset.FindByName("surface_roughness"));
            double? roughnessValue = null;
            if (roughnessTexture == null)
            {
                roughnessValue = asset.FindByName("surface_roughness").ParseDouble();
            }

            dvec3? transparencyTintColor = null;
            // When a bitmap is connected to the transmission color, the tint stays white.
            if (ParseTexture(document, asset.FindByName("glazing_transmission_color")) == null)
            {
                transparencyTintColor = asset.FindByName("glazing_transmission_color").ParseColor();
            }
            var transmissionRoughnessTexture = ParseTexture(document, asset.FindByName("glazing_transmission_roughness"));
            double? transmissionRoughnessValue = null;
            if (transmissionRoughnessTexture == null)
            {
                transmissionRoughnessValue = asset.FindByName("glazing_transmission_roughness").ParseDouble();
            }
            var f0Texture = ParseTexture(document, asset.FindByName("glazing_f0"));
            dvec3? f0Color = null;
            if (f0Texture == null)
            {
                f0Color = asset.FindByName("glazing_f0").ParseColor();
            }
            var heightProperty = asset.FindByName("surface_normal");
            var opacityTextureFinal = ParseTexture(document, asset.FindByName("surface_cutout"));

            var albedoColorFinal = albedoColor ?? dvec3.Ones;
            var roughnessTextureFinal = transmissionRoughnessTexture ?? roughnessTexture;
            // A transmission roughness above 1e-5 wins; otherwise the surface roughness is used,
            // and otherwise 1.0. A null transmission value compares as false, so null with surface
            // 0.3 gives 0.3, and 0.2 with surface 0.3 gives 0.2.
            var roughnessValueFinal = transmissionRoughnessValue > 0.00001 ? transmissionRoughnessValue.Value : roughnessValue ?? 1.0;
            var specularity = 0.5;
            // Uses the luma of the f0 color; with an f0 bitmap or a missing color, specularity
            // stays 0.5.
            if (f0Texture == null && f0Color.HasValue)
            {
                specularity = ColorUtils.ToLuma(f0Color.Value);
            }
            var height = ParseHeightSettings(document, heightProperty);
            var opacity = 0;
            var refractionIndex = 1.5;
            var transparencyTintColorFinal = transparencyTintColor ?? dvec3.Ones;
            // && binds before ||: frosted when a transmission roughness texture exists, or when
            // there is no roughness texture at all and the transmission value exceeds 1e-5.
            var createFrostedGlass = transmissionRoughnessTexture != null || roughnessTextureFinal == null && transmissionRoughnessValue > 0.00001;
            // The albedo uses a white tint; the common tint is not read for this schema.
            var albedo = CreateAlbedoSettings(albedoColorFinal, albedoTexture, dvec3.Ones);
            // With opacity 0 the plain alpha branch never returns null, and a cutout texture takes
            // precedence over the frosted flag.
            var transparency = CreateAlphaTransperancySettings(opacityTextureFinal, opacity, refractionIndex,
                transparencyTintColorFinal, createFrostedGlass);
            // Any roughness texture switches to a default material; the glass material takes only
            // the scalar roughness.
            if (roughnessTextureFinal != null)
            {
                // ReSharper disable once HeapView.ObjectAllocation.Evident
                return new DefaultMaterial
                {
                    Albedo = albedo,
                    Reflection = CreateFullReflectionSettings(roughnessTextureFinal, roughnessValueFinal, specularity),                    
                    Height = height,
                    Transparency = transparency,
                };
            }
            return new GlassMaterial
            {
                Albedo = albedo,
                Reflection = CreateBasicReflectionSettings(roughnessValueFinal, specularity),
                Height = height,
                Transparency = transparency,
            };
        }

        /// <summary>
        /// Builds a Prism layered material. The base diffuse is darkened by the layer fraction.
        /// Roughness textures come from the surface, else the layered input, and scalar roughnesses
        /// multiply. Specularity blends the bottom and layer F0. The surface normal is preferred
        /// over the layered one, a cutout gives a mask, and metallic is fixed at 0.75.
        /// </summary>
        private Material ParsePrismLayeredSchema(Document document, Asset asset)
        {
            var albedoTexture = ParseTexture(document, asset.FindByName("layered_diffuse"));
            dvec3? albedoColor = null;
            if (albedoTexture == null)
            {
                albedoColor = asset.FindByName("layered_diffuse").ParseColor();
            }
            var layeredBottomF0Texture = ParseTexture(document, asset.FindByName("layered_bottom_f0"));
            dvec3? layeredBottomF0Color = null;
            if (layeredBottomF0Texture == null)
            {
                layeredBottomF0Color = asset.FindByName("layered_bottom_f0").ParseColor();
            }
            var layeredRoughnessTexture = ParseTexture(document, asset.FindByName("layered_roughness"));
            double? layeredRoughnessValue = null;
            if (layeredRoughnessTexture == null)
            {
                layeredRoughnessValue = asset.FindByName("layered_roughness").ParseDouble();
            }
            var layeredFractionTexture = ParseTexture(document, asset.FindByName("layered_fraction"));
            double? layeredFractionValue = null;
            if (layeredFractionTexture == null)
            {
                layeredFractionValue = asset.FindByName("layered_fraction").ParseDouble();
            }
            var layeredNormalProperty = asset.FindByName("layered_normal");
            var layeredNormalElement = ParseHeightSettings(document, layeredNormalProperty);
            var layerF0Texture = ParseTexture(document, asset.FindByName("layered_f0"));
            double? layerF0Value = null;
            if (layerF0Texture == null)
            {
                layerF0Value = asset.FindByName("layered_f0").ParseDouble();
            }
            var topLayerRoughnessTexture = ParseTexture(document, asset.FindByName("surface_roughness"));
            double? topLayerRoughnessValue = null;
            if (topLayerRoughnessTexture == null)
            {
                topLayerRoughnessValue = asset.FindByName("surface_roughness").ParseDouble();
            }
            var surfaceNormalProperty = asset.FindByName("surface_normal");
            var surfaceNormalElement = ParseHeightSettings(document, surfaceNormalProperty);
            var surfaceCutoutTexture = ParseTexture(document, asset.FindByName("surface_cutout"));                        

            var layeredAlbedoColor = albedoColor ?? dvec3.Ones;
            var layeredColorTexture = albedoTexture;
            var colorTint = dvec3.Ones;
            var opacity = 1.0;
            // The layer fraction darkens the base. With a diffuse texture it becomes the image
            // fade (1 − f) with a black mix color; without one it scales the color. For f = 0.25
            // that is fade 0.75, or color × 0.75. A zero or missing fraction changes neither.
            if (layeredFractionValue.HasValue && !layeredFractionValue.Value.Equals(0.0))
            {
                if (layeredColorTexture != null)
                {
                    opacity = 1 - layeredFractionValue.Value;
                    layeredAlbedoColor = dvec3.Zero;                    
                }
                else
                {
                    layeredAlbedoColor *= 1 - layeredFractionValue.Value;
                }
            }
            // Without a top-layer roughness texture, the layered roughness texture is used, if
            // any.
            if (topLayerRoughnessTexture == null)
            {
                topLayerRoughnessTexture = layeredRoughnessTexture;
            }
            var roughnessTexture = topLayerRoughnessTexture;
            // The scalars multiply, and a missing scalar counts as 1: layered 0.5 × surface 0.4
            // gives 0.2. A roughness texture, when present, replaces this product.
            var roughness = (layeredRoughnessValue ?? 1.0) * (topLayerRoughnessValue ?? 1.0);
            double specularity;
            // Specularity is the luma of the bottom F0 color, averaged with the layer F0 value
            // when both exist: luma 0.4 and 0.6 give 0.5. Without the bottom color it is the layer
            // F0, or 0.5.
            if (layeredBottomF0Color != null)
            {
                specularity = ColorUtils.ToLuma(layeredBottomF0Color.Value);
                if (layerF0Value != null)
                {
                    specularity = (specularity + layerF0Value.Value) / 2.0;
                }
            }
            else
            {
                specularity = layerF0Value ?? 0.5;
            }

            var metallic = 0.75;
            var normalTexture = surfaceNormalElement ?? layeredNormalElement;

            // ReSharper disable once HeapView.ObjectAllocation.Evident
            return new DefaultMaterial
            {                
                Albedo = CreateAlbedoSettings(layeredAlbedoColor, layeredColorTexture, colorTint, opacity),
                Reflection = CreateFullReflectionSettings(roughnessTexture, roughness, specularity, metallic),
                Height = normalTexture,
                Transparency = CreateMaskTrasparencySettings(surfaceCutoutTexture)
            };
        }

        /// <summary>
        /// Builds a Prism metal material. The "metal_f0" color or bitmap becomes the albedo, with a
        /// white tint. Roughness is the texture or the scalar, with 1.0 as the default. Metallic is
        /// 1 and specularity 0.5. The surface normal gives the height and the cutout gives a mask.
        /// </summary>
        private Material ParsePrismMetalSchema(Document document, Asset asset)
        {
            var colorTexture = ParseTexture(document, asset.FindByName("metal_f0"));
            dvec3? colorColor = null;
            if (colorTexture == null)
            {
                colorColor = asset.FindByName("metal_f0").ParseColor();
            }
            var roughnessTexture = ParseTexture(document, asset.FindByName("surface_roughness"));
            double? roughnessValue = null;
            if (roughnessTexture == null)
            {
                roughnessValue = asset.FindByName("surface_roughness").ParseDouble();
            }
            var normalProperty = asset.FindByName("surface_normal");
            var layeredNormalProperty = ParseHeightSettings(document, normalProperty);
            var surfaceCutoutTexture = ParseTexture(document, asset.FindByName("surface_cutout"));

            var colorColorFinal = colorColor ?? dvec3.Ones;
            var tintColorFinal = dvec3.Ones;
            var roughnessValueFinal = roughnessValue ?? 1.0;
            var specularity = 0.5;
            var metallic = 1;
            
            // ReSharper disable once HeapView.ObjectAllocation.Evident
            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(colorColorFinal, colorTexture, tintColorFinal),
                Reflection = CreateFullReflectionSettings(roughnessTexture, roughnessValueFinal, specularity, metallic),
                Height = layeredNormalProperty,
                Transparency = CreateMaskTrasparencySettings(surfaceCutoutTexture)
            };
        }

        /// <summary>
        /// Builds a Prism opaque material. The albedo comes from "opaque_albedo", and specularity
        /// from the F0 scalar. With emission on, the result is a self-illuminated material whose
        /// albedo texture may be the luminance modifier bitmap. Otherwise it is a default material
        /// with full reflection. The surface normal gives the height and the cutout gives a mask.
        /// </summary>
        private Material ParsePrismOpaqueSchema(Document document, Asset asset)
        {
            var colorTexture = ParseTexture(document, asset.FindByName("opaque_albedo"));
            dvec3? colorColor = null;
            if (colorTexture == null)
            {
                colorColor = asset.FindByName("opaque_albedo").ParseColor();
            }
            var specularTexture = ParseTexture(document, asset.FindByName("opaque_f0"));
            double? specularValue = null;
            if (specularTexture == null)
            {
                specularValue = asset.FindByName("opaque_f0").ParseDouble();
            }
            var roughnessTexture = ParseTexture(document, asset.FindByName("surface_roughness"));
            double? roughnessValue = null;
            if (roughnessTexture == null)
            {
                roughnessValue = asset.FindByName("surface_roughness").ParseDouble();
            }
            var hasTranslucency = asset.FindByName("opaque_translucency").ParseBoolean() ?? false;
            if (hasTranslucency)
            {
                var translucencyDistance = asset.FindByName("opaque_mfp").ParseDistance(_logger);
                var translucencyTintColor = asset.FindByName("opaque_mfp_modifier").ParseColor();
            }
            double? emissionStrength = null;
            ImageTexture emissionTexture = null;
            dvec3? emissionColor = null;
            var hasEmission = asset.FindByName("opaque_emission").ParseBoolean() ?? false;
            if (hasEmission)
            {
                emissionStrength = asset.FindByName("opaque_luminance").ParseDouble();
                emissionTexture = ParseTexture(document, asset.FindByName("opaque_luminance_modifier"));
                if (emissionTexture == null)
                {
                    emissionColor = asset.FindByName("opaque_luminance_modifier").ParseColor();
                }
            }
            var heightProperty = asset.FindByName("surface_normal");
            var heightElement = ParseHeightSettings(document, heightProperty);
            var opacityTextureFinal = ParseTexture(document, asset.FindByName("surface_cutout"));

            var colorColorFinal = colorColor ?? dvec3.Ones;
            var tintColorFinal = dvec3.Ones;
            // The emission bitmap, which is set only with emission on, replaces the albedo
            // texture.
            var colorTextureFinal = emissionTexture ?? colorTexture;
            double specularity;
            // Specularity is F0 / 0.08, so 0.04 gives 0.5 and 0.08 gives 1. With an F0 bitmap or a
            // missing value it is 0.5.
            if (specularTexture != null)
            {
                specularity = 0.5;
            }
            else
            {
                if (specularValue != null)
                {
                    specularity = specularValue.Value / 0.08f;
                }
                else
                {
                    specularity = 0.5;
                }
            }
            var roughnessValueFinal = roughnessValue ?? 1.0;

            // ReSharper disable once HeapView.BoxingAllocation
            var lumen = emissionStrength ?? 5000;
            // The emission strength defaults to 5000 when emission is on but its luminance is
            // unreadable; the color defaults to white.
            var illumination = emissionColor ?? dvec3.Ones;
            // The emission flag alone selects the self-illuminated form, even when the luminance
            // is 0.
            if (hasEmission)
            {
                // ReSharper disable once HeapView.ObjectAllocation.Evident
                return new SelfIlluminatedMaterial
                {
                    Albedo = CreateAlbedoSettings(colorColorFinal, colorTextureFinal, tintColorFinal),
                    Reflection = CreateBasicReflectionSettings(roughnessTexture, roughnessValueFinal, specularity),
                    Height = heightElement,
                    Transparency = CreateMaskTrasparencySettings(opacityTextureFinal),
                    Illumination = CreateIlluminationSettings(illumination, lumen),
                };
            }                
            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(colorColorFinal, colorTextureFinal, dvec3.Ones,
                    1.0),
                Reflection = CreateFullReflectionSettings(roughnessTexture, roughnessValueFinal, specularity),
                Height = heightElement,
                Transparency = CreateMaskTrasparencySettings(opacityTextureFinal),
            };
        }

        /// <summary>
        /// Builds a Prism transparent material. The transparent color, adapted to the absorption
        /// distance, serves as both albedo and transparency tint. Opacity is fixed at 0.2 and
        /// specularity at 0.5. The refractive index defaults to 1.0 and roughness to 1.0, and the
        /// surface normal gives the height.
        /// </summary>
        private Material ParsePrismTransparentSchema(Document document, Asset asset)
        {
            var transparencyColor = asset.FindByName("transparent_color").ParseColor();

            var transparencyDistance = asset.FindByName("transparent_distance").ParseDistance(_logger);

            var transparencyIndexOfRefraction = asset.FindByName("transparent_ior").ParseDouble();

            var roughnessTexture = ParseTexture(document, asset.FindByName("surface_roughness"));
            double? roughnessValue = null;
            if (roughnessTexture == null)
            {
                roughnessValue = asset.FindByName("surface_roughness").ParseDouble();
            }
            var heightElement = ParseHeightSettings(document, asset.FindByName("surface_normal"));
            var opacityTexture = ParseTexture(document, asset.FindByName("surface_cutout"));

            // A missing color gives white; a missing distance counts as 1.0.
            var transparencyColorFinal = transparencyColor != null
                ? AdaptColorToAbsorptionDistance(transparencyColor.Value,
                    transparencyDistance ?? 1.0)
                : dvec3.Ones;
            // Because the opacity is 0.2 rather than 1.0, CreateTransparencySettings never picks a
            // mask; a cutout map becomes a transparency texture.
            var opacity = 0.2;
            var specularity = 0.5;
            var roughnessValueFinal = roughnessValue ?? 1.0;
            var refractiveIndex = transparencyIndexOfRefraction ?? 1.0;
            // ReSharper disable once HeapView.ObjectAllocation.Evident
            return new DefaultMaterial
            {
                Albedo = CreateColorAlbedoSettings(transparencyColorFinal),
                Reflection = CreateFullReflectionSettings(roughnessTexture, roughnessValueFinal, specularity),
                Height = heightElement,
                Transparency = CreateTransparencySettings(opacityTexture, opacity, refractiveIndex,
                    transparencyColorFinal),
            };
        }

        /// <summary>
        /// Raises each channel plus 0.0001 to the power 1/d and clamps the result to 0..1. With d =
        /// 2, 0.5 gives about 0.707, which is lighter. With d = 0.5, 0.5 gives about 0.25, which is
        /// darker. d = 1 leaves colors almost unchanged. The small addend lifts a zero channel:
        /// with d = 2, 0 gives 0.01.
        /// </summary>
        private dvec3 AdaptColorToAbsorptionDistance(dvec3 color, double absorptionDistance)
        {
            double AdaptToAbsorptionDistance(double v)
            {
                var exponent = 1 / absorptionDistance;
                var result = Math.Pow(v + 0.0001, exponent);
                return Math.Min(1.0, Math.Max(0.0, result));
            }

            return new dvec3(AdaptToAbsorptionDistance(color.r), AdaptToAbsorptionDistance(color.g),
                AdaptToAbsorptionDistance(color.b));
        }

        /// <summary>
        /// Builds a solid glass material with frosted transparency at opacity 0. The tint is a
        /// preset or custom color times the common tint. Roughness takes the glossiness value as
        /// read, defaulting to 1.0. Specularity is the reflectance or 0.5, and the refractive index
        /// defaults to 1.0. A custom bump map gives height.
        /// </summary>
        private Material ParseSolidGlassSchema(Document document, Asset asset)
        {
            // A missing transmittance counts as Clear, as for glazing.
            var transmittance = asset.FindByName("solidglass_transmittance").ParseEnum<GlazingTransmittanceColor>() ?? GlazingTransmittanceColor.Clear;
            dvec3? transmittanceTint = null;
            if (transmittance == GlazingTransmittanceColor.Custom)
            {
                transmittanceTint = asset.FindByName("solidglass_transmittance_custom_color").ParseColor();
            }
            var reflectance = asset.FindByName("solidglass_reflectance").ParseDouble();
            var refractiveIndex = asset.FindByName("solidglass_refr_ior").ParseDouble();
            var glossiness = asset.FindByName("solidglass_glossiness").ParseDouble();
            var bump = asset.FindByName("solidglass_bump_enable").ParseEnum<SolidGlassReliefPattern>() ?? SolidGlassReliefPattern.Off;
            ImageTexture bumpTexture = null;
            if (bump == SolidGlassReliefPattern.Custom)
            {
                bumpTexture = ParseTexture(document, asset.FindByName("solidglass_bump_map"));
            }
            double? bumpHeight = null;
            if (bump != SolidGlassReliefPattern.Off)
            {
                bumpHeight = asset.FindByName("solidglass_bump_amount").ParseDouble();
            }


            var tintColor = ParseTint(asset);
            var albedoColor = dvec3.Ones;
            var transparencyTintColor = dvec3.Ones;
            if (transmittance == GlazingTransmittanceColor.Custom)
            {
                // Custom with an unreadable color leaves the tint white before the common tint is
                // applied.
                transparencyTintColor = transmittanceTint ?? dvec3.Ones;
            }
            else
            {
                transparencyTintColor = ColorOf(transmittance);
            }
            transparencyTintColor *= tintColor;
            var roughness = glossiness ?? 1.0;
            var opacity = 0;
            var specularity = reflectance ?? 0.5;
            var refractionIndex = refractiveIndex ?? 1.0;

            return new GlassMaterial
            {
                Albedo = CreateColorAlbedoSettings(albedoColor),
                Transparency = new FrostedGlassTransparencySettings
                {
                    TintColor = transparencyTintColor,
                    Opacity = opacity,
                    RefractiveIndex = refractionIndex,
                },
                Reflection = CreateBasicReflectionSettings(roughness, specularity),
                Height = CreateUnspecifiedHeightSettings(bumpTexture, bumpHeight ?? 0)                
            };
        }

        /// <summary>
        /// Custom reads a bump map; any value other than Off reads a bump amount.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum SolidGlassReliefPattern
        {
            Off,
            Rippled,
            Wavy,
            Custom
        }

        /// <summary>
        /// Custom reads a bump map; any value other than Off reads a bump amount.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum StoneBumpType
        {
            Off,
            PolishedGranite,
            StoneWall,
            GlossyMarble,
            Custom
        }

        /// <summary>
        /// Stone finish, which sets roughness through RoughnessOf(StoneFinish?).
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum StoneFinish
        {
            Polished,
            Glossy,
            Matte,
            Unfinished
        }

        /// <summary>
        /// Builds a stone material. The "stone_color" bitmap is the albedo texture over a white
        /// base color with the common tint. The pattern height takes precedence over the custom
        /// bump, as for ceramic. The finish sets the roughness, and specularity is fixed at 0.4.
        /// </summary>
        private Material ParseStoneSchema(Document document, Asset asset)
        {
            var color = ParseTexture(document, asset.FindByName("stone_color"));
            var finish = asset.FindByName("stone_application").ParseEnum<StoneFinish>();
          
            var bump = asset.FindByName("stone_bump").ParseEnum<StoneBumpType>() ?? StoneBumpType.Off;
            ImageTexture bumpTexture = null;
            if (bump == StoneBumpType.Custom)
            {
                bumpTexture = ParseTexture(document, asset.FindByName("stone_bump_map"));
            }

            double? bumpHeight = null;
            if (bump != StoneBumpType.Off)
            {
                bumpHeight = asset.FindByName("stone_bump_amount").ParseDouble();
            }

            var isPattern = asset.FindByName("stone_pattern").ParseBoolean() ?? false;
            ImageTexture patternTexture = null;
            double? patternHeight = null;
            if (isPattern)
            {
                patternTexture = ParseTexture(document, asset.FindByName("stone_pattern_map"));
                patternHeight = asset.FindByName("stone_pattern_amount").ParseDouble();
            }
            
            var tintColor = ParseTint(asset);
            var albedoColor = dvec3.Ones;
            var roughness = RoughnessOf(finish);
            var specularity = 0.4;
            var heightTexture = patternTexture ?? bumpTexture;
            // With a pattern texture its amount is used; otherwise the bump amount is used. A
            // missing amount gives 0.
            var height = patternTexture != null ? patternHeight ?? 0 : bumpHeight ?? 0;
            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, color, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specularity),
                Height = CreateUnspecifiedHeightSettings(heightTexture, height),
            };
        }

        /// <summary>
        /// Maps the finish to roughness: polished 0, glossy 0.3, matte 0.8, unfinished 1. A missing
        /// finish gives 1; the float literals are widened to double.
        /// </summary>
        private static double RoughnessOf(StoneFinish? finish)
        {
            if (finish.HasValue)
                switch (finish.Value)
                {
                    case StoneFinish.Polished:
                        return 0;
                    case StoneFinish.Glossy:
                        return 0.3f;
                    case StoneFinish.Matte:
                        return 0.8f;
                    case StoneFinish.Unfinished:
                        return 1;
                }
            return 1;
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum WallPaintApplication
        {
            Roller,
            Brush,
            Spray
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum WallPaintFinish
        {
            FlatMatte,
            Eggshell,
            Platinum,
            Pearl,
            SemiGloss,
            Gloss
        }

        /// <summary>
        /// Builds a wall paint material as a plain color times the common tint, with a fixed
        /// roughness of 0.7 and a specularity of 0.5.
        /// </summary>
        private Material ParseWallPaintSchema(Document document, Asset asset)
        {
            var color = asset.FindByName("wallpaint_color").ParseColor();
            asset.FindByName("wallpaint_finish").ParseEnum<WallPaintFinish>();
            asset.FindByName("wallpaint_application").ParseEnum<WallPaintApplication>();

            var tintColor = ParseTint(asset);
            var albedoColor = color ?? dvec3.Ones;
            var roughness = 0.7;
            var specularity = 0.5;
            
            // ReSharper disable once HeapView.ObjectAllocation.Evident
            return new DefaultMaterial
            {
                Albedo = CreateColorAlbedoSettings(albedoColor, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specularity),
            };
        }

        /// <summary>
        /// Water tint presets; Custom means a user-given color.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum WaterColor
        {
            Tropical,
            AlgaeGreen,
            MurkyBrown,
            GenericReflectingPool,
            GenericStreamRiver,
            GenericPondLake,
            GenericSeaOcean,
            Custom
        }

        /// <summary>
        /// Water types, which set wave parameters and decide which tint data is read.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private enum WaterType
        {
            SwimmingPool,
            GenericReflectingPool,
            GenericStreamRiver,
            GenericPondLake,
            GenericSeaOcean,
        }
        
        /// <summary>
        /// Builds a water material. Wave height, wave scale and caustics come from
        /// MaterialKeywordConstants presets chosen by the water type, with fixed values for a
        /// reflecting pool. The color is the custom tint, else a preset, else white. The common
        /// tint replaces it for pool types and multiplies it otherwise. A bump amount overrides the
        /// wave height and caustics.
        /// </summary>
        private Material ParseWaterSchema(Document document, Asset asset)
        {
            // A missing type counts as a generic reflecting pool.
            var type = asset.FindByName("water_type").ParseEnum<WaterType>() ?? WaterType.GenericReflectingPool;
            WaterColor? tintNecessity = null;
            dvec3? tintColor = null;
            // A tint preset is read only for stream, pond and sea water; the two pool types skip
            // it.
            if (type != WaterType.SwimmingPool && type != WaterType.GenericReflectingPool)
            {
                tintNecessity = asset.FindByName("water_tint_enable").ParseEnum<WaterColor>();
                if (tintNecessity == WaterColor.Custom)
                {
                    tintColor = asset.FindByName("water_tint_color").ParseColor();
                }
            }

            double? amount = null;
            // A bump amount is read for every type except the reflecting pool.
            if (type != WaterType.GenericReflectingPool)
            {
                amount = asset.FindByName("water_bump_amount").ParseDouble();
            }

            // The common tint is read here directly instead of through ParseTint, so an unreadable
            // color stays null and no tint is applied.
            var hasTint = asset.FindByName("common_Tint_toggle").ParseBoolean() ?? false;
            dvec3? finalTintColor = null;
            if (hasTint)
            {
                finalTintColor = asset.FindByName("common_Tint_color").ParseColor();
            }

            double waveHeight;
            double waveScale;
            double causticsIntensity;
            switch (type)
            {
                // Pond or lake water uses the same ocean preset as sea water.
                case WaterType.GenericPondLake:
                case WaterType.GenericSeaOcean:
                    var oceanWater = MaterialKeywordConstants.OceanMaterial;
                    waveHeight = oceanWater.WaveHeight;
                    waveScale = oceanWater.WaveScale;
                    causticsIntensity = oceanWater.CausticsIntensity;
                    break;
                case WaterType.GenericStreamRiver:
                    var riverWater = MaterialKeywordConstants.RiverMaterial;
                    waveHeight = riverWater.WaveHeight;
                    waveScale = riverWater.WaveScale;
                    causticsIntensity = riverWater.CausticsIntensity;
                    break;
                // The reflecting pool uses a fixed wave height and scale of 0.1, with caustics
                // from the water preset.
                case WaterType.GenericReflectingPool:
                    waveHeight = 0.1;
                    waveScale = 0.1;
                    causticsIntensity = MaterialKeywordConstants.WaterMaterial.CausticsIntensity;
                    break;
                // The swimming pool takes all three values from the water preset.
                default:
                    var waterSurface = MaterialKeywordConstants.WaterMaterial;
                    waveHeight = waterSurface.WaveHeight;
                    waveScale = waterSurface.WaveScale;
                    causticsIntensity = waterSurface.CausticsIntensity;
                    break;
            }

            dvec3 color;            

            // Custom with an unreadable color falls to ColorOf(WaterColor.Custom), which gives
            // white through its default case.
            if (tintColor != null)
            {
                color = tintColor.Value;
            }
            else if (tintNecessity != null)
            {
                color = ColorOf(tintNecessity.Value);
            }
            else
            {
                color = ColorOf(WaterColor.GenericReflectingPool);
            }

            if (finalTintColor != null)
            {
                // Pool types take the common tint as their color; others multiply by it. For
                // example (0.8, 1, 0.95) × (0.5, 0.5, 0.5) gives (0.4, 0.5, 0.475).
                if (type == WaterType.SwimmingPool || type == WaterType.GenericReflectingPool)
                {
                    color = finalTintColor.Value;
                }
                else
                {
                    color *= finalTintColor.Value;
                }
            }

            // The wave height becomes amount / 5, and caustics become 0.15 + 0.8 × height. An
            // amount of 1 gives height 0.2 and caustics 0.31, and 0 gives 0 and 0.15. The preset
            // wave scale is kept.
            if (amount != null)
            {
                waveHeight = amount.Value / 5;
                causticsIntensity = 0.15f + 0.8f * waveHeight;
            }
            
            return new WaterMaterial
            {
                CausticsIntensity = causticsIntensity,
                WaterColor = color,
                WaveHeight = waveHeight,
                WaveScale = waveScale
            };
        }

        /// <summary>
        /// Fixed RGB for each water preset; Custom and any unlisted value give white.
        /// </summary>
        [SuppressMessage("ReSharper", "StringLiteralTypo")]
        private static dvec3 ColorOf(WaterColor color)
        {
            switch (color)
            {
                case WaterColor.Tropical:
                    return new dvec3(0.9, 1.0, 0.98);
                case WaterColor.AlgaeGreen:
                    return new dvec3(0.75, 1, 0.82);
                case WaterColor.MurkyBrown:
                    return new dvec3(1, 0.59, 0.27);
                case WaterColor.GenericReflectingPool:
                    return new dvec3(1, 1, 1);
                case WaterColor.GenericStreamRiver:
                    return new dvec3(0.8, 1, 0.95);
                case WaterColor.GenericPondLake:
                    return new dvec3(0.8, 1, 0.95);
                case WaterColor.GenericSeaOcean:
                    return new dvec3(0.81, 1, 0.92);
                default:
                    return dvec3.Ones;
            }
        }

        /// <summary>
        /// The signature every schema parser in _schemas shares, so the table can call them
        /// uniformly.
        /// </summary>
        private delegate Material ParseSchemaAction(Document document, Asset asset);

        /// <summary>
        /// Pairs a schema parser with the property whose presence on an asset identifies that
        /// schema; both are set once in the constructor and read-only afterwards.
        /// </summary>
        private class SchemaDescription
        {
            public SchemaDescription(ParseSchemaAction parser, string detectingProperty)
            {
                Parser = parser;
                DetectingProperty = detectingProperty;
            }

            public ParseSchemaAction Parser { get; }
            public string DetectingProperty { get; }
        }
    }
}
