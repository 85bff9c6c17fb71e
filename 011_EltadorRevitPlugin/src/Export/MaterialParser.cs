/*
 * Converts Revit materials and their appearance assets into the exporter's material model.
 * ParseAppearance gets the asset from the asset finder and may swap a near-empty asset for a
 * library asset with the same name, if exactly one exists. It then resolves the asset's schema
 * name and hands the asset to the matching parser from the table built in the constructor; when no
 * parser matches, the render node's flat color and transparency are used instead. Each result then
 * gets a possible video texture, updated texture transformations, the Revit material name and a
 * keyword-based retyping, in that order. The schema parsers share the texture, height and tint
 * readers and the Create* factories, which turn optional textures and values into albedo,
 * reflection, height, transparency and illumination settings; ParseGraphics and ParseDecals are
 * separate entry points for the element's plain shading settings and for chained decal assets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Revit.Plugin.Framework;
using GlmSharp;

namespace Eltador.Revit.Plugin.Export
{
    using UnitConversion = global::Eltador.UnitConversion;
    using Textures = global::Eltador.Materials.Textures;
    using MaterialKeywordConstants = global::Eltador.Materials.MaterialKeywordConstants;
    using Material = global::Eltador.Cad.Materials.Material;
    using RevitMaterial = global::Autodesk.Revit.DB.Material;

    /// <summary>
    /// All fields are readonly and assigned only in the constructor, so the schema table and
    /// collaborators stay fixed for the lifetime of an instance and every parse call reads them as
    /// they were set up.
    /// </summary>
    public class MaterialParser
    {
        /// <summary>
        /// Signature shared by every per-schema parser so the constructor's table can hold them
        /// uniformly; a parser gets the document, used for resolving texture paths against the
        /// project file, and the asset whose properties it reads.
        /// </summary>
        private delegate Material ParseSchemaAction(Document document, Asset asset);

        /// <summary>
        /// Pairs a parser with the one property name whose presence identifies the schema when the
        /// asset names none; GetSchema uses that property only in its last fallback step.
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

        /// <summary>
        /// Resolves the bitmap paths stored in assets against the project file's path in
        /// ParseTexture and ParseBumpmapTexture.
        /// </summary>
        private readonly IFileLocator _fileLocator;
        /// <summary>
        /// Receives the warning that ParseSchema writes when an asset's schema cannot be resolved
        /// to a parser.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Consulted after schema parsing for every appearance; when it yields a texture, that
        /// texture replaces the albedo image of the material kinds handled in
        /// PostProcessAppearance.
        /// </summary>
        private readonly VideoTextureExtractor _videoTextureExtractor;
        /// <summary>
        /// Created by the constructor and applied to every appearance result as the last step of
        /// PostProcessAppearance, after any video texture has been inserted.
        /// </summary>
        private readonly TextureTransformationPostProcessor _textureTransformationPostProcessor;
        /// <summary>
        /// Keyed by schema name such as "GenericSchema"; ParseSchema looks parsers up here, and
        /// GetSchema checks names derived from UIDefinition against these keys, so a schema missing
        /// from this table ends up reported as unknown.
        /// </summary>
        private readonly Dictionary<string, SchemaDescription> _schemas;
        /// <summary>
        /// Supplies the appearance asset for a material and optional render node in
        /// ParseAppearance; a null result there ends parsing with null.
        /// </summary>
        private readonly AssetFinder _assetFinder;

        /// <summary>
        /// Read from bumpmap_Type; when that property is absent, ParseHeightSettings assumes Bump.
        /// </summary>
        private enum BumpMapType
        {
            Bump = 0,
            Normal = 1
        }

        #region Ceramic 

        private enum CeramicApplication
        {
            HighGlossGlazed = 0,
            Satin = 1,
            Matte = 2
        }

        private enum CeramicBump
        {
            Off = 0,
            Wavy = 1,
            Custom = 2
        }

        private enum CeramicType
        {
            Ceramic = 0,
            Porcelain = 1
        }

        /// <summary>
        /// Builds a DefaultMaterial from the ceramic properties. The color property supplies both a
        /// plain color and, if a bitmap is connected to it, a texture; the bump and pattern options
        /// decide which height texture is used; and the application finish picks a fixed roughness.
        /// </summary>
        private Material ParseCeramicSchema(Document document, Asset asset)
        {
            var type = asset.FindByName("ceramic_type").ParseEnum<CeramicType>();
            var color = asset.FindByName("ceramic_color").ParseColor();
            var textureColor = ParseTexture(document, asset.FindByName("ceramic_color"));
            var application = asset.FindByName("ceramic_application").ParseEnum<CeramicApplication>();
            ImageTexture bumpTexture = null;
            double? bumpAmount = null;
            // A missing ceramic_bump value counts as Off, so neither the bump map nor its amount
            // is read.
            var bump = asset.FindByName("ceramic_bump").ParseEnum<CeramicBump>() ?? CeramicBump.Off;
            // Only a Custom bump has its own texture; a Wavy bump reads an amount but leaves
            // bumpTexture null, so unless a pattern texture is present no height settings are
            // produced for it.
            if (bump == CeramicBump.Custom)
            {
                bumpTexture = ParseTexture(document, asset.FindByName("ceramic_bump_map"));
            }

            if (bump != CeramicBump.Off)
            {
                bumpAmount = asset.FindByName("ceramic_bump_amount").ParseDouble();
            }

            ImageTexture patternTexture = null;
            double? patternAmount = null;
            // ParseBoolean yields a nullable value; comparing with true treats both false and a
            // missing property as no pattern.
            bool? hasPattern = asset.FindByName("ceramic_pattern").ParseBoolean();
            if (hasPattern == true)
            {
                patternTexture = ParseTexture(document, asset.FindByName("ceramic_pattern_map"));
                patternAmount = asset.FindByName("ceramic_pattern_amount").ParseDouble();
            }

            // Unfortunately we don't have the gloss map for this material, so we are only left with an
            // interpretation of the application schema.
            var tint = ParseTint(asset);
            var baseColor = color ?? dvec3.Ones;
            // The pattern texture takes priority over the bump texture, and the height amount
            // follows whichever texture won. Example: a Custom bump with amount 0.3 plus a pattern
            // with amount 0.8 gives the pattern texture at height 0.8; without a pattern texture
            // it gives the bump texture at 0.3.
            var heightTexture = patternTexture ?? bumpTexture;
            var height = patternTexture == null 
                ? bumpAmount ?? 0d
                : patternAmount ?? 0d;

            // Roughness comes only from the application enum; specular is the fixed 0.5 for all
            // ceramics.
            double roughness = RoughnessOf(application);
            double specular = 0.5;
            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(baseColor, textureColor, tint),
                Reflection = CreateFullReflectionSettings(roughness, specular),
                Height = CreateUnspecifiedHeightSettings(heightTexture, height),
            };
        }

        /// <summary>
        /// Maps the finish to roughness, from high-gloss glazed 0.1 through satin 0.4 to matte 0.7;
        /// a missing finish, or a value outside the three named cases, falls back to 0.2.
        /// </summary>
        private static double RoughnessOf(CeramicApplication? finish)
        {
            if (finish != null)
            {
                switch (finish.Value)
                {
                    case CeramicApplication.HighGlossGlazed:
                        return 0.1;
                    case CeramicApplication.Satin:
                        return 0.4;
                    case CeramicApplication.Matte:
                        return 0.7;
                }
            }

            return 0.2;
        }

        #endregion

        #region Concrete

        private enum ConcreteSealant
        {
            None,
            Epoxy,
            Acrylic
        }

        private enum ConcreteFinish
        {
            BroomStraight,
            BroomCurved,
            Smooth,
            Polished,
            StampedCustom
        }

        private enum ConcreteWeathering
        {
            Off,
            Automatic,
            CustomImage
        }

        /// <summary>
        /// Works like the ceramic parser: color and texture come from concrete_color, only a
        /// StampedCustom finish contributes a height map and amount, roughness follows the sealant,
        /// and specular is fixed at 0.4.
        /// </summary>
        private Material ParseConcreteSchema(Document document, Asset asset)
        {
            var color = asset.FindByName("concrete_color").ParseColor();
            var colorTexture = ParseTexture(document, asset.FindByName("concrete_color"));
            var sealant = asset.FindByName("concrete_sealant").ParseEnum<ConcreteSealant>();
            var finish = asset.FindByName("concrete_finish").ParseEnum<ConcreteFinish>();

            ImageTexture heightTexture = null;
            double? height = null;
            // Any other finish, including a missing one, leaves heightTexture null, so
            // CreateUnspecifiedHeightSettings returns null and the material has no height.
            if (finish == ConcreteFinish.StampedCustom)
            {
                heightTexture = ParseTexture(document, asset.FindByName("concrete_bump_map"));
                height = asset.FindByName("concrete_bump_amount").ParseDouble();
            }
            
            // Unfortunately we don't have the gloss map for this material, so we are only left with an
            // interpretation of the application schema.
            var weathering = asset.FindByName("concrete_brightmode").ParseEnum<ConcreteWeathering>();
            if (weathering == ConcreteWeathering.CustomImage)
            {
                ParseTexture(document, asset.FindByName("concrete_bm_map"));
            }

            var tint = ParseTint(asset);
            var baseColor = color ?? dvec3.Ones;

            // The sealant, not the finish, decides roughness; the tint multiplies the color or the
            // texture through CreateAlbedoSettings.
            var roughness = RoughnessOf(sealant);
            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(baseColor, colorTexture, tint),
                Reflection = CreateFullReflectionSettings(roughness, 0.4),
                Height = CreateUnspecifiedHeightSettings(heightTexture, height ?? 0d),
            };
        }

        /// <summary>
        /// No sealant gives the roughest surface at 0.95, epoxy 0.9 and acrylic 0.8; a missing
        /// value also uses 0.8.
        /// </summary>
        private static double RoughnessOf(ConcreteSealant? sealant)
        {
            if (sealant != null)
            {
                switch (sealant.Value)
                {
                    case ConcreteSealant.None:
                        return 0.95;
                    case ConcreteSealant.Epoxy:
                        return 0.9;
                    case ConcreteSealant.Acrylic:
                        return 0.8;
                }
            }

            return 0.8;
        }

        #endregion

        /// <summary>
        /// Stores the collaborators and builds the schema table once; the entries bind instance
        /// methods, so every parser runs against this instance's file locator and logger.
        /// </summary>
        public MaterialParser(IFileLocator fileLocator, ILogger logger,
            VideoTextureExtractor videoTextureExtractor, AssetFinder assetFinder)
        {
            _fileLocator = fileLocator;
            _logger = logger;
            _videoTextureExtractor = videoTextureExtractor;
            _assetFinder = assetFinder;
            _textureTransformationPostProcessor = new TextureTransformationPostProcessor();
            // Each entry maps the schema name found in BaseSchema, or derived from UIDefinition,
            // to its parser and to the detecting property used when neither names a schema. When
            // GetSchema falls back to detecting properties it takes the first entry it meets, so
            // an asset holding properties of two entries is assigned to whichever one is
            // enumerated first.
            _schemas = new Dictionary<string, SchemaDescription>
            {
                // Unsupported - Procedural
                // Unsupported - AnisotropicPaint
                {"CeramicSchema", new SchemaDescription(ParseCeramicSchema, "ceramic_color")},
                {"ConcreteSchema", new SchemaDescription(ParseConcreteSchema, "concrete_color")},
                //Unsupported - GenericMeshBasedCurtainWallSchema
                {"GenericSchema", new SchemaDescription(ParseGenericSchema, "generic_diffuse")},
                {"GlazingSchema", new SchemaDescription(ParseGlazingSchema, "glazing_transmittance_color")},
                {"HardwoodSchema", new SchemaDescription(ParseHardwoodSchema, "hardwood_color")},
                {"MasonryCMUSchema", new SchemaDescription(ParseMasonrySchema, "masonrycmu_color")},
                {"MetallicPaintSchema", new SchemaDescription(ParseMetallicPaintSchema, "metallicpaint_base_color")},
                {"MetalSchema", new SchemaDescription(ParseMetalSchema, "metal_type")},
                {"MirrorSchema", new SchemaDescription(ParseMirrorSchema, "mirror_tintcolor")},
                {"PlasticVinylSchema", new SchemaDescription(ParsePlasticVinylSchema, "plasticvinyl_color")},
                {"PrismGlazingSchema", new SchemaDescription(ParsePrismGlazingSchema, "glazing_transmission_color")},
                {"PrismLayeredSchema", new SchemaDescription(ParsePrismLayeredSchema, "layered_diffuse")},
                {"PrismMetalSchema", new SchemaDescription(ParsePrismMetalSchema, "metal_f0")},
                {"PrismOpaqueSchema", new SchemaDescription(ParsePrismOpaqueSchema, "opaque_albedo")},
                {"PrismTransparentSchema", new SchemaDescription(ParsePrismTransparentSchema, "transparent_color")},
                {"SolidGlassSchema", new SchemaDescription(ParseSolidGlassSchema, "solidglass_transmittance")},
                {"StoneSchema", new SchemaDescription(ParseStoneSchema, "stone_color")},
                // Unsupported - UtilShaderNode
                {"WallPaintSchema", new SchemaDescription(ParseWallPaintSchema, "wallpaint_color")},
                {"WaterSchema", new SchemaDescription(ParseWaterSchema, "water_type")},
                // Unsupported - WoodSchema

                // Metal propeties specific models can be found here: https://help.autodesk.com/view/RVT/2016/ENU/?guid=GUID-863D264A-F0EB-450D-A643-8BEB1F7DD180
            };
        }

        /// <summary>
        /// Builds a simple material from the element's own shading settings without looking at its
        /// appearance asset: a valid color becomes a flat albedo, and a non-zero transparency
        /// becomes alpha transparency with a fixed index of refraction of 1.5 and a white tint.
        /// </summary>
        public Material ParseGraphics(RevitMaterial materialElement)
        {
            var result = new DefaultMaterial
            {
                Name = materialElement.Name,
            };
  

            var color = materialElement.Color;
            // A null or invalid color leaves Albedo at whatever a new DefaultMaterial starts with.
            if (color != null && color.IsValid)
            {
                result.Albedo = new ColorAlbedoSettings
                {
                    Color = (ColorSource) ConvertColor(color)
                };
            }

            if (materialElement.Transparency != 0)
            {
                // Transparency is a percentage, so dividing by 100.0 gives a fraction: a
                // transparency of 25 gives opacity 0.75, and 100 gives 0. The double literal keeps
                // this from being integer division.
                double opacity = 1.0 - materialElement.Transparency / 100.0;
                result.Transparency = new AlphaTransparencySettings
                {
                    Opacity = opacity,
                    RefractiveIndex = 1.5,
                    TintColor = dvec3.Ones
                };
            }

            return result;
        }

        /// <summary>
        /// Entry point for appearance export. It resolves the asset, replaces a near-empty asset
        /// through a library lookup, parses it through the schema table or the node fallback, then
        /// names the result after the Revit material and lets PostProcess retype it.
        /// </summary>
        public Material ParseAppearance(RevitMaterial material, MaterialNode node = null)
        {
            var document = material.Document;
            var asset = _assetFinder.FindAsset(material, node);
            // Without an asset nothing can be parsed, so null is returned before any schema work
            // or post-processing.
            if (asset == null)
            {
                return null;
            }

            // Some assets/materials specify no properties but a reference to a schema
            // at the property "UIDefinition", which is unfortunately not looked up by
            // the APi. Same for empty assets with no name.
            //
            // This follows the steps from the Vfb_material_documentation 
            // (https://docs.chaosgroup.com/display/VKB/Vfb_material_documentation#Vfb_material_documentation-BackwardscompatibleAutodeskmaterials)
            if (asset.Size < 2)
            {
                // Candidates are all appearance assets known to the application. The replacement
                // is taken only when exactly one has the same name; zero or several matches leave
                // the original asset in place.
                var docs = document.Application.GetAssets(AssetType.Appearance);
                var name = asset.Name;
                var alternatives = docs.Where(x => x.Name == name).ToList();
                if (alternatives.Count == 1)
                {
                    asset = alternatives[0];
                }
            }

            // The private overload can return null when no schema matched and no node was given;
            // in that case nothing is named or post-processed.
            var baseMaterial = ParseAppearance(node, asset, document, material);
            if (baseMaterial == null)
            {
                return null;
            }

            // The name is set before PostProcess because MaterialKeywordTypifier.ApplyName
            // receives the named material; the Revit material name replaces any name a schema
            // parser may have set.
            baseMaterial.Name = material.Name;
            return PostProcess(baseMaterial);
        }

        /// <summary>
        /// Tries the schema parser first and falls back to the render node's flat color and
        /// transparency only when no parser matched and a node exists. The result, whichever path
        /// produced it, then goes through PostProcessAppearance.
        /// </summary>
        private Material ParseAppearance(MaterialNode node, Asset asset, Document document, RevitMaterial materialElement)
        {
            var baseMaterial = ParseSchema(document, asset);

            if (baseMaterial == null && node != null)
            {
                var color = node.Color;
                var defaultBaseMaterial = new DefaultMaterial
                {
                    Albedo = new ColorAlbedoSettings
                    {
                        Color = (ColorSource) ConvertColor(color)
                    }
                };
                // The node's transparency is a fraction from 0 to 1, unlike the percentage used in
                // ParseGraphics, so opacity is its complement: a node transparency of 0.4 gives
                // opacity 0.6. A value of zero adds no transparency settings.
                if (node.Transparency > 0)
                {
                    defaultBaseMaterial.Transparency = new AlphaTransparencySettings
                    {
                        Opacity = 1 - node.Transparency,
                        RefractiveIndex = 1.5,
                        TintColor = dvec3.Ones
                    };
                }

                baseMaterial = defaultBaseMaterial;
            }

            baseMaterial = PostProcessAppearance(baseMaterial, materialElement);
            return baseMaterial;
        }

        /// <summary>
        /// Only materials that are DefaultMaterial instances pass through
        /// MaterialKeywordTypifier.ApplyName, whose return value replaces the material; materials
        /// of any other runtime type are returned unchanged.
        /// </summary>
        private Material PostProcess(Material result)
        {
            if (result is DefaultMaterial defaultMaterial)
            {
                return MaterialKeywordTypifier.ApplyName(defaultMaterial);
            }

            return result;
        }

        /// <summary>
        /// Applies two steps in order. First, an optional video texture replaces the albedo image;
        /// then the texture transformation post-processor updates the material's transformations.
        /// Because of this order, a video texture inserted in the first step is also seen by the
        /// second.
        /// </summary>
        private Material PostProcessAppearance(Material material, RevitMaterial materialElement)
        {
            // During the early material queries, we don't know the texture, because we are only parsing graphics settings
            if (_videoTextureExtractor.TryExtractVideoTexture(materialElement, out var videoTexture))
            {
                // Only these material types have their Albedo replaced; a material of any other
                // runtime type keeps its settings even when a video texture exists.
                switch (material)
                {
                    case CarpetMaterial carpetMaterial:
                        carpetMaterial.Albedo = CreateWithVideoTexture(carpetMaterial.Albedo);
                        break;
                    case ClearcoatMaterial clearcoatMaterial:
                        clearcoatMaterial.Albedo = CreateWithVideoTexture(clearcoatMaterial.Albedo);
                        break;
                    case DefaultMaterial defaultMaterial:
                        defaultMaterial.Albedo = CreateWithVideoTexture(defaultMaterial.Albedo);
                        break;
                    case SelfIlluminatedMaterial selfIlluminatedMaterial:
                        selfIlluminatedMaterial.Albedo = CreateWithVideoTexture(selfIlluminatedMaterial.Albedo);
                        break;
                    case FoliageMaterial foliageMaterial:
                        foliageMaterial.Albedo = CreateWithVideoTexture(foliageMaterial.Albedo);
                        break;
                    case GrassMaterial grassMaterial:
                        grassMaterial.Albedo = CreateWithVideoTexture(grassMaterial.Albedo);
                        break;
                }
            }

            // Runs whether or not a video texture was found, so every appearance result passes
            // through the transformation update exactly once here.
            _textureTransformationPostProcessor.UpdateTextureTransformations(material);
            return material;


            // Builds a new albedo around the captured video texture. A colored texture albedo
            // keeps its color, fade and tint, and a texture albedo keeps its tint. Anything else,
            // including a plain color albedo or null, becomes a texture albedo with a white tint,
            // so its flat color is dropped.
            AlbedoSettings CreateWithVideoTexture(AlbedoSettings albedo)
            {
                switch (albedo)
                {
                    case ColoredTextureAlbedoSettings colored:
                        return new ColoredTextureAlbedoSettings
                        {
                            Color = colored.Color,
                            Texture = videoTexture,
                            ImageFade = colored.ImageFade,
                            TintColor = colored.TintColor
                        };
                    case TextureAlbedoSettings netTexture:
                        return new TextureAlbedoSettings
                        {
                            Texture = videoTexture,
                            TintColor = netTexture.TintColor
                        };
                    default:
                        return new TextureAlbedoSettings
                        {
                            Texture = videoTexture,
                            TintColor = dvec3.Ones
                        };
                }
            }
        }

        /// <summary>
        /// Collects decals by calling ParseDecal repeatedly; on each success ParseDecal moves the
        /// asset reference to the next link of the chain. The first call that returns null ends the
        /// loop, so an asset without decal-1 yields an empty array.
        /// </summary>
        public ParsedDecal[] ParseDecals(Asset asset, Document document)
        {
            var parsedDecals = new List<ParsedDecal>();
            ParsedDecal parsedDecal;
            while ((parsedDecal = ParseDecal(ref asset, document)) != null)
            {
                parsedDecals.Add(parsedDecal);
            }

            return parsedDecals.ToArray();
        }

        /// <summary>
        /// Resolves the schema name in three steps of falling priority: an explicit BaseSchema
        /// string, then the second backslash-separated segment of UIDefinition if it names a known
        /// schema, and finally the first table entry whose detecting property exists on the asset.
        /// Returns null when all three fail.
        /// </summary>
        private string GetSchema(Asset asset)
        {
            if (asset.FindByName("BaseSchema") is AssetPropertyString baseSchemaProperty)
            {
                return baseSchemaProperty.Value;
            }

            if (asset.FindByName("UIDefinition") is AssetPropertyString uiDefinitionProperty)
            {
                // The split limit of 3 keeps everything after the second backslash in the last
                // element. For example, a value a\Ceramic\b\c splits into a, Ceramic and b\c,
                // giving CeramicSchema.
                var split = uiDefinitionProperty.Value.Split(new[] { '\\' }, 3);
                // Values with fewer than two backslashes split into fewer than three parts and go
                // on to the property scan.
                if (split.Length == 3)
                {
                    var schema = split[1] + "Schema";
                    // An unknown derived name is not returned; the property scan below gets a
                    // chance instead.
                    if (_schemas.ContainsKey(schema))
                    {
                        return schema;
                    }
                }
            }

            // This scan stops at the first detecting property found, so when an asset carries
            // several detecting properties the result depends on the dictionary's enumeration
            // order.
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
        /// Dispatches to the parser registered for the resolved schema. A BaseSchema string that is
        /// not a table key fails TryGetValue just as a null schema does; both cases are logged with
        /// a debug dump of the asset and yield null, which callers treat as no parsed material.
        /// </summary>
        public Material ParseSchema(Document document, Asset asset)
        {
            // Some older variants format the string for their schema like this:
            // \AutodeskPrismSchemaFile\GenericSchema\LocalCategory\...
            var schemaId = GetSchema(asset);

            if (schemaId != null && _schemas.TryGetValue(schemaId, out var schema))
            {
                return schema.Parser(document, asset);
            }
            else
            {
                string description = AssetDebugger.GetDebugString(asset);
                _logger.LogWarning($"Unknown BaseSchema: {description}");
                return null;
            }
        }

        #region Color Conversion

        /// <summary>
        /// Turns a Revit color into a dvec3 by passing each channel separately through
        /// RgbSingleToLinearSingle; no alpha is carried over.
        /// </summary>
        private dvec3 ConvertColor(Color color)
        {
            return new dvec3(
                (double) UnitConversion.ColorUnitConverter.RgbSingleToLinearSingle(color.Red),
                (double) UnitConversion.ColorUnitConverter.RgbSingleToLinearSingle(color.Green),
                (double) UnitConversion.ColorUnitConverter.RgbSingleToLinearSingle(color.Blue)
            );
        }

        #endregion

        #region Texture Handling

        /// <summary>
        /// Finds the first connected sub-asset that holds a unifiedbitmap_Bitmap path string and
        /// turns it into an image texture with a resolved file path, an inversion flag, a
        /// brightness and a UV transformation built from real-world scale, offset and rotation.
        /// Returns null for a null property, or when no connected asset carries a bitmap path;
        /// callers use that null to choose between a texture and a plain value.
        /// </summary>
        private ImageTexture ParseTexture(Document document, AssetProperty property)
        {
            if (property == null)
                return null;

            var connected = property.GetAllConnectedProperties();
            foreach (var connectedProperty in connected)
            {
                if (connectedProperty is Asset bitmapAsset)
                {
                    if (bitmapAsset.FindByName("unifiedbitmap_Bitmap") is AssetPropertyString imagePath)
                    {
                        string value = imagePath.Value;
                        // The stored path is resolved through the file locator using the project
                        // file's path as context, and the absolute path it yields is stored
                        // unchanged.
                        _fileLocator.Search(value, document.PathName, out var absolutePath);
                        bool invert = bitmapAsset.FindByName("unifiedbitmap_Invert").ParseBoolean() ?? false;
                        double brightness = bitmapAsset.FindByName("unifiedbitmap_RGBAmount").ParseDouble() ?? 1.0;

                        // Each texture parameter is looked up first under the texture_ prefix and
                        // then under unifiedbitmap_, and lengths are converted from feet to
                        // meters. A missing scale defaults to 1 foot, which is 0.3048 m, and a
                        // missing offset defaults to 0.
                        var realWorldScaleX = UnitConversion.LengthUnitConverter.FootToMeter(
                            bitmapAsset.FindByName("texture_RealWorldScaleX").ParseDistance() ??
                            bitmapAsset.FindByName("unifiedbitmap_RealWorldScaleX").ParseDistance() ?? 1d);
                        var realWorldScaleY = UnitConversion.LengthUnitConverter.FootToMeter(
                            bitmapAsset.FindByName("texture_RealWorldScaleY").ParseDistance() ??
                            bitmapAsset.FindByName("unifiedbitmap_RealWorldScaleY").ParseDistance() ?? 1d);
                        var realWorldOffsetX = UnitConversion.LengthUnitConverter.FootToMeter(
                            bitmapAsset.FindByName("texture_RealWorldOffsetX").ParseDistance() ??
                            bitmapAsset.FindByName("unifiedbitmap_RealWorldOffsetX").ParseDistance() ?? 0d);
                        var realWorldOffsetY = UnitConversion.LengthUnitConverter.FootToMeter(
                            bitmapAsset.FindByName("texture_RealWorldOffsetY").ParseDistance() ??
                            bitmapAsset.FindByName("unifiedbitmap_RealWorldOffsetY").ParseDistance() ?? 0d);
                        // The angle is stored in degrees and converted to radians before the
                        // matrix is built; a missing angle means no rotation.
                        var rotation = Calculator.DegreeToRadian(
                            bitmapAsset.FindByName("texture_WAngle").ParseDouble() ??
                            bitmapAsset.FindByName("unifiedbitmap_WAngle").ParseDouble() ?? 0d);
                        var transformation = Textures.TextureTransformationHelper.GetTransformationDouble(
                            realWorldScaleX, realWorldScaleY, rotation);
                        // The offset is pushed through the scale and rotation matrix as a
                        // homogeneous point, and the negated x and y of the result become the
                        // third column. The texture transform therefore shifts by minus the
                        // transformed offset while keeping the helper's first two columns.
                        var translation = transformation * new dvec3(realWorldOffsetX, realWorldOffsetY, 1);
                        var offsetMatrix = new dmat3(transformation.Column0, transformation.Column1,
                            new dvec3(-translation.xy, 1));

                        // Slot is always RgbTexture here. Callers that read the image differently,
                        // such as the glossiness and transparency images in ParseGenericSchema,
                        // flip IsInverted afterwards instead.
                        return new ImageTexture
                        {
                            ImageSource = new FilepathTextureSource { Filepath = absolutePath },
                            Transformation = offsetMatrix,
                            IsInverted = invert,
                            Brightness = brightness,
                            Slot = SlotSource.RgbTexture
                        };
                    }
                }
            }

            return null;
        }

        #endregion

        #region Height Mapping

        /// <summary>
        /// Looks for the first connected sub-asset holding a bumpmap_Bitmap path and turns it into
        /// either bump or normal height settings, depending on bumpmap_Type. Assets without that
        /// path are skipped and only the first qualifying one is used; null is returned when there
        /// is none or when the property itself is null.
        /// </summary>
        private HeightSettings ParseHeightSettings(Document document, AssetProperty property)
        {
            if (property == null)
            {
                return null;
            }

            var connected = property.GetAllConnectedProperties();

            foreach (var connectedProperty in connected)
            {
                if (!(connectedProperty is Asset bitmapAsset)
                    || !(bitmapAsset.FindByName("bumpmap_Bitmap") is AssetPropertyString))
                {
                    continue;
                }

                ImageTexture texture = ParseBumpmapTexture(document, bitmapAsset);
                // A missing bump type is treated as a bump map. A value that is neither Bump nor
                // Normal reaches the default branch and returns null without trying later
                // connected assets.
                var type = bitmapAsset.FindByName("bumpmap_Type").ParseEnum<BumpMapType>() ?? BumpMapType.Bump;
                switch (type)
                {
                    case BumpMapType.Bump:
                        var amount = ParseBumpAmount(bitmapAsset);
                        return new BumpHeightSettings
                        {
                            BumpTexture = texture,
                            Amount = amount
                        };
                    case BumpMapType.Normal:
                        var intensity = ParseNormalIntensity(bitmapAsset);
                        return new NormalHeightSettings
                        {
                            NormalTexture = texture,
                            Intensity = intensity
                        };
                    default:
                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same transformation steps as ParseTexture, but reads only the texture_ prefixed
        /// scale, offset and angle, without the unifiedbitmap_ fallback, and always sets no
        /// inversion and full brightness. Returns null only when bumpmap_Bitmap is missing or is
        /// not a string.
        /// </summary>
        private ImageTexture ParseBumpmapTexture(Document document, Asset bitmapAsset)
        {
            if (!(bitmapAsset.FindByName("bumpmap_Bitmap") is AssetPropertyString imagePath))
                return null;

            string value = imagePath.Value;
            _fileLocator.Search(value, document.PathName, out var absolutePath);

            var realWorldScaleX = UnitConversion.LengthUnitConverter
                .FootToMeter(bitmapAsset.FindByName("texture_RealWorldScaleX")
                                 .ParseDistance() ?? 1d);
            var realWorldScaleY = UnitConversion.LengthUnitConverter
                .FootToMeter(bitmapAsset.FindByName("texture_RealWorldScaleY").ParseDistance() ?? 1d);
            var realWorldOffsetX = UnitConversion.LengthUnitConverter.FootToMeter(
                bitmapAsset.FindByName("texture_RealWorldOffsetX").ParseDistance()
                ?? 0d);
            var realWorldOffsetY = UnitConversion.LengthUnitConverter.FootToMeter(
                bitmapAsset.FindByName("texture_RealWorldOffsetY").ParseDistance()
                ?? 0d);
            var rotation = Calculator
                .DegreeToRadian(bitmapAsset.FindByName("texture_WAngle")
                                    .ParseDouble() ?? 0d);
            var transformation = Textures.TextureTransformationHelper
                .GetTransformationDouble(realWorldScaleX, realWorldScaleY, rotation);
            var translation = transformation * new dvec3(realWorldOffsetX, realWorldOffsetY, 1);
            var offsetMatrix = new dmat3(transformation.Column0, transformation.Column1,
                new dvec3(-translation.xy, 1));

            return new ImageTexture
            {
                ImageSource = new FilepathTextureSource { Filepath = absolutePath },
                IsInverted = false,
                Brightness = 1.0,
                Slot = SlotSource.RgbTexture,
                Transformation = offsetMatrix
            };
        }

        /// <summary>
        /// A missing depth gives an amount of 1.0; otherwise the depth is multiplied by the factors
        /// 12 and 5, which is 60 times the depth. For example, a depth of 0.01 gives 0.6.
        /// </summary>
        private static double ParseBumpAmount(Asset bitmapAsset)
        {
            var paramValue = bitmapAsset.FindByName("bumpmap_Depth").ParseDistance();
            if (paramValue == null)
            {
                return 1.0;
            }

            // We want a height texture, that is white at zero and black 
            // at the given distance. This means given a correctly inverted bump / normal
            // map, a value of twelve should map to red channel zero / red for 
            // bump map and to blue test for normal map. Reflected, that would
            // be six red for bump map and purple for the normal map.
            //
            // The height of the material relative to the middle is 12 * depth * depthSetting,
            // where the depth is a relative value in an undefined unit (foot / meter) as we only
            // read the RGB value of the color.
            return 12f * paramValue.Value * 5.0;
        }

        /// <summary>
        /// A missing bumpmap_NormalScale is taken as 1, giving an intensity of 0.4; a scale of 2.5
        /// gives exactly 1.
        /// </summary>
        private static double ParseNormalIntensity(Asset bitmapAsset)
        {
            // In Vray normal maps are scaled between zero and two, so they map
            // neatly to the [0, 1] range (also called tagent space normal map). 
            // This means a normal of (0.5, 0.5, 0.5) - visualized often as a neutral gray...
            // is equivalent to a unit-length normal in tangent space.
            return (bitmapAsset.FindByName("bumpmap_NormalScale").ParseDouble() ?? 1d) / 2.5;
        }

        #endregion

        #region Tint Mapping

        /// <summary>
        /// Returns the tint to multiply into colors: common_Tint_color when common_Tint_toggle is
        /// explicitly true, and white otherwise or when that color is missing. Under the
        /// componentwise products used by the albedo factories, white leaves colors unchanged, so
        /// every parser can apply the result unconditionally.
        /// </summary>
        private dvec3 ParseTint(Asset asset)
        {
            var hasTint = asset.FindByName("common_Tint_toggle").ParseBoolean();
            if (hasTint == true)
            {
                return asset.FindByName("common_Tint_color").ParseColor() ?? dvec3.Ones;
            }

            return dvec3.Ones;
        }

        #endregion

        #region Create materials

        /// <summary>
        /// Flat albedo without any tint, used by parsers that put no tint into the albedo.
        /// </summary>
        private static AlbedoSettings CreateColorAlbedoSettings(dvec3 albedoColor)
        {
            return new ColorAlbedoSettings
            {
                Color = albedoColor
            };
        }

        /// <summary>
        /// The tint is applied as a componentwise product: a color (0.8, 0.5, 0.2) with tint (1,
        /// 0.5, 1) gives (0.8, 0.25, 0.2).
        /// </summary>
        private static AlbedoSettings CreateColorAlbedoSettings(dvec3 albedoColor, dvec3 tintColor)
        {
            return new ColorAlbedoSettings
            {
                Color = albedoColor * tintColor
            };
        }

        /// <summary>
        /// Chooses among three albedo forms. No texture gives a tinted flat color. A fade of
        /// exactly 1 gives the texture alone with the tint and ignores the color. Any other fade
        /// gives a colored texture that blends the tinted color with the image by that fade; for
        /// example, hardwood with a tint color passes 0.5 and gets the blended form.
        /// </summary>
        private static AlbedoSettings CreateAlbedoSettings(dvec3 albedoColor, ImageTexture albedoTexture,
            dvec3 tintColor, double albedoImageFade = 1.0)
        {
            if (albedoTexture == null)
            {
                return CreateColorAlbedoSettings(albedoColor, tintColor);
            }

            // The comparison is exact, so a fade read as 0.9999 still produces the blended form.
            if (albedoImageFade.Equals(1))
            {
                return new TextureAlbedoSettings
                {
                    Texture = albedoTexture,
                    TintColor = tintColor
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
        /// Returns null whenever there is no texture, so a height amount alone never produces
        /// height settings. The optional third value is passed through untouched; only
        /// ParseGenericSchema supplies it.
        /// </summary>
        private HeightSettings CreateUnspecifiedHeightSettings(ImageTexture heightTexture, double height, 
            double? upgradedBumpToDisplacementHeight = null)
        {
            if (heightTexture == null)
            {
                return null;
            }

            return new UnspecifiedHeightSettings
            {
                Height = height,
                Texture = heightTexture,
                UpgradedBumpToDisplacementHeight = upgradedBumpToDisplacementHeight
            };
        }

        /// <summary>
        /// Basic reflection carries roughness and specular but no metallic value; every caller uses
        /// it for a self-illuminated material.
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
        /// A roughness texture, when present, replaces the scalar roughness entirely; the scalar is
        /// used only when the texture is null.
        /// </summary>
        private BasicReflectionSettings CreateBasicReflectionSettings(ImageTexture roughnessTexture, double roughness,
            double specular)
        {
            RoughnessSettings roughnessSettings;
            if (roughnessTexture != null)
            {
                roughnessSettings = new TextureRoughnessSettings
                {
                    RoughnessTexture = roughnessTexture
                };
            }
            else
            {
                roughnessSettings = new PlainRoughnessSettings
                {
                    Roughness = roughness
                };
            }

            return new BasicReflectionSettings
            {
                Roughness = roughnessSettings,
                Specular = specular
            };
        }

        /// <summary>
        /// Full reflection adds a metallic value, which is 0 when the caller passes none.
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
        /// Applies the same texture-over-scalar rule as the basic overload, and also carries
        /// metallic.
        /// </summary>
        private FullReflectionSettings CreateFullReflectionSettings(ImageTexture roughnessTexture, double roughness,
            double specular, double metallic = 0.0)
        {
            RoughnessSettings roughnessSettings;
            if (roughnessTexture != null)
            {
                roughnessSettings = new TextureRoughnessSettings
                {
                    RoughnessTexture = roughnessTexture
                };
            }
            else
            {
                roughnessSettings = new PlainRoughnessSettings
                {
                    Roughness = roughness
                };
            }

            return new FullReflectionSettings
            {
                Roughness = roughnessSettings,
                Specular = specular,
                Metallic = metallic
            };
        }

        /// <summary>
        /// Chooses the transparency form from the texture and the opacity. Without a texture, the
        /// frosted flag selects frosted glass; otherwise the scalar overload decides and returns
        /// null for full opacity. With a texture, an opacity of exactly 1 makes it a pure cutout
        /// mask and drops the index of refraction and tint, while any other opacity keeps all
        /// values alongside the texture.
        /// </summary>
        private TransparencySettings CreateTransparencySettings(ImageTexture transparencyTexture, double opacity,
            double refractiveIndex, dvec3 tintColor, bool isFrostedGlass = false)
        {
            if (transparencyTexture == null)
            {
                if (isFrostedGlass)
                {
                    return new FrostedGlassTransparencySettings
                    {
                        Opacity = opacity,
                        RefractiveIndex = refractiveIndex,
                        TintColor = tintColor
                    };
                }

                return CreateTransparencySettings(opacity, refractiveIndex, tintColor);
            }
            else // transparencyTexture != null
            {
                if (opacity.Equals(1.0))
                {
                    return new MaskTextureTransparencySettings
                    {
                        MaskTexture = transparencyTexture
                    };
                }
                else
                {
                    return new TransparencyTextureTransparencySettings
                    {
                        TransparencyTexture = transparencyTexture,
                        Opacity = opacity,
                        RefractiveIndex = refractiveIndex,
                        TintColor = tintColor
                    };
                }
            }
        }

        /// <summary>
        /// Full opacity means no transparency settings at all. For example, the plastic parser's
        /// solid types pass 1.0 and get null, while its transparent type passes 0.15 and gets alpha
        /// transparency.
        /// </summary>
        private static TransparencySettings CreateTransparencySettings(double opacity, double refractiveIndex,
            dvec3 tintColor)
        {
            if (opacity.Equals(1d))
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
        /// Null in, null out, so parsers can pass an optional cutout texture straight through.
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
        /// Pairs the emission color with its strength; the strength is passed on unscaled.
        /// </summary>
        private IlluminationSettings CreateIlluminationSettings(dvec3 color, double strength)
        {
            return new IlluminationSettings
            {
                Color = color,
                Strength = strength
            };
        }

        #endregion

        #region Revit Schemas

        /// <summary>
        /// Multiplies the color, or white when it is missing, by the RGB value for the given
        /// temperature. A missing temperature leaves the color unchanged, and a missing color
        /// yields the pure temperature color. The temperature is narrowed to float for the
        /// ColorUtils call.
        /// </summary>
        private static dvec3 ScaleWithTemperature(dvec3? color, double? temperature)
        {
            var result = color ?? dvec3.Ones;
            if (temperature != null)
            {
                result *= ColorUtils.GetRgbFromTemperature((float)temperature.Value);
            }

            return result;
        }

        /// <summary>
        /// Reads one decal from the current link. It needs a decal-1 reference with exactly one
        /// connected DecalAppearance asset; it then parses that appearance, reads the element id
        /// and the four corner positions, and advances the caller's asset to the asset behind
        /// surface_material. Returning null at any step ends the ParseDecals loop.
        /// </summary>
        private ParsedDecal ParseDecal(ref Asset asset, Document document)
        {
            if (!(asset.FindByName("decal-1") is AssetPropertyReference decalProperty))
            {
                return null;
            }

            // SingleOrDefault yields null when no connected property is named DecalAppearance and
            // throws when more than one is, so exactly one match is required.
            if (!(decalProperty.GetAllConnectedProperties().SingleOrDefault(x => x.Name == "DecalAppearance") is Asset decalAppearanceAsset))
            {
                return null;
            }

            var material = ParseDecalAppearanceSchema(document, decalAppearanceAsset);

            var id = RevitMultiVersion.ParseElementId(asset.FindByName("materialId"));
            // Each corner is read as a dvec2, defaults to the origin when missing, is narrowed to
            // single precision and multiplied by 0.3048, the foot-to-meter factor. A corner at (1,
            // 2) becomes (0.3048, 0.6096).
            var position = new DecalPosition
            {
                TopLeftUv = (vec2) (asset.FindByName("top_left-1").ParseDvec2() ?? dvec2.Zero) * 0.3048f,
                TopRightUv = (vec2) (asset.FindByName("top_right-1").ParseDvec2() ?? dvec2.Zero) * 0.3048f,
                BottomLeftUv = (vec2) (asset.FindByName("bottom_left-1").ParseDvec2() ?? dvec2.Zero) * 0.3048f,
                BottomRightUv = (vec2) (asset.FindByName("bottom_right-1").ParseDvec2() ?? dvec2.Zero) * 0.3048f,
            };

            // Next decal propert during the next call
            if (!(asset.FindByName("surface_material") is AssetPropertyReference nextDecalProperty))
            {
                return null;
            }

            // Updating the ref parameter is what lets ParseDecals walk the chain; the next call
            // starts from this connected asset.
            asset = nextDecalProperty.GetConnectedProperty(0) as Asset;

            return new ParsedDecal
            {
                Id = id,
                Material = material,
                Position = position
            };
        }

        /// <summary>
        /// Converts a decal appearance asset into either a self-illuminated or a default material.
        /// It reads the diffuse, bump and cutout textures along with the reflectivity,
        /// transparency, refraction, glossiness and emission values, derives specular and the other
        /// factors, and resets every texture transform to identity before building the result.
        /// </summary>
        private Material ParseDecalAppearanceSchema(Document document, Asset asset)
        {
            var diffuseTexture = ParseTexture(document, asset.FindByName("decApp_diffuse"));
            var r0 = asset.FindByName("decApp_reflectivity_at_0deg").ParseDouble();
            var r90 = asset.FindByName("decApp_reflectivity_at_90deg").ParseDouble();

            var opacity = asset.FindByName("decApp_transparency").ParseDouble();
            var refractiveIndex = asset.FindByName("decApp_refraction_index").ParseDouble();
            var roughness = asset.FindByName("decApp_glossiness").ParseDouble();
            var emissionIntensity = asset.FindByName("decApp_self_illum_luminance").ParseDouble() ?? 0d;
            dvec3? emissionColor = null;
            double? temperature = null;
            // The emission color and temperature are read only when luminance is positive; for
            // zero or missing luminance they stay null and the default material is built.
            if (emissionIntensity > 0)
            {
                emissionColor = asset.FindByName("decApp_self_illum_filter_map").ParseColor();
                temperature = asset.FindByName("decApp_self_illum_color_temperature").ParseDouble();
            }

            var bumpTexture = ParseTexture(document, asset.FindByName("decApp_bump_map"));
            var bumpAmount = asset.FindByName("decApp_bump_amount").ParseDouble();

            var maskTexture = ParseTexture(document, asset.FindByName("decApp_cutout_opacity"));

            // Overwrites the transformation that ParseTexture built for each existing texture with
            // the identity matrix, dropping its real-world scale, offset and rotation.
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

            var tint = ParseTint(asset);
            var color = dvec3.Ones;

            // Only the reflectivity values that are present enter the average.
            var reflectivityValues = new List<double>(2); // Might be empty
            if (r0 != null)
            {
                reflectivityValues.Add(r0.Value);
            }

            if (r90 != null)
            {
                reflectivityValues.Add(r90.Value);
            }

            double specular;
            // Specular is the average of the present reflectivity values raised to 0.4. For
            // example, r0 = 0.1 and r90 = 0.9 average to 0.5 and give about 0.758, while a lone r0
            // of 0.2 gives about 0.525. With neither value, 0.5 is used.
            if (reflectivityValues.Count > 0)
            {
                specular = Math.Pow(reflectivityValues.Average(), 0.4);
            }
            else
            {
                specular = 0.5;
            }

            // Glossiness is inverted into the value that is passed on as roughness: a
            // decApp_glossiness of 0.8 gives 0.2, and a missing value gives 1.
            var gloss = 1 - (roughness ?? 0);
            var metallic = 0;
            // decApp_transparency holds a transparency fraction, so its complement is the opacity;
            // a missing value counts as fully opaque.
            var transparency = 1 - (opacity ?? 0);
            var ior = refractiveIndex ?? 1.0;
            // ScaleWithTemperature always returns a value, so the later emissionColor.Value cannot
            // fail even when no emission color was read.
            emissionColor = ScaleWithTemperature(emissionColor, temperature);
            var heightTexture = bumpTexture;
            var height = bumpAmount ?? 0d;
            // Runs after all textures are parsed and before they are placed into settings, so
            // every texture in the result carries the identity transform.
            RemoveFootMeterConversion();
            if (emissionIntensity > 0)
            {
                return new SelfIlluminatedMaterial
                {
                    Albedo = CreateAlbedoSettings(color, diffuseTexture, tint),
                    Reflection = CreateBasicReflectionSettings(gloss, specular),
                    Illumination = CreateIlluminationSettings(emissionColor.Value, emissionIntensity),
                    Height = CreateUnspecifiedHeightSettings(heightTexture, height),
                    Transparency = CreateMaskTrasparencySettings(maskTexture)
                };
            }
            else
            {
                // Here the cutout texture is combined with the opacity: a mask texture with
                // opacity 1 gives a pure mask, and no texture with opacity 1 gives no
                // transparency.
                return new DefaultMaterial
                {
                    Albedo = CreateAlbedoSettings(color, diffuseTexture, tint),
                    Reflection = CreateFullReflectionSettings(gloss, specular, metallic),
                    Height = CreateUnspecifiedHeightSettings(heightTexture, height),
                    Transparency = CreateTransparencySettings(maskTexture, transparency, ior, tint)
                };
            }
        }

        /// <summary>
        /// Handles the generic schema, where most channels can hold either a texture or a plain
        /// value. Diffuse, glossiness, transparency, cutout, bump and emission are each read as a
        /// texture and, where it applies, as a scalar or color. Glossiness and transparency images
        /// are inverted to match the roughness and opacity conventions, and a positive luminance
        /// switches the output to a self-illuminated material.
        /// </summary>
        private Material ParseGenericSchema(Document document, Asset asset)
        {
            var diffuseColor = asset.FindByName("generic_diffuse").ParseColor();
            var diffuseImage = ParseTexture(document, asset.FindByName("generic_diffuse"));
            var diffuseImageFade = asset.FindByName("generic_diffuse_image_fade").ParseDouble();
            var glossinessImage = ParseTexture(document, asset.FindByName("generic_glossiness"));
            double? glossiness = null;
            // The scalar glossiness is read only when no glossiness image is connected; with an
            // image, the roughness computed below becomes 1 and the texture alone drives
            // roughness.
            if (glossinessImage == null)
            {
                glossiness = asset.FindByName("generic_glossiness").ParseDouble();
            }

            var isMetal = asset.FindByName("generic_is_metal").ParseBoolean();
            var specularDirect = asset.FindByName("generic_reflectivity_at_0deg").ParseDouble();
            var specularOblique = asset.FindByName("generic_reflectivity_at_90deg").ParseDouble();

            var codedTransparency = asset.FindByName("generic_transparency").ParseDouble();
            var transparencyImage = ParseTexture(document, asset.FindByName("generic_transparency"));
            var transparencyImageFade =
                asset.FindByName("generic_transparency_image_fade").ParseDouble();
            if (ParseTexture(document, asset.FindByName("generic_refraction_translucency_weight")) == null)
            {
                asset.FindByName("generic_refraction_translucency_weight").ParseDouble();
            }

            var ior = asset.FindByName("generic_refraction_index").ParseDouble();

            var bumpMap = ParseTexture(document, asset.FindByName("generic_bump_map"));
            var bumpAmount = asset.FindByName("generic_bump_amount").ParseDouble();

            var transparencyMask = ParseTexture(document, asset.FindByName("generic_cutout_opacity"));

            var emissionIntensity = asset.FindByName("generic_self_illum_luminance").ParseDouble();
            var emissionColorTexture = ParseTexture(document, asset.FindByName("generic_self_illum_filter_map"));
            // A plain emission color is read only when the filter map has no image; with an image
            // the color stays null and becomes white in ScaleWithTemperature.
            var emissionColor = emissionColorTexture == null
                ? asset.FindByName("generic_self_illum_filter_map").ParseColor()
                : null;
            var temperature = asset.FindByName("generic_self_illum_color_temperature").ParseDouble();

            var tint = ParseTint(asset);
            var albedoColor = diffuseColor ?? dvec3.Ones;
            var emissionColorWithTint = ScaleWithTemperature(emissionColor, temperature);

            // Without its own emission image, the diffuse image stands in, so self-illuminated
            // materials still show their diffuse texture.
            if (emissionColorTexture == null)
            {
                emissionColorTexture = diffuseImage;
            }

            var emissionColorTextureWithTint = emissionColorTexture;
            var roughnessSettings = glossinessImage;
            if (glossinessImage != null)
            {
                // Vray textures map the color (here in the form of luminance) to specularity
                // E.g. a fully white glossiness texture means no specularity and block black 
                // means fully specular.
                // However, Eltador parametrizes the roughness, where a  fully white texture
                // is a fully rough material and a black one is a fully specular (smooth) material,
                // exactly the opposite.
                // Hence, we need to invert the color here in order to get correct results.
                glossinessImage.IsInverted = !glossinessImage.IsInverted;
            }

            // A cutout mask takes precedence over the transparency image; the transparency image
            // is used, and inverted, only when no mask exists.
            var transparencyTexturesTransparencySettings = transparencyMask;
            if (transparencyTexturesTransparencySettings == null)
            {
                transparencyTexturesTransparencySettings = transparencyImage;
                // Unlike Vray, the Revit schema interprets the images as transparency maps and not opacity maps.
                // Clear is black, while fully opaque is white.
                if (transparencyImage != null)
                {
                    transparencyImage.IsInverted = !transparencyImage.IsInverted;
                }
            }

            var diffuseImageFadeOrOne = diffuseImageFade ?? 1.0;
            // A glossiness of 0.7 gives roughness 0.3; a missing glossiness gives 1.
            var roughness = 1 - (glossiness ?? 0);
            // Only an explicit true makes the material metallic; false and missing both give 0.
            var metallic = isMetal == true ? 1 : 0;
            var specular = CalculateSpecular(specularDirect, specularOblique);
            var bumpAmountOrOne = bumpAmount ?? 0d;
            // The schema stores transparency, so this value is the opacity: generic_transparency
            // 0.3 gives 0.7. A missing value gives 1, which CreateTransparencySettings turns into
            // no transparency when there is no texture.
            var transparency = 1 - (codedTransparency ?? 0);

            // True when any transparency is present, either as a value below 1 or as an image or
            // mask.
            var isImageTranparency = transparency < 1 || transparencyTexturesTransparencySettings != null;
            // Computed only for bump amounts of at least 5 on materials without transparency. The
            // exponent is log base 6 of 10, so an amount of 5 gives 1, 6 gives about 2.44, and 10
            // gives 10. A null bump amount fails the comparison and yields null.
            var refractionGlossiness = bumpAmount >= 5.0 && !isImageTranparency
                ? Math.Pow(bumpAmount.Value - 4, Math.Log(10, 6)) // Refraction glossiness is another way to specify IOR
                : (double?) null;

            var ior2 = ior ?? 1.0;

            var emissionIntensityOrZero = emissionIntensity ?? 0d;
            // A null luminance compares as false, so only a positive value selects the
            // self-illuminated branch; zero or missing luminance falls through to the default
            // material.
            if (emissionIntensity > 0.0)
            {
                // This branch uses the emission image, or the diffuse fallback, as albedo,
                // cutout-only transparency, and basic reflection without metallic; the emission
                // color is the temperature-scaled color.
                return new SelfIlluminatedMaterial
                {
                    Albedo = CreateAlbedoSettings(albedoColor, emissionColorTextureWithTint, tint, diffuseImageFadeOrOne),
                    Reflection = CreateBasicReflectionSettings(glossinessImage, roughness, specular),
                    Height = CreateUnspecifiedHeightSettings(bumpMap, bumpAmountOrOne, refractionGlossiness),
                    Transparency = CreateMaskTrasparencySettings(transparencyTexturesTransparencySettings),
                    Illumination = CreateIlluminationSettings(emissionColorWithTint, emissionIntensityOrZero)
                };
            }

            // The default branch uses the diffuse image with its fade, full reflection including
            // the metallic flag, and the full transparency choice of CreateTransparencySettings
            // with the inverted transparency image or the mask.
            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, diffuseImage, tint, diffuseImageFadeOrOne),
                Reflection = CreateFullReflectionSettings(glossinessImage, roughness, specular, metallic),
                Height = CreateUnspecifiedHeightSettings(bumpMap, bumpAmountOrOne, refractionGlossiness),
                Transparency = CreateTransparencySettings(transparencyTexturesTransparencySettings, transparency, ior2, tint)
            };
        }

        /// <summary>
        /// Derives specular from the reflectivity at 0 degrees. A missing value gives 0, both
        /// values exactly 0 give 0.5, and otherwise the direct value is raised to 0.4. For example,
        /// a direct reflectivity of 0.5 gives about 0.758, and a direct value of 0 with a non-zero
        /// oblique value gives 0.
        /// </summary>
        private static double CalculateSpecular(double? directReflectivity, double? obliqueReflectivity)
        {
            if (directReflectivity == null)
                return 0;

            if (obliqueReflectivity is 0.0 && directReflectivity is 0.0)
                return 0.5;

            return Math.Pow(directReflectivity.Value, 0.4);
        }

        #region Glazing

        /// <summary>
        /// Models glazing as a white, fully metallic, zero-roughness surface with alpha
        /// transparency tinted by the transmittance color. A Custom transmittance reads its own
        /// color and texture, while every other choice uses the fixed preset from ColorOf. The
        /// ParseTint tint multiplies both the transparency tint and the albedo.
        /// </summary>
        private Material ParseGlazingSchema(Document document, Asset asset)
        {
            var transmittanceColor =
                asset.FindByName("glazing_transmittance_color").ParseEnum<GlazingTransmittanceColor>() ??
                GlazingTransmittanceColor.Clear; //For version 2017 or later use Clear. For version 2010 to 2016 use Gray.
            dvec3? transmittanceColorMap = null;
            ImageTexture transmittanceTextureMap = null;
            if (transmittanceColor == GlazingTransmittanceColor.Custom)
            {
                transmittanceColorMap = asset.FindByName("glazing_transmittance_map").ParseColor();
                transmittanceTextureMap = ParseTexture(document, asset.FindByName("glazing_transmittance_map"));
            }

            var reflectance = asset.FindByName("glazing_reflectance").ParseDouble();
            var levels = asset.FindByName("glazing_no_levels").ParseInt();

            var tint = ParseTint(asset);
            var albedoColor = dvec3.Ones;
            // For Custom, the map color is used, or white when the map has no color; for every
            // preset choice the next step overwrites this value.
            var transparencyTint = transmittanceColorMap ?? dvec3.Ones;
            if (transmittanceColor != GlazingTransmittanceColor.Custom)
            {
                transparencyTint = ColorOf(transmittanceColor);
            }

            transparencyTint = transparencyTint * tint;


            // Opacity is 0.5 only for a Custom transmittance that has a texture, and 0 otherwise;
            // the alpha settings are created in every case, even at opacity 0.
            var opacity = transmittanceColor == GlazingTransmittanceColor.Custom && transmittanceTextureMap != null ? 0.5 : 0.0;
            var refraction = 1.5;

            var roughness = 0.0;
            // glazing_reflectance becomes the specular value directly, or 0.5 when missing.
            var specular = reflectance ?? 0.5;
            var metallic = 1.0;

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, transmittanceTextureMap, tint),
                Transparency = CreateAlphaTransparencySettings(transparencyTint, opacity, refraction),
                Reflection = CreateFullReflectionSettings(roughness, specular, metallic),
            };
        }

        private static AlphaTransparencySettings CreateAlphaTransparencySettings(dvec3 transparencyTintColor, double opacity, double refraction)
        {
            return new AlphaTransparencySettings
            {
                TintColor = transparencyTintColor,
                Opacity = opacity,
                RefractiveIndex = refraction
            };
        }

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
        /// Returns the fixed RGB transmittance preset for each named color; Custom has no preset
        /// and falls through to white.
        /// </summary>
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
            }

            return dvec3.Ones;
        }

        #endregion

        #region Hardwood

        private enum HardwoodApplication
        {
            Flooring = 0,
            Furniture = 1
        }

        private enum HardwoodReliefPattern
        {
            Off = 0,
            BasedOnWoodGrain = 1,
            Custom = 2
        }

        /// <summary>
        /// Uses the texture from hardwood_color as the albedo image, plus an optional tint color.
        /// With a tint color, the image is blended with it at a fade of 0.5; otherwise the image is
        /// used alone. The finish sets roughness, specular is fixed at 0.4, and the relief pattern
        /// selects a custom height map, a bump map made from the wood color texture, or no height.
        /// </summary>
        private Material ParseHardwoodSchema(Document document, Asset asset)
        {
            var color = ParseTexture(document, asset.FindByName("hardwood_color"));
            var enableTint = asset.FindByName("hardwood_tint_enabled").ParseBoolean();
            dvec3? tintColor = null;
            if (enableTint == true)
            {
                tintColor = asset.FindByName("hardwood_tint_color").ParseColor();
            }

            var finish = asset.FindByName("hardwood_finish").ParseEnum<HardwoodFinish>();
            asset.FindByName("hardwood_application").ParseEnum<HardwoodApplication>(); // Unused
            // A missing relief pattern counts as Off, which reads neither the custom map nor the
            // amount.
            var pattern = asset.FindByName("hardwood_imperfections").ParseEnum<HardwoodReliefPattern>() ??
                          HardwoodReliefPattern.Off;
            ImageTexture bumpTexture = null;
            if (pattern == HardwoodReliefPattern.Custom)
            {
                bumpTexture = ParseTexture(document, asset.FindByName("hardwood_imperfections_shader"));
            }

            double? bumpAmount = null;
            if (pattern != HardwoodReliefPattern.Off)
            {
                bumpAmount = asset.FindByName("hardwood_imperfections_amount").ParseDouble();
            }

            var tint = ParseTint(asset);
            var albedoColor = tintColor ?? dvec3.Ones;
            var roughness = RoughnessOf(finish);
            var specular = 0.4;
            // A fade of 1 makes CreateAlbedoSettings return the texture alone, while 0.5 blends
            // the tint color into it; without any texture, the tint color, or white, becomes a
            // flat albedo.
            var mixFactor = tintColor != null ? 0.5 : 1.0;
            var heightMapScale = bumpAmount ?? 0d;

            HeightSettings heightTexture = null;
            // A Custom pattern with its own texture wins. BasedOnWoodGrain reuses the albedo
            // texture as a bump map, which yields null when there is no albedo texture. A Custom
            // pattern without a texture, and an Off pattern, both leave height null.
            if (bumpTexture != null)
            {
                heightTexture = CreateUnspecifiedHeightSettings(bumpTexture, heightMapScale);
            }
            else if (pattern == HardwoodReliefPattern.BasedOnWoodGrain)
            {
                heightTexture = CreateBumpHeightSettings(color, heightMapScale);
            }

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, color, tint, mixFactor),
                Reflection = CreateFullReflectionSettings(roughness, specular),
                Height = heightTexture,
            };
        }

        /// <summary>
        /// Null in, null out; otherwise wraps the texture and amount without further scaling.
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

        private enum HardwoodFinish
        {
            GlossyVarnish,
            SemiGlossVarnish,
            SatinVarnish,
            Unfinished
        }

        /// <summary>
        /// Glossy varnish 0.1, semi-gloss 0.3, satin 0.6, unfinished 0.99; a missing finish gives
        /// 1.
        /// </summary>
        private static double RoughnessOf(HardwoodFinish? finish)
        {
            if (finish != null)
            {
                switch (finish.Value)
                {
                    case HardwoodFinish.GlossyVarnish:
                        return 0.1;
                    case HardwoodFinish.SemiGlossVarnish:
                        return 0.3;
                    case HardwoodFinish.SatinVarnish:
                        return 0.6;
                    case HardwoodFinish.Unfinished:
                        return 0.99;
                }
            }

            return 1;
        }

        #endregion

        #region Masonry

        private enum MasonryType
        {
            Cmu,
            Masonry
        }

        private enum MasonryFinish
        {
            Glossy,
            Matte,
            Unfinished
        }

        /// <summary>
        /// Color and texture come from masonrycmu_color, a random pattern adds a height map and
        /// amount, roughness follows the application finish, and specular is fixed at 0.4.
        /// </summary>
        private Material ParseMasonrySchema(Document document, Asset asset)
        {
            var type = asset.FindByName("masonrycmu_type")
                .ParseEnum<MasonryType>() ?? MasonryType.Masonry;
            var baseColor = asset.FindByName("masonrycmu_color").ParseColor();
            var colorTexture = ParseTexture(document, asset.FindByName("masonrycmu_color"));
            var finish = asset.FindByName("masonrycmu_application")
                .ParseEnum<MasonryFinish>();

            ImageTexture heightTexture = null;
            double? heightAmount = null;
            // A missing pattern flag counts as false, which skips both the map and its height.
            var hasRandomPattern = asset.FindByName("masonrycmu_pattern").ParseBoolean() ?? false;
            if (hasRandomPattern)
            {
                heightTexture = ParseTexture(document, asset.FindByName("masonrycmu_pattern_map"));
                heightAmount = asset.FindByName("masonrycmu_pattern_height").ParseDouble();
            }

            var tint = ParseTint(asset);
            var albedoColor = baseColor ?? dvec3.Ones;
            var height = heightAmount ?? 0d;

            var roughness = RoughnessOf(finish);
            var specular = 0.4;
            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tint),
                Height = CreateUnspecifiedHeightSettings(heightTexture, height),
                Reflection = CreateFullReflectionSettings(roughness, specular)
            };
        }

        /// <summary>
        /// Glossy 0, matte 0.8, unfinished and missing 1.
        /// </summary>
        private static double RoughnessOf(MasonryFinish? finish)
        {
            if (finish != null)
            {
                switch (finish.Value)
                {
                    case MasonryFinish.Glossy:
                        return 0.0;
                    case MasonryFinish.Matte:
                        return 0.8;
                    case MasonryFinish.Unfinished:
                        return 1.0;
                }
            }

            return 1.0;
        }

        #endregion

        #region Metallic Paint

        private enum MetallicPaintPearl
        {
            Off,
            Chromatic,
            SecondColor
        }

        private enum MetallicPaintTopCoat
        {
            CarPaint,
            Chrome,
            Matte,
            Custom
        }

        private enum MetallicPaintFinish
        {
            Smooth,
            OrangePeel
        }

        /// <summary>
        /// The result depends on the base color and texture, the tint and the top coat. A CarPaint
        /// top coat yields a ClearcoatMaterial with roughness 0.5 and metallic 1; any other top
        /// coat, including a missing one, yields a DefaultMaterial with roughness 0 and metallic
        /// 0.1, both with specular 0.5.
        /// </summary>
        private Material ParseMetallicPaintSchema(Document document, Asset asset)
        {
            var color = asset.FindByName("metallicpaint_base_color").ParseColor();
            var colorTexture = ParseTexture(document, asset.FindByName("metallicpaint_base_color"));
            asset.FindByName("metallicpaint_base_highlightspread").ParseDouble(); // Seems to be unused

            var fleckEnabled = asset.FindByName("metallicpaint_flecks").ParseBoolean();
            if (fleckEnabled.GetValueOrDefault())
            {
                asset.FindByName("metallicpaint_flecks_color").ParseColor(); // Seems to be unused
                asset.FindByName("metallicpaint_flecks_size").ParseDouble(); // Same
            }

            var pearl = asset.FindByName("metallicpaint_pearl").ParseEnum<MetallicPaintPearl>() ?? MetallicPaintPearl.Off;
            if (pearl == MetallicPaintPearl.SecondColor)
            {
                asset.FindByName("metallicpaint_pearl_color").ParseColor(); // Same
                asset.FindByName("metallicpaint_pearl_ior").ParseDouble(); // Same
            }

            if (pearl != MetallicPaintPearl.Off)
            {
                asset.FindByName("metallicpaint_pearl_amount").ParseDouble(); // Same
            }

            var topCoat = asset.FindByName("metallicpaint_topcoat")
                .ParseEnum<MetallicPaintTopCoat>();
            if (topCoat == MetallicPaintTopCoat.Custom)
            {
                asset.FindByName("metallicpaint_topcoat_glossy").ParseDouble(); // Same
                asset.FindByName("metallicpaint_topcoat_falloff").ParseDouble(); // Same
            }

            var finish = asset.FindByName("metallicpaint_finish").ParseEnum<MetallicPaintFinish>();
            if (finish == MetallicPaintFinish.OrangePeel)
            {
                asset.FindByName("metallicpaint_finish_peelamount").ParseDouble(); // Same
            }

            var tint = ParseTint(asset);
            var albedoColor = color ?? dvec3.Ones;

            var isClearCoat = topCoat == MetallicPaintTopCoat.CarPaint;
            var roughness = isClearCoat ? 0.5 : 0.0;
            var metallic = isClearCoat ? 1.0 : 0.1;
            var specular = 0.5;

            // The two branches differ only in material type; their albedo and reflection are built
            // the same way from the values chosen above.
            if (isClearCoat)
            {
                return new ClearcoatMaterial
                {
                    Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tint),
                    Reflection = CreateFullReflectionSettings(roughness, specular, metallic),
                };
            }
            else
            {
                return new DefaultMaterial
                {
                    Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tint),
                    Reflection = CreateFullReflectionSettings(roughness, specular, metallic),
                };
            }
        }

        #endregion

        #region Metal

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

        private enum MetalFinish
        {
            Polished,
            SemiPolished,
            Satin,
            Brushed
        }

        private enum MetalPattern
        {
            Off,
            Knurl,
            DiamondPlate,
            CheckerPlate,
            CustomImage
        }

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
        /// Builds a fully metallic material whose flat albedo comes from the metal type, or from
        /// metal_color for anodized aluminium, multiplied by the tint. The finish sets roughness
        /// for the types that have one, a pattern adds height, and custom perforations supply a
        /// cutout mask.
        /// </summary>
        private Material ParseMetalSchema(Document document, Asset asset)
        {
            var type = asset.FindByName("metal_type").ParseEnum<MetalType>();
            dvec3? metalColor = null;
            // Only anodized aluminium reads a custom color; if that color is missing, the type's
            // preset is used below.
            if (type == MetalType.AnodizedAluminium)
            {
                metalColor = asset.FindByName("metal_color").ParseColor();
            }

            if (type == MetalType.Copper || type == MetalType.Bronze)
            {
                asset.FindByName("metal_patina").ParseDouble(); // Only applicable for copper and bronze
            }

            MetalFinish? finish = null;
            // Anodized aluminium, zinc and a missing type read no finish, so RoughnessOf receives
            // null and returns 0.75.
            if (type == MetalType.Aluminium
                || type == MetalType.Chrome
                || type == MetalType.Copper
                || type == MetalType.Brass
                || type == MetalType.Bronze
                || type == MetalType.StainlessSteel)
            {
                finish = asset.FindByName("metal_finish").ParseEnum<MetalFinish>();
            }

            var pattern = asset.FindByName("metal_pattern").ParseEnum<MetalPattern>() ?? MetalPattern.Off;
            ImageTexture heightTexture = null;
            if (pattern == MetalPattern.CustomImage)
            {
                heightTexture = ParseTexture(document, asset.FindByName("metal_pattern_shader"));
            }

            // Any pattern other than Off reads a height, which may be null and becomes 0 below;
            // only CustomImage has a texture, so the built-in patterns give no height settings.
            var bumpHeight = pattern != MetalPattern.Off
                ? asset.FindByName("metal_pattern_height").ParseDouble()
                : 0.0;
            if (pattern == MetalPattern.Knurl || pattern == MetalPattern.DiamondPlate ||
                pattern == MetalPattern.CheckerPlate)
            {
                asset.FindByName("metal_pattern_scale").ParseDouble(); // Unused
            }

            var perforations = asset.FindByName("metal_perforations").ParseEnum<MetalPerforations>();
            // Comparisons with a null nullable are false, so this range covers only the named
            // perforation shapes from StaggeredCircles through Hexagon.
            if (perforations >= MetalPerforations.StaggeredCircles && perforations <= MetalPerforations.Hexagon)
            {
                asset.FindByName("metal_perforations_size").ParseDouble(); // Unused
                asset.FindByName("metal_perforations_center").ParseDouble(); // Unused
            }

            // Alpha map
            ImageTexture visibilityTexture = null;
            // Only a custom perforation image becomes a cutout mask; the built-in shapes add none.
            if (perforations == MetalPerforations.Custom)
            {
                visibilityTexture = ParseTexture(document, asset.FindByName("metal_perforations_shader"));
            }

            var tint = ParseTint(asset);

            // Color priority: the custom anodized color, then the preset of the type, then white
            // when the type is missing.
            var albedoColor = dvec3.Ones;
            if (metalColor != null)
            {
                albedoColor = metalColor.Value;
            }
            else if (type != null)
            {
                albedoColor = ColorOf(type.Value);
            }

            var roughness = RoughnessOf(finish);
            var specular = 0.5;
            var metallic = 1;
            var texHeight = bumpHeight ?? 0.0;

            // The albedo is always a flat color; no texture from the metal properties feeds into
            // it.
            return new DefaultMaterial
            {
                Albedo = CreateColorAlbedoSettings(albedoColor, tint),
                Reflection = CreateFullReflectionSettings(roughness, specular, metallic),
                Height = CreateUnspecifiedHeightSettings(heightTexture, texHeight),
                Transparency = CreateMaskTrasparencySettings(visibilityTexture)
            };
        }

        /// <summary>
        /// Returns the preset RGB color for each metal; anodized aluminium and any unlisted value
        /// share the light gray 0.957 value.
        /// </summary>
        private static dvec3 ColorOf(MetalType color)
        {
            var dielectricReflective = new dvec3(0.957, 0.957, 0.957);
            switch (color)
            {
                case MetalType.Aluminium:
                    return new dvec3(0.913, 0.921, 0.925);
                case MetalType.AnodizedAluminium:
                    return dielectricReflective;
                case MetalType.Chrome:
                    return new dvec3(0.550, 0.550, 0.550);
                case MetalType.Copper:
                    return new dvec3(0.955, 0.637, 0.538);
                case MetalType.Brass:
                    return new dvec3(0.860, 0.860, 0.500);
                case MetalType.Bronze:
                    return new dvec3(0.720, 0.600, 0.520);
                case MetalType.StainlessSteel:
                    return new dvec3(0.900, 0.900, 0.900);
                case MetalType.Zinc:
                    return new dvec3(0.647, 0.678, 0.694);
                default:
                    return dielectricReflective;
            }
        }

        /// <summary>
        /// Polished 0, semi-polished 0.2, satin 0.5, brushed 0.8; a missing finish gives 0.75.
        /// </summary>
        private static double RoughnessOf(MetalFinish? finish)
        {
            if (finish != null)
            {
                switch (finish.Value)
                {
                    case MetalFinish.Polished:
                        return 0.0;
                    case MetalFinish.SemiPolished:
                        return 0.2;
                    case MetalFinish.Satin:
                        return 0.5;
                    case MetalFinish.Brushed:
                        return 0.8;
                }
            }

            return 0.75;
        }

        #endregion

        #region Mirror

        /// <summary>
        /// Treats a mirror as a flat, perfectly smooth, fully metallic surface whose color is the
        /// mirror tint color, white when missing, times the common tint.
        /// </summary>
        private Material ParseMirrorSchema(Document document, Asset asset)
        {
            // The mirror does not account for the texture
            var tintColor = asset.FindByName("mirror_tintcolor").ParseColor();
            // Edge behavior does not exist anymore
            var tint = ParseTint(asset);

            var albedoColor = tintColor ?? dvec3.Ones;
            const double roughness = 0.0;
            const double specular = 0.5;
            const int metallic = 1;
            return new DefaultMaterial
            {
                Albedo = CreateColorAlbedoSettings(albedoColor, tint),
                Reflection = CreateFullReflectionSettings(roughness, specular, metallic),
            };
        }

        #endregion

        #region Plastic Vinyl

        private enum PlasticVinylType
        {
            PlasticSolid = 0,
            PlasticTransparent = 1,
            Vinyl = 2
        }

        private enum PlasticVinylFinish
        {
            Polished,
            Glossy,
            Matte
        }

        /// <summary>
        /// Color and texture come from plasticvinyl_color. The type decides opacity and specular,
        /// the finish decides roughness, and an enabled pattern map takes precedence over an
        /// enabled bump map for height. Only the transparent plastic type produces transparency,
        /// with an index of refraction of 1.5 and the tint as its color.
        /// </summary>
        private Material ParsePlasticVinylSchema(Document document, Asset asset)
        {
            var type = asset.FindByName("plasticvinyl_type").ParseEnum<PlasticVinylType>();
            var color = asset.FindByName("plasticvinyl_color").ParseColor();
            var colorTexture = ParseTexture(document, asset.FindByName("plasticvinyl_color"));
            var finish = asset.FindByName("plasticvinyl_application").ParseEnum<PlasticVinylFinish>();

            ImageTexture bumpTexture = null;
            double? bumpAmount = null;
            if (asset.FindByName("plasticvinyl_bump").ParseBoolean() ?? false)
            {
                bumpTexture = ParseTexture(document, asset.FindByName("plasticvinyl_bump_map"));
                bumpAmount = asset.FindByName("plasticvinyl_bump_amount").ParseDouble();
            }

            ImageTexture patternTexture = null;
            double? patternAmount = null;
            if (asset.FindByName("plasticvinyl_pattern").ParseBoolean() ?? false)
            {
                patternTexture = ParseTexture(document, asset.FindByName("plasticvinyl_pattern_map"));
                patternAmount = asset.FindByName("plasticvinyl_pattern_amount").ParseDouble();
            }

            var tint = ParseTint(asset);
            var albedoColor = color ?? dvec3.Ones;

            var opacity = OpacityOf(type);
            var ior = 1.5;
            var roughness = RoughnessOf(finish);
            var specular = SpecularityOf(type);

            // With both a pattern and a bump map, the pattern texture and its amount are used and
            // the bump values are ignored.
            var heightTexture = patternTexture ?? bumpTexture;
            var height = patternTexture != null
                ? patternAmount ?? 0d
                : bumpAmount ?? 0d;

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tint),
                Transparency = CreateTransparencySettings(opacity, ior, tint),
                Reflection = CreateFullReflectionSettings(roughness, specular),
                //Unsupported => UV Transform
                Height = CreateUnspecifiedHeightSettings(heightTexture, height)
            };
        }

        /// <summary>
        /// Polished 0.1, glossy 0.7, matte and missing 0.9.
        /// </summary>
        private static double RoughnessOf(PlasticVinylFinish? finish)
        {
            if (finish != null)
            {
                switch (finish.Value)
                {
                    case PlasticVinylFinish.Polished:
                        return 0.1;
                    case PlasticVinylFinish.Glossy:
                        return 0.7;
                    case PlasticVinylFinish.Matte:
                        return 0.9;
                }
            }

            return 0.9;
        }

        /// <summary>
        /// Only transparent plastic is see-through, at opacity 0.15; every other case is fully
        /// opaque, which CreateTransparencySettings turns into null.
        /// </summary>
        private static double OpacityOf(PlasticVinylType? type)
        {
            if (type != null)
            {
                switch (type.Value)
                {
                    case PlasticVinylType.PlasticSolid:
                        return 1.0;
                    case PlasticVinylType.PlasticTransparent:
                        return 0.15;
                    case PlasticVinylType.Vinyl:
                        return 1.0;
                }
            }

            return 1.0;
        }

        /// <summary>
        /// Both plastic types use 0.5 and vinyl uses 0.1; a missing type is treated like vinyl.
        /// </summary>
        private static double SpecularityOf(PlasticVinylType? type)
        {
            if (type != null)
            {
                switch (type.Value)
                {
                    case PlasticVinylType.PlasticSolid:
                    case PlasticVinylType.PlasticTransparent:
                        return 0.5;
                    case PlasticVinylType.Vinyl:
                        return 0.1;
                }
            }

            return 0.1;
        }

        #endregion

        #region Prism

        /// <summary>
        /// For each channel the texture is tried first, and the plain value is read only when there
        /// is none. Roughness comes from the transmission roughness or the surface roughness, and
        /// specular from the luma of the f0 color. The transparency is frosted glass, alpha or
        /// texture-based depending on the cutout texture and the roughness values, always with
        /// opacity 0 and index of refraction 1.5.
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
            double? roughness = null;
            if (roughnessTexture == null)
            {
                roughness = asset.FindByName("surface_roughness").ParseDouble();
            }

            dvec3? transparencyColor = null;
            if (ParseTexture(document, asset.FindByName("glazing_transmission_color")) == null)
            {
                transparencyColor = asset.FindByName("glazing_transmission_color").ParseColor();
            }

            var transparencyRoughnessTexture = ParseTexture(document, asset.FindByName("glazing_transmission_roughness"));
            double? transparencyRoughness = null;
            if (transparencyRoughnessTexture == null)
            {
                transparencyRoughness = asset.FindByName("glazing_transmission_roughness").ParseDouble();
            }

            var f0Texture = ParseTexture(document, asset.FindByName("glazing_f0"));
            dvec3? f0 = null;
            if (f0Texture == null)
            {
                f0 = asset.FindByName("glazing_f0").ParseColor();
            }

            var normalTexture = asset.FindByName("surface_normal");
            var cutoutTexture = ParseTexture(document, asset.FindByName("surface_cutout"));

            var tint = ParseTint(asset);
            var baseColor = albedoColor ?? dvec3.Ones;
            var albedoColorTexture = dvec3.Ones;
            // 1e-05 => overrides the roughness texture, that is commonly set to black (zero roughness)
            var reflectanceRoughness = transparencyRoughnessTexture ?? roughnessTexture;
            // A transmission roughness above 1e-5 overrides the surface value, so 0.3 gives 0.3. A
            // value of 0, or a missing one, falls back to the surface roughness, or to 1 when that
            // is missing too; a null transmission roughness compares as false.
            var reflectanceRoughnessValue = transparencyRoughness > 0.00001
                ? transparencyRoughness.Value
                : roughness ?? 1.0;
            var reflectanceFresnel = 0.5;
            // The luma of the f0 color becomes the specular value; with an f0 texture, or no
            // color, it stays 0.5.
            if (f0Texture == null && f0.HasValue)
            {
                reflectanceFresnel = ColorUtils.ToLuma(f0.Value);
            }
            // The surface normal property goes through ParseHeightSettings, so a connected normal
            // or bump bitmap becomes the height settings directly.
            var heightSettings = ParseHeightSettings(document, normalTexture);
            var ior = 1.5;

            var transparencyColorOrOne = transparencyColor ?? dvec3.Ones;
            // Frosted glass is chosen when a transmission roughness texture exists, or when
            // neither roughness texture exists and the transmission roughness is above 1e-5. The
            // flag only matters when there is no cutout texture.
            var materialHasTransparency = transparencyRoughnessTexture != null
                                          || (reflectanceRoughness == null && transparencyRoughness > 0.00001);
            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(baseColor, albedoTexture, albedoColorTexture),
                Reflection = CreateFullReflectionSettings(reflectanceRoughness, reflectanceRoughnessValue, reflectanceFresnel),
                Height = heightSettings,
                //Unsupported => UV Transform
                Transparency = CreateTransparencySettings(cutoutTexture, 0, ior, transparencyColorOrOne, materialHasTransparency)
            };
        }

        /// <summary>
        /// Combines the bottom diffuse layer and the top surface into one material. The
        /// layered_fraction weight darkens the diffuse part, roughness multiplies the layered and
        /// surface values, specular mixes the luma of the bottom f0 color with layered_f0, and the
        /// top normal map takes precedence over the layered one.
        /// </summary>
        private Material ParsePrismLayeredSchema(Document document, Asset asset)
        {
            var diffuseTexture = ParseTexture(document, asset.FindByName("layered_diffuse"));
            dvec3? diffuseColor = null;
            if (diffuseTexture == null)
            {
                diffuseColor = asset.FindByName("layered_diffuse").ParseColor();
            }

            var bottomFresnelColor = ParseTexture(document, asset.FindByName("layered_bottom_f0"));
            dvec3? bottomFresnelColorMap = null;
            if (bottomFresnelColor == null)
            {
                bottomFresnelColorMap = asset.FindByName("layered_bottom_f0").ParseColor();
            }

            var roughnessTexture = ParseTexture(document, asset.FindByName("layered_roughness"));
            double? roughness = null;
            if (roughnessTexture == null)
            {
                roughness = asset.FindByName("layered_roughness").ParseDouble();
            }

            var bottomWeightTexture = ParseTexture(document, asset.FindByName("layered_fraction"));
            double? bottomWeight = null;
            if (bottomWeightTexture == null)
            {
                bottomWeight = asset.FindByName("layered_fraction").ParseDouble();
            }

            var normalSettings = ParseHeightSettings(document, asset.FindByName("layered_normal"));

            ImageTexture bottomReflectanceTexture = ParseTexture(document, asset.FindByName("layered_f0"));
            double? bottomReflectance = null;
            if (bottomReflectanceTexture == null)
            {
                bottomReflectance = asset.FindByName("layered_f0").ParseDouble();
            }

            var topRoughnessTexture = ParseTexture(document, asset.FindByName("surface_roughness"));
            double? topRoughness = null;
            if (topRoughnessTexture == null)
            {
                topRoughness = asset.FindByName("surface_roughness").ParseDouble();
            }

            var topNormalSettings = ParseHeightSettings(document, asset.FindByName("surface_normal"));

            var cutoutTexture = ParseTexture(document, asset.FindByName("surface_cutout"));

            dvec3 albedo = diffuseColor ?? dvec3.Ones;
            var albedoTexture = diffuseTexture;
            dvec3 tint = dvec3.Ones;
            double oldTransmission = 1.0;
            // A weight of 0.25 scales a plain diffuse color of 0.8 to 0.6. With a texture, the
            // color becomes black and the fade becomes 0.75, so CreateAlbedoSettings blends the
            // image with black at that fade. A missing or zero weight leaves the albedo untouched.
            if (bottomWeight != null && bottomWeight != 0.0)
            {
                if (albedoTexture != null)
                {
                    // Require the texture mapping to become black,
                    // as there is no color factor we could use
                    oldTransmission = 1 - bottomWeight.Value;
                    albedo = dvec3.Zero;
                }
                else
                {
                    albedo *= 1 - bottomWeight.Value;
                }
            }

            // When the surface has no roughness image, the layered roughness image is used
            // instead.
            if (topRoughnessTexture == null)
            {
                topRoughnessTexture = roughnessTexture;
            }

            var topRoughnessTextureSettings = topRoughnessTexture;
            // Missing scalars count as 1, so layered 0.5 and surface 0.4 give 0.2; a roughness
            // that comes from a texture contributes 1 here.
            var topRoughnessValue = (roughness ?? 1.0) * (topRoughness ?? 1.0);
            double topReflectance;
            // Example: a bottom f0 color with luma 0.6 and a layered_f0 of 0.2 average to 0.4. A
            // texture on layered_bottom_f0 leaves the color null, so layered_f0 alone, or 0.5, is
            // used.
            if (bottomFresnelColorMap != null)
            {
                topReflectance = ColorUtils.ToLuma(bottomFresnelColorMap.Value);
                if (bottomReflectance != null)
                {
                    topReflectance = (topReflectance + bottomReflectance.Value) / 2.0;
                }
            }
            else
            {
                topReflectance = bottomReflectance ?? 0.5;
            }

            var topIor = 0.75;
            // The surface normal map wins over the layered normal map; either one may be null.
            var heightSettings = topNormalSettings ?? normalSettings;

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedo, albedoTexture, tint, oldTransmission),
                Reflection = CreateFullReflectionSettings(topRoughnessTextureSettings, topRoughnessValue, topReflectance, topIor),
                Height = heightSettings,
                Transparency = CreateMaskTrasparencySettings(cutoutTexture),
            };
        }

        /// <summary>
        /// Uses the metal f0 color or texture as the albedo, the surface roughness texture or value
        /// for roughness, the surface normal for height, and the cutout as a mask.
        /// </summary>
        private Material ParsePrismMetalSchema(Document document, Asset asset)
        {
            var fresnelColorTexture = ParseTexture(document, asset.FindByName("metal_f0"));
            dvec3? fresnelColor = null;
            if (fresnelColorTexture == null)
            {
                fresnelColor = asset.FindByName("metal_f0").ParseColor();
            }

            var roughnessTexture = ParseTexture(document, asset.FindByName("surface_roughness"));
            double? roughness = null;
            if (roughnessTexture == null)
            {
                roughness = asset.FindByName("surface_roughness").ParseDouble();
            }

            var normalSettings = ParseHeightSettings(document, asset.FindByName("surface_normal"));
            var cutoutSettings = ParseTexture(document, asset.FindByName("surface_cutout"));

            var albedoColor = fresnelColor ?? dvec3.Ones;
            // A fade of 1 means a connected f0 texture is used alone; without one, the f0 color
            // becomes a flat albedo.
            double albedoTexture = 1.0;
            dvec3 tint = dvec3.Ones;
            var roughnessFracture = roughness ?? 1.0;
            var ior = 0.5;
            var opacity = 1;
            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, fresnelColorTexture, tint, albedoTexture),
                Reflection = CreateFullReflectionSettings(roughnessTexture, roughnessFracture, ior, opacity),
                Height = normalSettings,
                Transparency = CreateMaskTrasparencySettings(cutoutSettings)
            };
        }

        /// <summary>
        /// Builds an opaque material from albedo, f0, surface roughness, normal, cutout and
        /// optional emission. When opaque_emission is true it returns a self-illuminated material
        /// whose albedo prefers the emission modifier texture; otherwise it returns a default
        /// material.
        /// </summary>
        private Material ParsePrismOpaqueSchema(Document document, Asset asset)
        {
            var albedo = ParseTexture(document, asset.FindByName("opaque_albedo"));
            dvec3? albedoMap = null;
            if (albedo == null)
            {
                albedoMap = asset.FindByName("opaque_albedo").ParseColor();
            }

            var fresnelColor = ParseTexture(document, asset.FindByName("opaque_f0"));
            double? fresnelColorMap = null;
            if (fresnelColor == null)
            {
                fresnelColorMap = asset.FindByName("opaque_f0").ParseDouble();
            }

            var roughnessTexture = ParseTexture(document, asset.FindByName("surface_roughness"));
            double? roughness = null;
            if (roughnessTexture == null)
            {
                roughness = asset.FindByName("surface_roughness").ParseDouble();
            }

            var hasTranslucency = asset.FindByName("opaque_translucency").ParseBoolean() ?? false;
            if (hasTranslucency)
            {
                asset.FindByName("opaque_mfp").ParseDistance(); // Unsupported => Translucency
                asset.FindByName("opaque_mfp_modifier").ParseColor(); // Unsupported => Translucency
            }

            double? emissionLuminance = null;
            ImageTexture emissionTexture = null;
            dvec3? emissionTintColor = null;
            bool hasEmission = asset.FindByName("opaque_emission").ParseBoolean() ?? false;
            if (hasEmission)
            {
                emissionLuminance = asset.FindByName("opaque_luminance").ParseDouble();
                emissionTexture = ParseTexture(document, asset.FindByName("opaque_luminance_modifier"));

                if (emissionTexture == null)
                {
                    emissionTintColor = asset.FindByName("opaque_luminance_modifier").ParseColor();
                }
            }

            var normalSettings = ParseHeightSettings(document, asset.FindByName("surface_normal"));

            var cutoutSettings = ParseTexture(document, asset.FindByName("surface_cutout"));

            var albedoColor = albedoMap ?? dvec3.Ones;
            var albedoTexture = emissionTexture ?? albedo;
            // With an f0 texture, specular is 0.5. Otherwise the scalar f0 is divided by 0.08, so
            // 0.04 gives 0.5 and 0.08 gives 1, and values above 0.08 give more than 1; a missing
            // scalar gives 0.5.
            var reflectance = fresnelColor != null
                ? 0.5
                : fresnelColorMap / 0.08f ?? 0.5; // Vray fresnel color is white at 0.08
            var roughnessfactor = roughness ?? 1.0;
            // An emissive material with no luminance uses a strength of 5000, and a missing
            // modifier color gives white emission.
            var emittingStrength = emissionLuminance ?? 5000;
            var emissionColor = emissionTintColor ?? dvec3.Ones;
            if (hasEmission)
            {
                return new SelfIlluminatedMaterial
                {
                    Albedo = CreateAlbedoSettings(albedoColor, albedoTexture, dvec3.Ones),
                    Reflection = CreateBasicReflectionSettings(roughnessTexture, roughnessfactor, reflectance),
                    Height = normalSettings,
                    Transparency = CreateMaskTrasparencySettings(cutoutSettings),
                    Illumination = CreateIlluminationSettings(emissionColor, emittingStrength)
                };
            }
            else
            {
                return new DefaultMaterial
                {
                    Albedo = CreateAlbedoSettings(albedoColor, albedoTexture, dvec3.Ones),
                    Reflection = CreateFullReflectionSettings(roughnessTexture, roughnessfactor, reflectance),
                    Height = normalSettings,
                    Transparency = CreateMaskTrasparencySettings(cutoutSettings),
                };
            }
        }

        /// <summary>
        /// Models the transparent schema as a flat color, derived from the absorption color and
        /// distance, that also tints the transparency. It uses a fixed opacity of 0.2, specular
        /// 0.5, and the schema's index of refraction or 1.
        /// </summary>
        private Material ParsePrismTransparentSchema(Document document, Asset asset)
        {
            var absorptionColor = asset.FindByName("transparent_color").ParseColor();
            var absorptionDistance = asset.FindByName("transparent_distance").ParseDistance();
            var ior = asset.FindByName("transparent_ior").ParseDouble();
            var roughnessTexture = ParseTexture(document, asset.FindByName("surface_roughness"));
            double? roughness = null;
            if (roughnessTexture == null)
            {
                roughness = asset.FindByName("surface_roughness").ParseDouble();
            }

            var normalSettings = ParseHeightSettings(document, asset.FindByName("surface_normal"));
            var cutoutSettings = ParseTexture(document, asset.FindByName("surface_cutout"));

            // Without an absorption color the material is white and its transparency untinted;
            // without a distance, the color is adapted at distance 1, which leaves it almost
            // unchanged.
            var albedoColorWithTransparency = absorptionColor.HasValue
                ? AdaptColorToAbsorptionDistance(absorptionColor.Value, absorptionDistance ?? 1.0)
                : dvec3.Ones;
            dvec3 color = albedoColorWithTransparency;
            var opacity = 0.2;
            var roughnessFactor = 0.5;
            var roughnessValue = roughness ?? 1.0;
            var indexOfRefractionValue = ior ?? 1.0;
            return new DefaultMaterial
            {
                Albedo = CreateColorAlbedoSettings(color),
                Reflection = CreateFullReflectionSettings(roughnessTexture, roughnessValue, roughnessFactor),
                Height = normalSettings,
                Transparency = CreateTransparencySettings(cutoutSettings, opacity, indexOfRefractionValue, albedoColorWithTransparency)
            };
        }

        /// <summary>
        /// Adds 0.0001 to each channel, raises it to the power 1 / distance and clamps the result
        /// to [0, 1], so a longer distance brightens the color. With a channel of 0.5, distance 2
        /// gives about 0.707 and distance 0.5 gives about 0.25.
        /// </summary>
        private dvec3 AdaptColorToAbsorptionDistance(dvec3 color, double absorptionDistance)
        {
            double AdaptToAbsorptionDistance(double v)
            {
                var cameraDistance = 1.0;
                var b = Math.Pow(v + 0.0001, cameraDistance / absorptionDistance);
                return Math.Min(1.0, Math.Max(0.0, b));
            }

            return new dvec3(AdaptToAbsorptionDistance(color.r), AdaptToAbsorptionDistance(color.g),
                AdaptToAbsorptionDistance(color.b));
        }

        #endregion

        #region Solid Glass

        private enum SolidGlassReliefPattern
        {
            Off = 0,
            Rippled = 1,
            Wavy = 2,
            Custom = 3
        }

        /// <summary>
        /// Builds frosted glass whose tint is the transmittance preset or custom color multiplied
        /// by the tint, with opacity 0 and the schema's index of refraction or 1.
        /// solidglass_glossiness is passed unchanged as roughness, reflectance becomes specular,
        /// and only a Custom relief pattern supplies a height texture.
        /// </summary>
        private Material ParseSolidGlassSchema(Document document, Asset asset)
        {
            var transmittanceColor =
                asset.FindByName("solidglass_transmittance").ParseEnum<GlazingTransmittanceColor>() ??
                GlazingTransmittanceColor.Clear; // For 2017 => Clear, 2016 => Gray
            dvec3? customTransmittanceColor = null;
            if (transmittanceColor == GlazingTransmittanceColor.Custom)
            {
                customTransmittanceColor =
                    asset.FindByName("solidglass_transmittance_custom_color").ParseColor();
            }

            var reflectance = asset.FindByName("solidglass_reflectance").ParseDouble();
            var ior = asset.FindByName("solidglass_refr_ior").ParseDouble();
            var gloss = asset.FindByName("solidglass_glossiness").ParseDouble();

            var relief = asset.FindByName("solidglass_bump_enable").ParseEnum<SolidGlassReliefPattern>() ?? 
                         SolidGlassReliefPattern.Off;
            ImageTexture heightTexture = null;
            if (relief == SolidGlassReliefPattern.Custom)
            {
                heightTexture = ParseTexture(document, asset.FindByName("solidglass_bump_map"));
            }

            double? height = null;
            // Rippled and Wavy read an amount but have no texture, so
            // CreateUnspecifiedHeightSettings returns null for them.
            if (relief != SolidGlassReliefPattern.Off)
            {
                height = asset.FindByName("solidglass_bump_amount").ParseDouble();
            }

            var tint = ParseTint(asset);

            var albedoColor = dvec3.Ones;
            dvec3 transparencyTint;
            if (transmittanceColor == GlazingTransmittanceColor.Custom)
            {
                transparencyTint =  customTransmittanceColor ?? dvec3.Ones;
            }
            else
            {
                transparencyTint = ColorOf(transmittanceColor);
            }

            transparencyTint *= tint;
            // A missing glossiness gives roughness 1 and a missing reflectance gives specular 0.5.
            var roughness = gloss ?? 1;
            var specular = reflectance ?? 0.5;
            var opacity = 0; // Seems to be taken from the IOR, that is 1.52 by default
            var indexOfRefraction = ior ?? 1.0;
            const int metallic = 1;

            return new DefaultMaterial
            {
                Albedo = CreateColorAlbedoSettings(albedoColor),
                Transparency = new FrostedGlassTransparencySettings
                {
                    TintColor = transparencyTint, 
                    Opacity = opacity, 
                    RefractiveIndex = indexOfRefraction
                },
                Reflection = CreateFullReflectionSettings(roughness, specular, metallic),
                Height = CreateUnspecifiedHeightSettings(heightTexture, height ?? 0.0),
            };
        }

        #endregion

        #region Stone

        private enum StoneFinish
        {
            Polished,
            Glossy,
            Matte,
            Unfinished
        }

        private enum StoneBumpType
        {
            Off,
            PolishedGranite,
            StoneWall,
            GlossyMarble,
            Custom
        }

        /// <summary>
        /// The albedo is the stone_color texture over white, times the tint. Roughness comes from
        /// the application finish, with specular 0.4, and the height uses a random pattern map
        /// before a custom bump map, each with its own amount.
        /// </summary>
        private Material ParseStoneSchema(Document document, Asset asset)
        {
            var colorTexture = ParseTexture(document, asset.FindByName("stone_color"));
            StoneFinish? finish = asset.FindByName("stone_application").ParseEnum<StoneFinish>(); 
            var type = asset.FindByName("stone_bump").ParseEnum<StoneBumpType>() ?? StoneBumpType.Off;
            ImageTexture bumpTexture = null;
            if (type == StoneBumpType.Custom)
            {
                bumpTexture = ParseTexture(document, asset.FindByName("stone_bump_map"));
            }

            double? bumpAmount = null;
            if (type != StoneBumpType.Off)
            {
                bumpAmount = asset.FindByName("stone_bump_amount").ParseDouble();
            }

            var hasRandomPattern = asset.FindByName("stone_pattern").ParseBoolean() ?? false;
            ImageTexture patternTexture = null;
            double? patternAmount = null;
            if (hasRandomPattern)
            {
                patternTexture = ParseTexture(document, asset.FindByName("stone_pattern_map"));
                patternAmount = asset.FindByName("stone_pattern_amount").ParseDouble();
            }


            var tint = ParseTint(asset);
            var albedoColor = dvec3.Ones;

            var roughness = RoughnessOf(finish);
            var specular = 0.4;

            // Same precedence as the ceramic and plastic parsers: a pattern texture replaces the
            // bump texture, and the height follows the chosen texture.
            var heightTexture = patternTexture ?? bumpTexture;
            var height = patternTexture != null 
                ? patternAmount ?? 0d
                : bumpAmount ?? 0d;

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tint),
                Reflection = CreateFullReflectionSettings(roughness, specular),
                Height = CreateUnspecifiedHeightSettings(heightTexture, height)
            };
        }

        /// <summary>
        /// Polished 0, glossy 0.3, matte 0.8, unfinished and missing 1.
        /// </summary>
        private static double RoughnessOf(StoneFinish? finish)
        {
            if (finish != null)
            {
                switch (finish.Value)
                {
                    case StoneFinish.Polished:
                        return 0.0;
                    case StoneFinish.Glossy:
                        return 0.3f;
                    case StoneFinish.Matte:
                        return 0.8f;
                    case StoneFinish.Unfinished:
                        return 1.0;
                }
            }

            return 1.0;
        }

        #endregion

        #region Wall Paint

        private enum WallPaintApplication
        {
            Roller,
            Brush,
            Spray
        }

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
        /// Produces a flat albedo from wallpaint_color, white when missing, times the tint, with a
        /// fixed roughness of 0.7 and specular 0.5 whatever the finish or application.
        /// </summary>
        private Material ParseWallPaintSchema(Document document, Asset asset)
        {
            var color = asset.FindByName("wallpaint_color").ParseColor();
            var roughness = asset.FindByName("wallpaint_finish").ParseEnum<WallPaintFinish>();
            var application =
                asset.FindByName("wallpaint_application").ParseEnum<WallPaintApplication>(); // Unused

            var tint = ParseTint(asset);
            var albedoColor = color ?? dvec3.Ones;
            const double roughnessValue = 0.70;
            const double specular = 0.5;
            return new DefaultMaterial
            {
                Albedo = CreateColorAlbedoSettings(albedoColor, tint),
                Reflection = CreateFullReflectionSettings(roughnessValue, specular),
            };
        }

        #endregion

        #region Water
        
        private enum WaterType
        {
            SwimmingPool,
            GenericReflectingPool,
            GenericStreamRiver,
            GenericPondLake,
            GenericSeaOcean
        }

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
        /// Produces a WaterMaterial. The water type chooses the preset wave height, wave scale and
        /// caustics intensity, and whether a tint-color enum and a bump amount are read. The color
        /// comes from a custom color, a preset or white; the common tint then replaces it for pool
        /// types or multiplies it for natural waters, and a bump amount overrides the wave height
        /// and caustics.
        /// </summary>
        private Material ParseWaterSchema(Document document, Asset asset)
        {
            // A missing type is treated as a reflecting pool, which reads neither a color enum nor
            // a bump amount.
            var type = asset.FindByName("water_type").ParseEnum<WaterType>() ?? WaterType.GenericReflectingPool;

            WaterColor? color = null;
            dvec3? customColor = null;
            if (type != WaterType.SwimmingPool && type != WaterType.GenericReflectingPool)
            {
                color = asset.FindByName("water_tint_enable").ParseEnum<WaterColor>();
                if (color == WaterColor.Custom)
                {
                    customColor = asset.FindByName("water_tint_color").ParseColor();
                }
            }

            double? bumpAmount = null;
            if (type != WaterType.GenericReflectingPool)
            {
                bumpAmount = asset.FindByName("water_bump_amount").ParseDouble();
            }

            // The tint is read here rather than through ParseTint, so an absent tint stays null
            // and can be told apart from a white one below.
            var tint = asset.FindByName("common_Tint_toggle").ParseBoolean();
            dvec3? tintColor = null;
            if (tint == true)
            {
                tintColor = asset.FindByName("common_Tint_color").ParseColor();
            }

            double waveHeight;
            double waveScale;
            double causticsIntensity;
            switch (type)
            {
                case WaterType.GenericStreamRiver:
                {
                    var material = MaterialKeywordConstants.RiverMaterial;
                    waveHeight = material.WaveHeight;
                    waveScale = material.WaveScale;
                    causticsIntensity = material.CausticsIntensity;
                    break;
                }
                // The reflecting pool has fixed small waves, with 0.1 height and scale, but
                // borrows the generic water caustics.
                case WaterType.GenericReflectingPool:
                    waveHeight = 0.1;
                    waveScale = 0.1;
                    causticsIntensity = MaterialKeywordConstants.WaterMaterial.CausticsIntensity;
                    break;
                case WaterType.GenericPondLake:
                case WaterType.GenericSeaOcean:
                {
                    var material = MaterialKeywordConstants.OceanMaterial;
                    waveHeight = material.WaveHeight;
                    waveScale = material.WaveScale;
                    causticsIntensity = material.CausticsIntensity;
                    break;
                }
                // Swimming pools reach this branch and use the generic water presets.
                default:
                {
                    var material = MaterialKeywordConstants.WaterMaterial;
                    waveHeight = material.WaveHeight;
                    waveScale = material.WaveScale;
                    causticsIntensity = material.CausticsIntensity;
                    break;
                }
            }


            // Priority: the custom color, then the enum preset, then the reflecting pool preset,
            // which is white.
            dvec3 waterColor;
            if (customColor != null)
            {
                waterColor = customColor.Value;
            }
            else if (color != null)
            {
                waterColor = ColorOf(color.Value);
            }
            else
            {
                waterColor = ColorOf(WaterColor.GenericReflectingPool);
            }

            if (tintColor != null)
            {
                // For pool types the tint replaces the base color; for the others it multiplies
                // it, so the river preset (0.8, 1, 0.95) with tint (1, 0.5, 1) gives (0.8, 0.5,
                // 0.95).
                if (type == WaterType.SwimmingPool || type == WaterType.GenericReflectingPool)
                {
                    waterColor = tintColor.Value;
                }
                else
                {
                    waterColor *= tintColor.Value;
                }
            }

            // A bump amount of 2.5 gives a wave height of 0.5 and caustics of about 0.15 + 0.8 *
            // 0.5 = 0.55; the wave scale keeps its preset value.
            if (bumpAmount != null)
            {
                waveHeight = bumpAmount.Value / 5.0; // Wave height is between zero and 5 in Vray
                causticsIntensity = 0.15f + 0.8f * waveHeight;
            }

            var waterMaterial = new WaterMaterial
            {
                CausticsIntensity = causticsIntensity,
                WaterColor = waterColor,
                WaveHeight = waveHeight,
                WaveScale = waveScale
            };

            return waterMaterial;
        }

        /// <summary>
        /// Returns a fixed base color for each water color; stream/river and pond/lake share one
        /// preset, and Custom falls through to white.
        /// </summary>
        private static dvec3 ColorOf(WaterColor color)
        {
            switch (color)
            {
                case WaterColor.Tropical:
                    return new dvec3(0.900, 1.000, 0.980);
                case WaterColor.AlgaeGreen:
                    return new dvec3(0.750, 1.000, 0.820);
                case WaterColor.MurkyBrown:
                    return new dvec3(1.000, 0.590, 0.270);
                case WaterColor.GenericReflectingPool:
                    return new dvec3(1.000, 1.000, 1.000);
                case WaterColor.GenericStreamRiver:
                    return new dvec3(0.800, 1.000, 0.950);
                case WaterColor.GenericPondLake:
                    return new dvec3(0.800, 1.000, 0.950);
                case WaterColor.GenericSeaOcean:
                    return new dvec3(0.810, 1.000, 0.920);
            }

            return dvec3.Ones;
        }

        #endregion

        #endregion
    }
}
