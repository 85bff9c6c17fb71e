/*
 * Turns Revit appearance assets, graphics settings and decal assets into the exporter's own
 * material objects. The constructor registers one parse method per Revit appearance schema, each
 * paired with a property name that signals that schema. ParseAppearance gets the asset for a
 * material, and ParseSchema picks the parser from BaseSchema, from UIDefinition, or from the first
 * detecting property present. The chosen parser reads the asset's properties and builds albedo,
 * reflection, height, transparency and illumination settings through the shared Create helpers,
 * with bitmaps coming from ParseTexture or ParseHeightSettings. After parsing, a video texture can
 * replace the albedo texture, texture transformations are updated, and DefaultMaterial results get
 * a keyword-based naming pass; ParseDecals separately walks a chain of decal assets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.Utility;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Materials;
using Eltador.Materials.Textures;
using Eltador.Revit.Plugin.Materials.Colors;
using Eltador.Revit.Plugin.Materials.Textures;
using Eltador.Revit.Plugin.RenderingSync;
using Eltador.UnitConversion;
using GlmSharp;
using Calculator = Eltador.Materials.Calculator;
using DefaultMaterial = Eltador.Cad.Materials.DefaultMaterial;
using Material = Eltador.Cad.Materials.Material;

namespace Eltador.Revit.Plugin.Materials
{
    /// <summary>
    /// Provides methods to parse Revit <see cref="Autodesk.Revit.DB.Material"/>s.
    /// </summary>
    public class MaterialParser
    {
        /// <summary>
        /// Resolves a bitmap name from an asset, searched relative to the document's path name,
        /// into the file path stored in every ImageTexture this class builds.
        /// </summary>
        private readonly IFileLocator _fileLocator;
        /// <summary>
        /// Handed to every distance parse so unit problems can be reported, and used for the
        /// warning that ParseSchema writes when no schema parser matches an asset.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Asked once per appearance, after schema parsing; when it yields a video texture, that
        /// texture replaces the albedo texture of the material kinds listed in
        /// PostProcessAppearance.
        /// </summary>
        private readonly VideoTextureExtractor _videoTextureExtractor;
        /// <summary>
        /// Created by the constructor and run on every material that the inner ParseAppearance
        /// produces, after the video texture step, so texture transformations set here are adjusted
        /// last.
        /// </summary>
        private readonly TextureTransformationPostProcessor _textureTransformationPostProcessor;
        /// <summary>
        /// Maps a schema name such as GenericSchema to its parse method and its detecting property;
        /// filled once in the constructor, then only read by GetSchema and ParseSchema.
        /// </summary>
        private readonly Dictionary<string, SchemaDescription> _schemas;
        /// <summary>
        /// Supplies the appearance asset for a material and an optional render node; a null asset
        /// makes the public ParseAppearance return null before any schema work.
        /// </summary>
        private readonly AssetFinder _assetFinder;

        #region Private Types

        /// <summary>
        /// Shared signature of all per-schema parse methods, so each can be stored in _schemas and
        /// called through ParseSchema without the caller knowing which schema it handles.
        /// </summary>
        private delegate Material ParseSchemaAction(Document document, Asset asset);

        /// <summary>
        /// Pairs a schema's parse method with the name of a property whose presence counts as
        /// evidence of that schema when neither BaseSchema nor UIDefinition settles the question.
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
        /// Values representing the bumpmap_Type property of bump map assets.
        /// </summary>
        private enum BumpMapType
        {
            /// <summary>
            /// Bump is zero, which is also what a missing bumpmap_Type becomes through
            /// GetValueOrDefault in ParseHeightSettings, so a bitmap without a type is treated as a
            /// bump map.
            /// </summary>
            Bump = 0,
            Normal = 1
        }

        /// <summary>
        /// Values representing the ceramic_application property of the CeramicSchema.
        /// </summary>
        private enum CeramicApplication
        {
            HighGlossGlazed = 0,
            Satin = 1,
            Matte = 2,
        }

        /// <summary>
        /// Values representing the ceramic_bump property of the CeramicSchema.
        /// </summary>
        private enum CeramicBump
        {
            /// <summary>
            /// Off is zero, so a missing ceramic_bump becomes Off through GetValueOrDefault and
            /// neither the custom bump map nor the bump amount is read.
            /// </summary>
            Off = 0,
            Wavy = 1,
            Custom = 2,
        }

        /// <summary>
        /// Values representing the ceramic_type property of the CeramicSchema.
        /// </summary>
        private enum CeramicType
        {
            Ceramic = 0,
            Porcelain = 1,
        }

        /// <summary>
        /// Values representing the concrete_finish property of the ConcreteSchema.
        /// </summary>
        private enum ConcreteFinish
        {
            BroomStraight = 0,
            BroomCurved = 1,
            Smooth = 2,
            Polished = 3,
            StampedCustom = 4,
        }

        /// <summary>
        /// Values representing the concrete_sealant property of the ConcreteSchema.
        /// </summary>
        private enum ConcreteSealant
        {
            None = 0,
            Epoxy = 1,
            Acrylic = 2,
        }

        /// <summary>
        /// Values representing the concrete_brightmode property of the ConcreteSchema.
        /// </summary>
        private enum ConcreteWeathering
        {
            Off = 0,
            Automatic = 1,
            CustomImage = 2
        }

        /// <summary>
        /// Values representing the transparency color enum of the GlazingSchema, PrismGlazingSchema and SolidGlassSchema.
        /// </summary>
        private enum GlazingTransmittanceColor
        {
            /// <summary>
            /// Clear is zero, so a missing transmittance value in the glazing and solid glass
            /// parsers becomes clear glass through GetValueOrDefault and gets the Clear RGB preset.
            /// </summary>
            Clear = 0,
            Green = 1,
            Gray = 2,
            Blue = 3,
            BlueGreen = 4,
            Bronze = 5,
            /// <summary>
            /// Custom has no entry in ColorOf(GlazingTransmittanceColor); the parsers read an
            /// explicit color for it instead, and ColorOf answers white if it is ever asked.
            /// </summary>
            Custom = 6,
        }

        /// <summary>
        /// Values representing the hardwood_application property of the HardwoodSchema
        /// </summary>
        private enum HardwoodApplication
        {
            Flooring = 0,
            Furniture = 1,
        }

        /// <summary>
        /// Values representing the hardwood_finish property of the HardwoodSchema
        /// </summary>
        private enum HardwoodFinish
        {
            GlossyVarnish = 0,
            SemiGlossVarnish = 1,
            SatinVarnish = 2,
            Unfinished = 3,
        }

        /// <summary>
        /// Values representing the hardwood_imperfections property of the HardwoodSchema
        /// </summary>
        private enum HardwoodReliefPattern
        {
            /// <summary>
            /// Off is zero, so a missing hardwood_imperfections value leaves the hardwood material
            /// without relief: no bitmap and no amount are read.
            /// </summary>
            Off = 0,
            BasedOnWoodGrain = 1,
            Custom = 2,
        }

        /// <summary>
        /// Values representing the masonrycmu_application property of the MasonryCMUSchema
        /// </summary>
        private enum MasonryFinish
        {
            Glossy = 0,
            Matte = 1,
            Unfinished = 2,
        }

        /// <summary>
        /// Values representing the masonrycmu_type property of the MasonryCMUSchema
        /// </summary>
        private enum MasonryType
        {
            Cmu = 0,
            Masonry = 1,
        }

        /// <summary>
        /// Values representing the metal_finish property of the MetalSchema
        /// </summary>
        private enum MetalFinish
        {
            Polished = 0,
            SemiPolished = 1,
            Satin = 2,
            Brushed = 3
        }

        /// <summary>
        /// Values representing the metal_pattern property of the MetalSchema
        /// </summary>
        private enum MetalPattern
        {
            Off = 0,
            Knurl = 1,
            DiamondPlate = 2,
            CheckerPlate = 3,
            CustomImage = 4,
        }

        /// <summary>
        /// Values representing the metal_perforations property of the MetalSchema
        /// </summary>
        private enum MetalPerforations
        {
            /// <summary>
            /// The numeric order matters: ParseMetalSchema picks out the built-in shapes with a
            /// range check from StaggeredCircles to Hexagon, so a member added inside that span
            /// joins the range.
            /// </summary>
            Off = 0,
            StaggeredCircles = 1,
            StraightCircles = 2,
            Squares = 3,
            Grecian = 4,
            Cloverleaf = 5,
            Hexagon = 6,
            Custom = 7
        }

        /// <summary>
        /// Values representing the metal_type property of the MetalSchema
        /// </summary>
        private enum MetalType
        {
            Aluminium = 0,
            AnodizedAluminium = 1,
            Chrome = 2,
            Copper = 3,
            Brass = 4,
            Bronze = 5,
            StainlessSteel = 6,
            Zinc = 7
        }

        /// <summary>
        /// Values representing the metallicpaint_finish property of the MetallicPaintSchema.
        /// </summary>
        private enum MetallicPaintFinish
        {
            Smooth = 0,
            OrangePeel = 1
        }

        /// <summary>
        /// Values representing the metallicpaint_pearl property of the MetallicPaintSchema.
        /// </summary>
        private enum MetallicPaintPearl
        {
            /// <summary>
            /// Off is zero, so a missing metallicpaint_pearl value becomes Off through
            /// GetValueOrDefault and no pearl properties are read.
            /// </summary>
            Off = 0,
            Chromatic = 1,
            SecondColor = 2
        }

        /// <summary>
        /// Values representing the metallicpaint_topcoat property of the MetallicPaintSchema.
        /// </summary>
        private enum MetallicPaintTopCoat
        {
            CarPaint = 0,
            Chrome = 1,
            Matte = 2,
            Custom = 3
        }

        /// <summary>
        /// Values representing the plasticvinyl_application property of the PlasticVinylSchema.
        /// </summary>
        private enum PlasticVinylFinish
        {
            Polished = 0,
            Glossy = 1,
            Matte = 2,
        }

        /// <summary>
        /// Values representing the plasticvinyl_type property of the PlasticVinylSchema.
        /// </summary>
        private enum PlasticVinylType
        {
            PlasticSolid = 0,
            PlasticTransparent = 1,
            Vinyl = 2,
        }

        /// <summary>
        /// Values representing the stone_bump property of the StoneSchema.
        /// </summary>
        private enum StoneBumpType
        {
            Off = 0,
            PolishedGranite = 1,
            StoneWall = 2,
            GlossyMarble = 3,
            Custom = 4,
        }

        /// <summary>
        /// Values representing the stone_application property of the StoneSchema.
        /// </summary>
        private enum StoneFinish
        {
            Polished = 0,
            Glossy = 1,
            Matte = 2,
            Unfinished = 3,
        }

        /// <summary>
        /// Values representing the wallpaint_application property of the WallPaintSchema.
        /// </summary>
        private enum WallPaintApplication
        {
            Roller = 0,
            Brush = 1,
            Spray = 2,
        }

        /// <summary>
        /// Values representing the wallpaint_finish property of the WallPaintSchema.
        /// </summary>
        private enum WallPaintFinish
        {
            FlatMatte = 0,
            Eggshell = 1,
            Platinum = 2,
            Pearl = 3,
            SemiGloss = 4,
            Gloss = 5
        }

        /// <summary>
        /// Values representing the solidglass_bump_enable property of the SolidGlassSchema.
        /// </summary>
        private enum SolidGlassReliefPattern
        {
            /// <summary>
            /// Off is zero, so a missing solidglass_bump_enable value becomes Off and the solid
            /// glass parser reads neither the relief bitmap nor the relief amount.
            /// </summary>
            Off = 0,
            Rippled = 1,
            Wavy = 2,
            Custom = 3
        }

        /// <summary>
        /// Values representing the water_tint_enable property of the WaterSchema.
        /// </summary>
        private enum WaterColor
        {
            Tropical = 0,
            AlgaeGreen = 1,
            MurkyBrown = 2,
            /// <summary>
            /// ParseWaterSchema uses this color whenever no color enum was read, which covers the
            /// two pool types and any asset without water_tint_enable.
            /// </summary>
            GenericReflectingPool = 3,
            GenericStreamRiver = 4,
            GenericPondLake = 5,
            GenericSeaOcean = 6,
            Custom = 7
        }

        /// <summary>
        /// Values representing  the water_type property of the WaterSchema.
        /// </summary>
        private enum WaterType
        {
            SwimmingPool = 0,
            /// <summary>
            /// A missing water_type becomes GenericReflectingPool, not the zero value SwimmingPool,
            /// because ParseWaterSchema falls back with ?? instead of GetValueOrDefault.
            /// </summary>
            GenericReflectingPool = 1,
            GenericStreamRiver = 2,
            GenericPondLake = 3,
            GenericSeaOcean = 4
        }
        #endregion

        #region Parsing of CeramicSchema

        /// <summary>
        /// Builds a DefaultMaterial from a ceramic asset: albedo from ceramic_color as plain color
        /// and/or bitmap times the common tint, a fixed specular of 0.5 with roughness chosen by
        /// the glaze finish, and height from either the pattern map or the bump map.
        /// </summary>
        private Material ParseCeramicSchema(Document document, Asset asset)
        {
            CeramicType? type = asset.FindByName("ceramic_type").ParseEnum<CeramicType>();
            dvec3? colorValue = asset.FindByName("ceramic_color").ParseColor();
            ImageTexture colorTexture = ParseTexture(document, asset.FindByName("ceramic_color"));
            CeramicApplication? application = asset.FindByName("ceramic_application").ParseEnum<CeramicApplication>();
            double? bumpHeightValue = null;
            ImageTexture bumpHeightTexture = null;
            CeramicBump bumpType = asset.FindByName("ceramic_bump").ParseEnum<CeramicBump>().GetValueOrDefault();
            // Only Custom supplies a bitmap; Wavy reads just the amount, and since
            // CreateUnspecifiedHeightSettings needs a texture, a Wavy bump gives no height
            // settings unless a pattern map exists.
            if (bumpType == CeramicBump.Custom)
            {
                bumpHeightTexture = ParseTexture(document, asset.FindByName("ceramic_bump_map"));
            }

            if (bumpType != CeramicBump.Off)
            {
                bumpHeightValue = asset.FindByName("ceramic_bump_amount").ParseDouble();
            }

            // The flag is nullable; only an explicit true reads the pattern map and its amount,
            // while false or missing skips both.
            bool? isPattern = asset.FindByName("ceramic_pattern").ParseBoolean();
            double? patternHeight = null;
            ImageTexture patternMask = null;
            if (isPattern == true)
            {
                patternMask = ParseTexture(document, asset.FindByName("ceramic_pattern_map"));
                patternHeight = asset.FindByName("ceramic_pattern_amount").ParseDouble();
            }

            dvec3 tintColor = ParseTint(asset);

            // A missing ceramic color becomes white, so the albedo reduces to the bitmap and the
            // tint alone.
            dvec3 albedoColor = colorValue ?? dvec3.Ones;
            ImageTexture heightTexture;
            double heightValue;
            // A pattern map wins over the bump map: when both exist only the pattern texture and
            // pattern amount reach the height settings, and a missing amount becomes 0.
            if (patternMask != null)
            {
                heightTexture = patternMask;
                heightValue = patternHeight ?? 0;
            }
            else
            {
                heightTexture = bumpHeightTexture;
                heightValue = bumpHeightValue ?? 0;
            }

            double roughness = RoughnessOf(application);
            double specular = 0.5;

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specular),
                Height = CreateUnspecifiedHeightSettings(heightTexture, heightValue)
            };
        }

        /// <summary>
        /// Maps the glaze finish to a roughness: HighGlossGlazed 0.1, Satin 0.4, Matte 0.7. A
        /// missing finish, or a value outside the three cases, falls through to 0.2.
        /// </summary>
        private static double RoughnessOf(CeramicApplication? finish)
        {
            if (finish.HasValue)
            {
                switch (finish.Value)
                {
                    case CeramicApplication.HighGlossGlazed: return 0.1;
                    case CeramicApplication.Satin: return 0.4;
                    case CeramicApplication.Matte: return 0.7;
                }
            }

            return 0.2;
        }
        #endregion
        #region Parsing of ConcreteSchema

        /// <summary>
        /// Builds a DefaultMaterial from a concrete asset, with roughness taken from the sealant
        /// rather than the finish and a fixed specular of 0.4; albedo is the concrete color and
        /// bitmap times the common tint.
        /// </summary>
        private Material ParseConcreteSchema(Document document, Asset asset)
        {
            dvec3? albedoValue = asset.FindByName("concrete_color").ParseColor();
            ImageTexture albedoTexture = ParseTexture(document, asset.FindByName("concrete_color"));
            ConcreteSealant? sealant = asset.FindByName("concrete_sealant").ParseEnum<ConcreteSealant>();
            ConcreteFinish? finish = asset.FindByName("concrete_finish").ParseEnum<ConcreteFinish>();
            ImageTexture bumpTexture = null;
            double? bumpHeight = null;
            // Broom, smooth and polished finishes give no height at all, because only
            // StampedCustom reads a bump bitmap and its amount.
            if (finish == ConcreteFinish.StampedCustom)
            {
                bumpTexture = ParseTexture(document, asset.FindByName("concrete_bump_map"));
                bumpHeight = asset.FindByName("concrete_bump_amount").ParseDouble();
            }

            ConcreteWeathering? weathering = asset.FindByName("concrete_brightmode").ParseEnum<ConcreteWeathering>();
            if (weathering == ConcreteWeathering.CustomImage)
            {
                ParseTexture(document, asset.FindByName("concrete_bm_map"));
            }

            dvec3 tintColor = ParseTint(asset);

            // A missing concrete color becomes white and a missing bump amount 0, which only
            // matters when a stamped bitmap exists.
            dvec3 albedoColor = albedoValue ?? dvec3.Ones;
            double heightValue = bumpHeight ?? 0;

            double roughness = RoughnessOf(sealant);
            double specular = 0.4;

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, albedoTexture, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specular),
                Height = CreateUnspecifiedHeightSettings(bumpTexture, heightValue)
            };
        }

        /// <summary>
        /// Maps the sealant to a roughness: None 0.95, Epoxy 0.9, Acrylic 0.8; a missing sealant or
        /// any other value also gives 0.8.
        /// </summary>
        private static double RoughnessOf(ConcreteSealant? finish)
        {
            if (finish.HasValue)
            {
                switch (finish.Value)
                {
                    case ConcreteSealant.None: return 0.95;
                    case ConcreteSealant.Epoxy: return 0.9;
                    case ConcreteSealant.Acrylic: return 0.8;
                }
            }

            return 0.8;
        }
        #endregion

        #region Parsing of GenericSchema

        /// <summary>
        /// Builds a material from the generic schema, which holds the classic appearance
        /// properties: diffuse color and bitmap, glossiness, metal flag, reflectivity at 0 and 90
        /// degrees, transparency, cutout, refraction index, self-illumination and bump. A positive
        /// luminance yields a SelfIlluminatedMaterial; any other case a DefaultMaterial.
        /// </summary>
        private Material ParseGenericSchema(Document document, Asset asset)
        {
            dvec3? albedoValue = asset.FindByName("generic_diffuse").ParseColor();
            ImageTexture albedoTexture = ParseTexture(document, asset.FindByName("generic_diffuse"));
            double? colorImageFade = asset.FindByName("generic_diffuse_image_fade").ParseDouble();
            ImageTexture roughnessTexture = ParseTexture(document, asset.FindByName("generic_glossiness"));
            double? roughness = null;
            // When glossiness is driven by a bitmap the scalar is not read, so roughnessValue
            // later falls back to 1 - 0 = 1 and the texture alone carries the roughness.
            if (roughnessTexture == null)
            {
                roughness = asset.FindByName("generic_glossiness").ParseDouble();
            }

            bool? isMetal = asset.FindByName("generic_is_metal").ParseBoolean();
            double? specularValue = asset.FindByName("generic_reflectivity_at_0deg").ParseDouble();
            double? oblique = asset.FindByName("generic_reflectivity_at_90deg").ParseDouble();
            double? transparencyValue = asset.FindByName("generic_transparency").ParseDouble();
            ImageTexture transparencyTexture = ParseTexture(document, asset.FindByName("generic_transparency"));
            asset.FindByName("generic_transparency_image_fade").ParseDouble();
            if (ParseTexture(document, asset.FindByName("generic_refraction_translucency_weight")) == null)
            {
                asset.FindByName("generic_refraction_translucency_weight").ParseDouble();
            }

            double? ior = asset.FindByName("generic_refraction_index").ParseDouble();
            ImageTexture textureMask = ParseTexture(document, asset.FindByName("generic_cutout_opacity"));
            double? illuminationValue = asset.FindByName("generic_self_illum_luminance").ParseDouble();
            ImageTexture filterMapTexture = ParseTexture(document, asset.FindByName("generic_self_illum_filter_map"));
            dvec3? filterMapValue = null;
            // The filter color is read only when the filter is not a bitmap; otherwise it stays
            // null and ScaleWithTemperature starts from white.
            if (filterMapTexture == null)
            {
                filterMapValue = asset.FindByName("generic_self_illum_filter_map").ParseColor();
            }

            double? illuminationTemperature = asset.FindByName("generic_self_illum_color_temperature").ParseDouble();
            ImageTexture bumpMap = ParseTexture(document, asset.FindByName("generic_bump_map"));
            double? bumpAmount = asset.FindByName("generic_bump_amount").ParseDouble();
            dvec3 tintColor = ParseTint(asset);

            dvec3 albedoColor = albedoValue ?? dvec3.Ones;

            // The illumination color is the filter color, white when absent, multiplied per
            // channel by the color for the stored temperature when one exists.
            dvec3 illuminationColor = ScaleWithTemperature(filterMapValue, illuminationTemperature);
            // Without a filter bitmap the diffuse bitmap stands in, so the self-illuminated result
            // still shows the diffuse image as its albedo.
            if (filterMapTexture == null)
            {
                filterMapTexture = albedoTexture;
            }

            ImageTexture illuminationFilterTexture = filterMapTexture;
            // The glossiness texture is reused, not copied, as the roughness texture; toggling
            // IsInverted on that same instance turns glossiness into roughness. ParseTexture
            // builds a new ImageTexture per call, so no other slot sees the toggle.
            ImageTexture metallicTexture = roughnessTexture;
            if (metallicTexture != null)
            {
                metallicTexture.IsInverted = !metallicTexture.IsInverted;
            }

            ImageTexture transparencyMaskTexture = null;
            // A cutout bitmap takes priority as the mask; otherwise the transparency bitmap is
            // used after its inversion flag is flipped, so the mask slot receives the inverse of
            // that image.
            if (textureMask != null)
            {
                transparencyMaskTexture = textureMask;
            }
            else if (transparencyTexture != null)
            {
                transparencyTexture.IsInverted = !transparencyTexture.IsInverted;
                transparencyMaskTexture = transparencyTexture;
            }

            double albedoImageFade = colorImageFade ?? 1;
            // Glossiness 0.8 gives roughness 0.2; a missing glossiness gives roughness 1.
            double roughnessValue = 1 - (roughness ?? 0);
            double metallicValue = ((isMetal ?? false) ? 1 : 0);
            double specular = CalculateSpecular(specularValue, oblique);
            double bumpHeight = bumpAmount ?? 0;
            // Transparency 0.3 gives opacity 0.7; a missing transparency gives opacity 1, which
            // later lets the alpha helper return null.
            double transparencyAmount = 1 - (transparencyValue ?? 0);
            // A material counts as hollow when it is partly transparent or has any mask; hollow
            // materials never get the displacement upgrade below.
            bool isHollow = transparencyAmount < 1 || transparencyMaskTexture != null;

            double? upgradedBumpToDisplacement = null;
            // Bump amounts of 5 and above on solid materials also get a displacement height of
            // (bump - 4) raised to log base 6 of 10, about 1.285: 5 gives 1, 7 gives about 4.1,
            // and 10 gives exactly 6 to that power, which is 10.
            if (bumpHeight >= 5 && !isHollow)
            {
                upgradedBumpToDisplacement = Math.Pow(bumpHeight - 4, Math.Log(10, 6));
            }

            // The fallback of 1 keeps refraction non-null, which the .Value read in the
            // DefaultMaterial branch relies on.
            double? refraction = ior ?? 1;
            double selfIlluminationStrength = illuminationValue ?? 0;

            // A null luminance compares as false, so only a positive value selects this branch; it
            // takes albedo from the filter bitmap or diffuse fallback and uses basic reflection
            // and a mask-only transparency.
            if (illuminationValue > 0)
            {
                return new SelfIlluminatedMaterial
                {
                    Albedo = CreateAlbedoSettings(albedoColor, illuminationFilterTexture, tintColor, albedoImageFade),
                    Reflection = CreateBasicReflectionSettings(metallicTexture, roughnessValue, specular),
                    Height = CreateUnspecifiedHeightSettings(bumpMap, bumpHeight, upgradedBumpToDisplacement),
                    Transparency = CreateMaskTrasparencySettings(transparencyMaskTexture),
                    Illumination = CreateIlluminationSettings(illuminationColor, selfIlluminationStrength)
                };
            }

            // The default result uses the diffuse bitmap, metallic 1 or 0 from generic_is_metal,
            // and CreateTransparencySettings: a cutout with no transparency gives a mask,
            // transparency 0.4 without bitmaps gives alpha with opacity 0.6, and no transparency
            // at all gives null.
            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, albedoTexture, tintColor, albedoImageFade),
                Reflection = CreateFullReflectionSettings(metallicTexture, roughnessValue, specular, metallicValue),
                Height = CreateUnspecifiedHeightSettings(bumpMap, bumpHeight, upgradedBumpToDisplacement),
                Transparency = CreateTransparencySettings(transparencyMaskTexture, transparencyAmount, refraction.Value, tintColor)
            };
        }

        /// <summary>
        /// Derives a single specular value from the reflectivity at 0 degrees, with the
        /// reflectivity at 90 degrees only deciding the case where both are zero.
        /// </summary>
        private static double CalculateSpecular(double? directReflectivity, double? obliqueReflectivity)
        {
            if (!directReflectivity.HasValue)
            {
                // Without a direct reflectivity there is no specular at all, whatever the oblique
                // value is.
                return 0;
            }

            if (obliqueReflectivity.HasValue)
            {
                // Both reflectivities at exactly zero give the middle value 0.5 rather than 0.
                if (obliqueReflectivity.Value == 0 && directReflectivity.Value == 0)
                {
                    return 0.5;
                }
            }

            // Otherwise the direct value is raised to the power 0.4: 0.5 gives about 0.758, 1
            // stays 1, and 0 gives 0 when the oblique value is missing or non-zero.
            return Math.Pow(directReflectivity.Value, 0.4);
        }
        #endregion

        #region Parsing of GlazingSchema

        /// <summary>
        /// Builds a GlassMaterial from a glazing asset: white albedo, tinted and textured by the
        /// transmittance bitmap when the color is Custom, alpha transparency tinted by the preset
        /// or custom transmittance color with refractive index 1.5, and zero roughness with the
        /// reflectance as specular.
        /// </summary>
        private Material ParseGlazingSchema(Document document, Asset asset)
        {
            GlazingTransmittanceColor transparencyColor = asset.FindByName("glazing_transmittance_color").ParseEnum<GlazingTransmittanceColor>().GetValueOrDefault();
            dvec3? transparencyColorValue = null;
            ImageTexture transparencyColorTexture = null;
            if (transparencyColor == GlazingTransmittanceColor.Custom)
            {
                transparencyColorValue = asset.FindByName("glazing_transmittance_map").ParseColor();
                transparencyColorTexture = ParseTexture(document, asset.FindByName("glazing_transmittance_map"));
            }

            double? reflection = asset.FindByName("glazing_reflectance").ParseDouble();
            asset.FindByName("glazing_no_levels").ParseInt();
            dvec3 tintColor = ParseTint(asset);

            dvec3 albedoColor = dvec3.Ones;

            dvec3 transparencyColor_mod = transparencyColorValue ?? dvec3.Ones;
            // Presets replace the color with a fixed RGB from ColorOf; only Custom keeps the read
            // color, and a Custom without a plain color value stays white.
            if (transparencyColor != GlazingTransmittanceColor.Custom)
            {
                transparencyColor_mod = ColorOf(transparencyColor);
            }

            // The common tint multiplies per channel, e.g. Green (0.676, 0.797, 0.737) with a tint
            // of (1, 0.5, 1) becomes (0.676, 0.3985, 0.737).
            transparencyColor_mod *= tintColor;

            double transparencyIor = 1.5;
            // Opacity is 0.5 only for a Custom color backed by a bitmap; every other case gives
            // opacity 0.
            double transparencyAmount = transparencyColor == GlazingTransmittanceColor.Custom && transparencyColorTexture != null ? 0.5 : 0;
            double roughnesSpecular = 0;
            double reflectionSpecular = reflection ?? 0.5;

            // The three-argument call with a color first resolves to the
            // CreateAlphaTransparencySettings(dvec3, double, double) overload, which always
            // returns an object, unlike the overload that returns null at opacity 1.
            return new GlassMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, transparencyColorTexture, tintColor),
                Transparency = CreateAlphaTransparencySettings(transparencyColor_mod, transparencyAmount, transparencyIor),
                Reflection = CreateBasicReflectionSettings(roughnesSpecular, reflectionSpecular)
            };
        }

        /// <summary>
        /// Wraps the three values without any check, so even an opacity of exactly 1 yields
        /// settings here.
        /// </summary>
        private static AlphaTransparencySettings CreateAlphaTransparencySettings(dvec3 transparencyTintColor, double opacity, double refraction)
        {
            return new AlphaTransparencySettings
            {
                TintColor = transparencyTintColor,
                Opacity = opacity,
                RefractiveIndex = refraction
            };
        }

        /// <summary>
        /// Returns fixed RGB presets for the built-in glass colors; Custom and any undefined value
        /// fall to the default branch and give white, a neutral tint.
        /// </summary>
        private static dvec3 ColorOf(GlazingTransmittanceColor color)
        {
            switch (color)
            {
                case GlazingTransmittanceColor.Clear: return new dvec3(0.858, 0.893, 0.879);
                case GlazingTransmittanceColor.Green: return new dvec3(0.676, 0.797, 0.737);
                case GlazingTransmittanceColor.Gray: return new dvec3(0.451, 0.449, 0.472);
                case GlazingTransmittanceColor.Blue: return new dvec3(0.367, 0.514, 0.651);
                case GlazingTransmittanceColor.BlueGreen: return new dvec3(0.654, 0.788, 0.772);
                case GlazingTransmittanceColor.Bronze: return new dvec3(0.583, 0.516, 0.467);
                default: return dvec3.Ones;
            }
        }
        #endregion

        #region Parsing of HardwoodSchema

        /// <summary>
        /// Builds a DefaultMaterial from a hardwood asset. The wood bitmap supplies the albedo
        /// texture; an enabled tint color becomes the albedo color, blended with the bitmap at fade
        /// 0.5. Roughness follows the finish, specular is 0.4, and relief comes from a custom
        /// bitmap or from the wood bitmap used as a bump map.
        /// </summary>
        private Material ParseHardwoodSchema(Document document, Asset asset)
        {
            ImageTexture albedoTexture = ParseTexture(document, asset.FindByName("hardwood_color"));
            bool? hasTint = asset.FindByName("hardwood_tint_enabled").ParseBoolean();
            dvec3? tintColorValue = null;
            // Only an explicit true reads the hardwood tint color; false or missing leaves it
            // null.
            if (hasTint == true)
            {
                tintColorValue = asset.FindByName("hardwood_tint_color").ParseColor();
            }

            HardwoodFinish? finish = asset.FindByName("hardwood_finish").ParseEnum<HardwoodFinish>();
            HardwoodApplication? _ = asset.FindByName("hardwood_application").ParseEnum<HardwoodApplication>();
            HardwoodReliefPattern relief = asset.FindByName("hardwood_imperfections").ParseEnum<HardwoodReliefPattern>().GetValueOrDefault();
            ImageTexture reliefTexture = null;
            if (relief == HardwoodReliefPattern.Custom)
            {
                reliefTexture = ParseTexture(document, asset.FindByName("hardwood_imperfections_shader"));
            }

            double? reliefHeight = null;
            // Any relief other than Off reads an amount; a missing amount becomes 0 further down.
            if (relief != HardwoodReliefPattern.Off)
            {
                reliefHeight = asset.FindByName("hardwood_imperfections_amount").ParseDouble();
            }

            dvec3 tintColor = ParseTint(asset);

            // Without an enabled tint color the albedo color is white and the fade stays 1, so
            // CreateAlbedoSettings gives a plain texture albedo when a bitmap exists.
            dvec3 albedoColor = tintColorValue ?? dvec3.Ones;

            double roughness = RoughnessOf(finish);
            double specular = 0.4;
            double albedoImageFade = tintColorValue != null
                                         ? 0.5
                                         : 1;

            double reliefHeightValue = reliefHeight ?? 0;

            HeightSettings heightSettings = null;
            // A custom relief bitmap takes priority; BasedOnWoodGrain reuses the albedo
            // ImageTexture instance as the bump texture; Off, or Custom without a bitmap, leaves
            // Height null.
            if (reliefTexture != null)
            {
                heightSettings = CreateUnspecifiedHeightSettings(reliefTexture, reliefHeightValue);
            }
            else if (relief == HardwoodReliefPattern.BasedOnWoodGrain)
            {
                heightSettings = CreateBumpHeightSettings(albedoTexture, reliefHeightValue);
            }

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, albedoTexture, tintColor, albedoImageFade),
                Reflection = CreateFullReflectionSettings(roughness, specular),
                Height = heightSettings
            };
        }

        /// <summary>
        /// Returns null rather than empty settings when no bump texture exists, matching the other
        /// height helpers, so BasedOnWoodGrain without a wood bitmap gives no height.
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
        /// Maps the varnish to a roughness: GlossyVarnish 0.1, SemiGlossVarnish 0.3, SatinVarnish
        /// 0.6, Unfinished 0.99; a missing or undefined finish gives 1.
        /// </summary>
        private static double RoughnessOf(HardwoodFinish? finish)
        {
            if (finish.HasValue)
            {
                switch (finish.Value)
                {
                    case HardwoodFinish.GlossyVarnish: return 0.1;
                    case HardwoodFinish.SemiGlossVarnish: return 0.3;
                    case HardwoodFinish.SatinVarnish: return 0.6;
                    case HardwoodFinish.Unfinished: return 0.99;
                }
            }

            return 1;
        }
        #endregion

        #region Parsing of MasonryCMUSchema

        /// <summary>
        /// Builds a DefaultMaterial from a masonry or CMU asset: color and bitmap for albedo times
        /// the tint, roughness from the finish, specular 0.4, and height from the pattern map when
        /// the pattern flag is true.
        /// </summary>
        private Material ParseMasonrySchema(Document document, Asset asset)
        {
            asset.FindByName("masonrycmu_type").ParseEnum<MasonryType>();
            dvec3? colorValue = asset.FindByName("masonrycmu_color").ParseColor();
            ImageTexture colorTexture = ParseTexture(document, asset.FindByName("masonrycmu_color"));
            MasonryFinish? finish = asset.FindByName("masonrycmu_application").ParseEnum<MasonryFinish>();
            bool? isPattern = asset.FindByName("masonrycmu_pattern").ParseBoolean();
            ImageTexture patternTexture = null;
            double? patternHeight = null;
            if (isPattern == true)
            {
                patternTexture = ParseTexture(document, asset.FindByName("masonrycmu_pattern_map"));
                patternHeight = asset.FindByName("masonrycmu_pattern_height").ParseDouble();
            }

            dvec3 tintColor = ParseTint(asset);

            dvec3 albedoColor = colorValue ?? dvec3.Ones;

            double heightValue = patternHeight ?? 0;
            double roughness = RoughnessOf(finish);
            double specular = 0.4;

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specular),
                Height = CreateUnspecifiedHeightSettings(patternTexture, heightValue)
            };
        }

        /// <summary>
        /// Maps the finish to a roughness: Glossy 0, Matte 0.8, Unfinished 1; a missing or
        /// undefined finish also gives 1.
        /// </summary>
        private static double RoughnessOf(MasonryFinish? finish)
        {
            if (finish.HasValue)
            {
                switch (finish.Value)
                {
                    case MasonryFinish.Glossy: return 0;
                    case MasonryFinish.Matte: return 0.8;
                    case MasonryFinish.Unfinished: return 1;
                }
            }

            return 1;
        }
        #endregion

        #region Parsing of MetallicPaintSchema

        /// <summary>
        /// Builds a clear-coated or default material from a metallic paint asset. The result is
        /// made from the base color, its bitmap, the tint and the top coat choice: CarPaint yields
        /// a ClearcoatMaterial, every other or missing top coat a DefaultMaterial.
        /// </summary>
        private Material ParseMetallicPaintSchema(Document document, Asset asset)
        {
            dvec3? baseLayerValue = asset.FindByName("metallicpaint_base_color").ParseColor();
            ImageTexture baseLayerTexture = ParseTexture(document, asset.FindByName("metallicpaint_base_color"));
            asset.FindByName("metallicpaint_base_highlightspread").ParseDouble();
            bool? isFleks = asset.FindByName("metallicpaint_flecks").ParseBoolean();
            if (isFleks == true)
            {
                asset.FindByName("metallicpaint_flecks_color").ParseColor();
                asset.FindByName("metallicpaint_flecks_size").ParseDouble();
            }

            MetallicPaintPearl pearl = asset.FindByName("metallicpaint_pearl").ParseEnum<MetallicPaintPearl>().GetValueOrDefault();
            if (pearl == MetallicPaintPearl.SecondColor)
            {
                asset.FindByName("metallicpaint_pearl_color").ParseColor();
                asset.FindByName("metallicpaint_pearl_ior").ParseDouble();
            }

            if (pearl != MetallicPaintPearl.Off)
            {
                asset.FindByName("metallicpaint_pearl_amount").ParseDouble();
            }

            MetallicPaintTopCoat? topcoat = asset.FindByName("metallicpaint_topcoat").ParseEnum<MetallicPaintTopCoat>();
            if (topcoat == MetallicPaintTopCoat.Custom)
            {
                asset.FindByName("metallicpaint_topcoat_glossy").ParseDouble();
                asset.FindByName("metallicpaint_topcoat_falloff").ParseDouble();
            }

            MetallicPaintFinish? finish = asset.FindByName("metallicpaint_finish").ParseEnum<MetallicPaintFinish>();
            if (finish == MetallicPaintFinish.OrangePeel)
            {
                asset.FindByName("metallicpaint_finish_peelamount").ParseDouble();
            }

            dvec3 tintColor = ParseTint(asset);

            dvec3 albedoColor = baseLayerValue ?? dvec3.Ones;

            // These values go by position into CreateFullReflectionSettings(roughness, specular,
            // metallic): for CarPaint that is roughness 0.5, specular 0.5, metallic 1; for any
            // other top coat roughness 0, specular 0.5, metallic 0.1.
            double clearcoatAmount = topcoat == MetallicPaintTopCoat.CarPaint ? 0.5 : 0;
            double clearcoatRoughness = topcoat == MetallicPaintTopCoat.CarPaint ? 1 : 0.1;
            double reflectionSpecular = 0.5;

            if (topcoat == MetallicPaintTopCoat.CarPaint)
            {
                return new ClearcoatMaterial
                {
                    Albedo = CreateAlbedoSettings(albedoColor, baseLayerTexture, tintColor),
                    Reflection = CreateFullReflectionSettings(clearcoatAmount, reflectionSpecular, clearcoatRoughness)
                };
            }

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, baseLayerTexture, tintColor),
                Reflection = CreateFullReflectionSettings(clearcoatAmount, reflectionSpecular, clearcoatRoughness)
            };
        }
        #endregion

        #region Parsing of MetalSchema

        /// <summary>
        /// Builds a fully metallic DefaultMaterial from a metal asset. The albedo is the anodized
        /// color or a preset per metal type times the tint, the finish sets roughness for the types
        /// that expose one, a custom pattern bitmap gives height and a custom perforation bitmap
        /// gives a mask.
        /// </summary>
        private Material ParseMetalSchema(Document document, Asset asset)
        {
            MetalType? metalType = asset.FindByName("metal_type").ParseEnum<MetalType>();
            dvec3? albedoValue = null;
            // Only anodized aluminium reads metal_color; every other type gets its color from
            // ColorOf(MetalType).
            if (metalType == MetalType.AnodizedAluminium)
            {
                albedoValue = asset.FindByName("metal_color").ParseColor();
            }

            if (metalType == MetalType.Copper || metalType == MetalType.Bronze)
            {
                asset.FindByName("metal_patina").ParseDouble();
            }

            MetalFinish? roughnessValue = null;
            // Zinc and anodized aluminium do not read a finish, so they reach RoughnessOf with
            // null and get 0.75.
            if ((metalType == MetalType.Aluminium) ||
                metalType == MetalType.Chrome ||
                metalType == MetalType.Copper ||
                metalType == MetalType.Brass ||
                metalType == MetalType.Bronze ||
                metalType == MetalType.StainlessSteel)
            {
                roughnessValue = asset.FindByName("metal_finish").ParseEnum<MetalFinish>();
            }

            // A missing pattern becomes Off through ??, so no height is read.
            MetalPattern? heightType = asset.FindByName("metal_pattern").ParseEnum<MetalPattern>() ?? MetalPattern.Off;
            ImageTexture heightTexture = null;
            if (heightType == MetalPattern.CustomImage)
            {
                heightTexture = ParseTexture(document, asset.FindByName("metal_pattern_shader"));
            }

            double heightValue = 0;
            // Every pattern other than Off reads a height, but only CustomImage has a bitmap;
            // without one CreateUnspecifiedHeightSettings returns null and the height goes
            // nowhere.
            if (heightType != MetalPattern.Off)
            {
                heightValue = asset.FindByName("metal_pattern_height").ParseDouble() ?? 0;
            }

            if (heightType == MetalPattern.Knurl || heightType == MetalPattern.DiamondPlate || heightType == MetalPattern.CheckerPlate)
            {
                asset.FindByName("metal_pattern_scale").ParseDouble();
            }

            MetalPerforations? perforations = asset.FindByName("metal_perforations").ParseEnum<MetalPerforations>() ?? MetalPerforations.Off;
            if ((perforations >= MetalPerforations.StaggeredCircles) && (perforations <= MetalPerforations.Hexagon))
            {
                asset.FindByName("metal_perforations_size").ParseDouble();
                asset.FindByName("metal_perforations_center").ParseDouble();
            }

            ImageTexture transparencyMaskTexture = null;
            // Only a Custom perforation supplies a bitmap, which becomes the mask transparency;
            // the built-in shapes give no transparency settings.
            if (perforations == MetalPerforations.Custom)
            {
                transparencyMaskTexture = ParseTexture(document, asset.FindByName("metal_perforations_shader"));
            }

            dvec3 tintColor = ParseTint(asset);

            dvec3 albedoColor = dvec3.Ones;
            // Fallback order: the anodized color read from the asset, else the preset for a known
            // type, else white; an anodized asset without a color gets the 0.957 grey preset.
            if (albedoValue.HasValue)
            {
                albedoColor = albedoValue.Value;
            }
            else if (metalType.HasValue)
            {
                albedoColor = ColorOf(metalType.Value);
            }

            // By position, roughness, the 0.5 held in refraction and 1 fill the roughness,
            // specular and metallic slots of the plain overload; the local named specular carries
            // the pattern height into the height settings.
            double roughness = RoughnessOf(roughnessValue);
            double refraction = 0.5;
            int metallic = 1;
            double specular = heightValue;

            return new DefaultMaterial
            {
                Albedo = CreateColorAlbedoSettings(albedoColor, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, refraction, metallic),
                Height = CreateUnspecifiedHeightSettings(heightTexture, specular),
                Transparency = CreateMaskTrasparencySettings(transparencyMaskTexture)
            };
        }

        /// <summary>
        /// The 0.957 grey serves both anodized aluminium and any value outside the listed types.
        /// </summary>
        private static dvec3 ColorOf(MetalType color)
        {
            dvec3 none = new dvec3(0.957, 0.957, 0.957);
            switch (color)
            {
                case MetalType.Aluminium: return new dvec3(0.913, 0.921, 0.925);
                case MetalType.AnodizedAluminium: return none;
                case MetalType.Chrome: return new dvec3(0.55, 0.55, 0.55);
                case MetalType.Copper: return new dvec3(0.955, 0.637, 0.538);
                case MetalType.Brass: return new dvec3(0.860, 0.860, 0.5);
                case MetalType.Bronze: return new dvec3(0.72, 0.600, 0.52);
                case MetalType.StainlessSteel: return new dvec3(0.9, 0.9, 0.9);
                case MetalType.Zinc: return new dvec3(0.647, 0.678, 0.694);
                default: return none;
            }
        }

        /// <summary>
        /// Maps the finish to a roughness: Polished 0, SemiPolished 0.2, Satin 0.5, Brushed 0.8; a
        /// missing finish, as for zinc and anodized aluminium, gives 0.75.
        /// </summary>
        private static double RoughnessOf(MetalFinish? finish)
        {
            if (finish.HasValue)
            {
                switch (finish.Value)
                {
                    case MetalFinish.Polished: return 0;
                    case MetalFinish.SemiPolished: return 0.2;
                    case MetalFinish.Satin: return 0.5;
                    case MetalFinish.Brushed: return 0.8;
                }
            }

            return 0.75;
        }
        #endregion

        #region Materiales del MirrorSchema

        /// <summary>
        /// Builds a DefaultMaterial for a mirror: albedo is the mirror tint color times the common
        /// tint, white when missing, and the reflection slots receive roughness 0, specular 0.5 and
        /// metallic 1 by position.
        /// </summary>
        private Material ParseMirrorSchema(Document document, Asset asset)
        {
            dvec3? albedoValue = asset.FindByName("mirror_tintcolor").ParseColor();
            dvec3 tintColor = ParseTint(asset);

            dvec3 albedoColor = albedoValue ?? dvec3.Ones;

            double roughness = 0;
            double refraction = 0.5;
            double specular = 1;

            return new DefaultMaterial
            {
                Albedo = CreateColorAlbedoSettings(albedoColor, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, refraction, specular)
            };
        }
        #endregion

        #region Parsing of PlasticViniylSchema

        /// <summary>
        /// Builds a DefaultMaterial from a plastic or vinyl asset. The type chooses opacity and
        /// specular: transparent plastic gets opacity 0.15 and specular 0.5, solid plastic opacity
        /// 1 and specular 0.5, vinyl opacity 1 and specular 0.1. Height prefers the pattern map
        /// over the bump map, as in the ceramic and stone parsers.
        /// </summary>
        private Material ParsePlasticVinylSchema(Document document, Asset asset)
        {
            PlasticVinylType? type = asset.FindByName("plasticvinyl_type").ParseEnum<PlasticVinylType>();
            dvec3? colorValue = asset.FindByName("plasticvinyl_color").ParseColor();
            ImageTexture colorTexture = ParseTexture(document, asset.FindByName("plasticvinyl_color"));
            PlasticVinylFinish? finish = asset.FindByName("plasticvinyl_application").ParseEnum<PlasticVinylFinish>();
            ImageTexture bumpTexture = null;
            double? bumpHeight = null;
            bool? hasBump = asset.FindByName("plasticvinyl_bump").ParseBoolean();
            if (hasBump == true)
            {
                bumpTexture = ParseTexture(document, asset.FindByName("plasticvinyl_bump_map"));
                bumpHeight = asset.FindByName("plasticvinyl_bump_amount").ParseDouble();
            }

            bool? isPattern = asset.FindByName("plasticvinyl_pattern").ParseBoolean();
            ImageTexture patternTexture = null;
            double? patternHeight = null;
            if (isPattern == true)
            {
                patternTexture = ParseTexture(document, asset.FindByName("plasticvinyl_pattern_map"));
                patternHeight = asset.FindByName("plasticvinyl_pattern_amount").ParseDouble();
            }

            dvec3 tintColor = ParseTint(asset);

            dvec3 albedoColor = colorValue ?? dvec3.Ones;
            // CreateAlphaTransparencySettings returns null at opacity exactly 1, so only
            // transparent plastic ends up with transparency, using IOR 1.5 and the common tint.
            double transparencyAmount = OpacityOf(type);
            double refraction = 1.5;
            double roughness = RoughnessOf(finish);
            double reflectionSpecular = SpecularityOf(type);
            ImageTexture heightTexture;
            double heightValue;
            if (patternTexture != null)
            {
                heightTexture = patternTexture;
                heightValue = patternHeight ?? 0;
            }
            else
            {
                heightTexture = bumpTexture;
                heightValue = bumpHeight ?? 0;
            }

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tintColor),
                Transparency = CreateAlphaTransparencySettings(transparencyAmount, refraction, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, reflectionSpecular),
                Height = CreateUnspecifiedHeightSettings(heightTexture, heightValue)
            };
        }

        /// <summary>
        /// Maps the finish to a roughness: Polished 0.1, Glossy 0.7, Matte 0.9; a missing or
        /// undefined finish also gives 0.9.
        /// </summary>
        private static double RoughnessOf(PlasticVinylFinish? finish)
        {
            if (finish.HasValue)
            {
                switch (finish.Value)
                {
                    case PlasticVinylFinish.Polished: return 0.1;
                    case PlasticVinylFinish.Glossy: return 0.7;
                    case PlasticVinylFinish.Matte: return 0.9;
                }
            }

            return 0.9;
        }

        /// <summary>
        /// Only transparent plastic is see-through at 0.15; every other type, and a missing type,
        /// is fully opaque.
        /// </summary>
        private static double OpacityOf(PlasticVinylType? type)
        {
            if (type.HasValue)
            {
                switch (type.Value)
                {
                    case PlasticVinylType.PlasticSolid: return 1;
                    case PlasticVinylType.PlasticTransparent: return 0.15;
                    case PlasticVinylType.Vinyl: return 1;
                }
            }

            return 1;
        }

        /// <summary>
        /// Plastics get 0.5; vinyl, a missing type and any undefined value get 0.1.
        /// </summary>
        private static double SpecularityOf(PlasticVinylType? type)
        {
            if (type.HasValue)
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

        #region Parsing of PrismGlazingSchema

        /// <summary>
        /// Builds a glass material from a PBR glazing asset. Albedo comes from surface_albedo,
        /// roughness from the transmission or surface roughness, specular from the luma of a plain
        /// F0 color, height from the surface normal, and transparency from the cutout and
        /// transmission color with IOR 1.5. Any roughness bitmap switches the result from
        /// GlassMaterial to DefaultMaterial.
        /// </summary>
        private Material ParsePrismGlazingSchema(Document document, Asset asset)
        {
            ImageTexture colorTexture = ParseTexture(document, asset.FindByName("surface_albedo"));
            dvec3? colorValue = null;
            // A plain albedo color is read only when no albedo bitmap exists, so with a bitmap the
            // albedo color is white.
            if (colorTexture == null)
            {
                colorValue = asset.FindByName("surface_albedo").ParseColor();
            }

            ImageTexture roughnessTexture = ParseTexture(document, asset.FindByName("surface_roughness"));
            double? roughnessValue = null;
            if (roughnessTexture == null)
            {
                roughnessValue = asset.FindByName("surface_roughness").ParseDouble();
            }

            dvec3? transparencyColorValue = null;
            if (ParseTexture(document, asset.FindByName("glazing_transmission_color")) == null)
            {
                transparencyColorValue = asset.FindByName("glazing_transmission_color").ParseColor();
            }

            ImageTexture transparencyRoughnessTexture = ParseTexture(document, asset.FindByName("glazing_transmission_roughness"));
            double? transparencyRoughnessValue = null;
            if (transparencyRoughnessTexture == null)
            {
                transparencyRoughnessValue = asset.FindByName("glazing_transmission_roughness").ParseDouble();
            }

            ImageTexture f0Texture = ParseTexture(document, asset.FindByName("glazing_f0"));
            dvec3? f0Value = null;
            if (f0Texture == null)
            {
                f0Value = asset.FindByName("glazing_f0").ParseColor();
            }

            Autodesk.Revit.Utility.AssetProperty normalMapTexture = asset.FindByName("surface_normal");
            ImageTexture cutoutTexture = ParseTexture(document, asset.FindByName("surface_cutout"));

            dvec3 albedoColor = colorValue ?? dvec3.Ones;
            dvec3 reflectionTint = dvec3.Ones;
            const int metallicValue = 0;
            // The transmission roughness bitmap wins over the surface roughness bitmap.
            ImageTexture roughnessMapTexture = transparencyRoughnessTexture ?? roughnessTexture;
            // A transmission roughness above 0.00001 wins; otherwise the surface roughness is
            // used, else 1. E.g. transmission 0 and surface 0.2 give 0.2, transmission 0.3 gives
            // 0.3.
            double roughness = transparencyRoughnessValue > 0.00001
                               ? transparencyRoughnessValue.Value
                               : roughnessValue ?? 1;
            double specular = 0.5;

            // A plain F0 color sets specular to its luma; with an F0 bitmap, or no F0 at all,
            // specular stays 0.5.
            if (f0Texture == null && f0Value != null)
            {
                specular = ColorUtils.ToLuma(f0Value.Value);
            }

            HeightSettings heightSettings = ParseHeightSettings(document, normalMapTexture);

            int refraction = 0;
            double ior = 1.5d;

            dvec3 transparencyTintColor = transparencyColorValue ?? dvec3.Ones;

            // Hollow when a transmission roughness bitmap exists, or when no roughness bitmap
            // exists at all and the transmission roughness scalar is above 0.00001; a null scalar
            // compares as false.
            bool isHollow = transparencyRoughnessTexture != null || (roughnessMapTexture == null && transparencyRoughnessValue > 0.00001);

            AlbedoSettings albedoSettings = CreateAlbedoSettings(albedoColor, colorTexture, reflectionTint);
            // By position this passes the cutout, an opacity of 0 held in refraction, IOR 1.5 and
            // the transmission tint. A cutout gives texture transparency; else hollow glass gives
            // frosted settings; else plain alpha settings with opacity 0, never null since null
            // needs opacity 1.
            AlphaTransparencySettings transparency = CreateAlphaTransperancySettings(cutoutTexture, refraction, ior, transparencyTintColor, isHollow);

            // With any roughness bitmap the result is a DefaultMaterial with full reflection and
            // metallic 0, because the GlassMaterial branch carries only scalar roughness.
            if (roughnessMapTexture != null)
            {
                return new DefaultMaterial
                {
                    Albedo = albedoSettings,
                    Reflection = CreateFullReflectionSettings(roughnessMapTexture, roughness, specular, metallicValue),
                    Height = heightSettings,
                    Transparency = transparency
                };
            }

            // Example: no bitmaps and transmission roughness 0.3 give roughness 0.3, a hollow
            // glass and, without a cutout, frosted transparency with opacity 0 inside this
            // GlassMaterial.
            return new GlassMaterial
            {
                Albedo = albedoSettings,
                Reflection = CreateBasicReflectionSettings(roughness, specular),
                Height = heightSettings,
                Transparency = transparency
            };
        }
        #endregion

        #region Parsing of PrismLayeredSchema

        /// <summary>
        /// Builds a DefaultMaterial from a layered PBR asset by collapsing its layers into one:
        /// diffuse scaled by the layered fraction, roughness as the product of layer and surface
        /// roughness, specular from bottom and top F0, metallic fixed at 0.75, surface or layer
        /// normal as height, and the cutout as mask.
        /// </summary>
        private Material ParsePrismLayeredSchema(Document document, Asset asset)
        {
            ImageTexture colorTexture = ParseTexture(document, asset.FindByName("layered_diffuse"));
            dvec3? colorValue = null;
            if (colorTexture == null)
            {
                colorValue = asset.FindByName("layered_diffuse").ParseColor();
            }

            ImageTexture bottomF0Texture = ParseTexture(document, asset.FindByName("layered_bottom_f0"));
            dvec3? bottomF0Value = null;
            if (bottomF0Texture == null)
            {
                bottomF0Value = asset.FindByName("layered_bottom_f0").ParseColor();
            }

            ImageTexture roughnessTexture = ParseTexture(document, asset.FindByName("layered_roughness"));
            double? roughnessValue = null;
            if (roughnessTexture == null)
            {
                roughnessValue = asset.FindByName("layered_roughness").ParseDouble();
            }

            ImageTexture fractionTexture = ParseTexture(document, asset.FindByName("layered_fraction"));
            double? fractionValue = null;
            if (fractionTexture == null)
            {
                fractionValue = asset.FindByName("layered_fraction").ParseDouble();
            }

            HeightSettings topHeightSettings = ParseHeightSettings(document, asset.FindByName("layered_normal"));

            ImageTexture f0Texture = ParseTexture(document, asset.FindByName("layered_f0"));
            double? f0Value = null;
            if (f0Texture == null)
            {
                f0Value = asset.FindByName("layered_f0").ParseDouble();
            }

            ImageTexture surfaceRoughnessTexture = ParseTexture(document, asset.FindByName("surface_roughness"));
            double? surfaceRoughnessValue = null;
            if (surfaceRoughnessTexture == null)
            {
                surfaceRoughnessValue = asset.FindByName("surface_roughness").ParseDouble();
            }

            HeightSettings bottomHeightSettings = ParseHeightSettings(document, asset.FindByName("surface_normal"));
            ImageTexture cutoutTexture = ParseTexture(document, asset.FindByName("surface_cutout"));

            dvec3 albedoColor = colorValue ?? dvec3.Ones;
            dvec3 tintColor2 = dvec3.Ones;
            double albedoImageFade = 1;

            // A non-zero fraction darkens the diffuse: with a bitmap the color turns black and the
            // fade becomes 1 - fraction (0.25 gives 0.75, selecting the colored texture kind);
            // without a bitmap the color is scaled, (0.8, 0.8, 0.8) becoming (0.6, 0.6, 0.6).
            if (fractionValue != null && fractionValue != 0)
            {
                if (colorTexture != null)
                {
                    albedoImageFade = 1 - fractionValue.Value;
                    albedoColor = dvec3.Zero;
                }
                else
                {
                    albedoColor *= 1 - fractionValue.Value;
                }
            }

            // The surface roughness bitmap wins over the layer one; whichever exists replaces the
            // scalar roughness in the reflection settings.
            ImageTexture roughnessMapTexture = surfaceRoughnessTexture ?? roughnessTexture;
            // Missing values count as 1, e.g. layer 0.5 and surface 0.4 give 0.2, while layer 0.5
            // alone gives 0.5.
            double roughness = (roughnessValue ?? 1) * (surfaceRoughnessValue ?? 1);
            double specular;
            // The bottom F0 color's luma is averaged with the scalar top F0 when both exist, so
            // luma 0.3 and top 0.1 give 0.2; with only a top F0 that value is used, with neither
            // 0.5.
            if (bottomF0Value != null)
            {
                specular = ColorUtils.ToLuma(bottomF0Value.Value);
                if (f0Value != null)
                {
                    specular = (specular + f0Value.Value) / 2;
                }
            }
            else
            {
                specular = f0Value ?? 0.5;
            }

            const double metallicValue = 0.75;
            // The surface normal takes priority over the layer normal; only one of them reaches
            // the material.
            HeightSettings surfaceHeightSettings = bottomHeightSettings ?? topHeightSettings;

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tintColor2, albedoImageFade),
                Reflection = CreateFullReflectionSettings(roughnessMapTexture, roughness, specular, metallicValue),
                Height = surfaceHeightSettings,
                Transparency = CreateMaskTrasparencySettings(cutoutTexture)
            };
        }
        #endregion

        #region Parsing of PrismMetalSchema

        /// <summary>
        /// Builds a fully metallic DefaultMaterial from a PBR metal asset: the F0 color or bitmap
        /// becomes the albedo, the surface roughness scalar or bitmap, default 1, drives reflection
        /// with specular 0.5, and the surface normal and cutout supply height and mask.
        /// </summary>
        private Material ParsePrismMetalSchema(Document document, Asset asset)
        {
            ImageTexture f0Texture = ParseTexture(document, asset.FindByName("metal_f0"));
            dvec3? f0Value = null;
            if (f0Texture == null)
            {
                f0Value = asset.FindByName("metal_f0").ParseColor();
            }

            ImageTexture roughnessTexture = ParseTexture(document, asset.FindByName("surface_roughness"));
            double? roughnessValue = null;
            if (roughnessTexture == null)
            {
                roughnessValue = asset.FindByName("surface_roughness").ParseDouble();
            }

            HeightSettings heightSettings = ParseHeightSettings(document, asset.FindByName("surface_normal"));

            ImageTexture cutoutTexture = ParseTexture(document, asset.FindByName("surface_cutout"));

            // The F0 color doubles as albedo color and an F0 bitmap as albedo texture; with fade 1
            // and a bitmap the color is dropped by CreateAlbedoSettings.
            dvec3 albedoColor = f0Value ?? dvec3.Ones;
            dvec3 tintColor2 = dvec3.Ones;
            double roughness = roughnessValue ?? 1;
            double specular = 0.5;
            const int metallicValue = 1;
            double albedoImageFade = 1;

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, f0Texture, tintColor2, albedoImageFade),
                Reflection = CreateFullReflectionSettings(roughnessTexture, roughness, specular, metallicValue),
                Height = heightSettings,
                Transparency = CreateMaskTrasparencySettings(cutoutTexture)
            };
        }
        #endregion

        #region Parsing of PrismOpaqueSchema

        /// <summary>
        /// Builds a material from an opaque PBR asset: albedo from opaque_albedo, specular from
        /// opaque_f0, roughness from the surface roughness, height and mask from the surface normal
        /// and cutout. With opaque_emission true the result is a SelfIlluminatedMaterial with basic
        /// reflection and illumination; otherwise a DefaultMaterial with full reflection and
        /// metallic 0.
        /// </summary>
        private Material ParsePrismOpaqueSchema(Document document, Asset asset)
        {
            ImageTexture colorTexture = ParseTexture(document, asset.FindByName("opaque_albedo"));
            dvec3? colorValue = null;
            if (colorTexture == null)
            {
                colorValue = asset.FindByName("opaque_albedo").ParseColor();
            }

            ImageTexture specularTexture = ParseTexture(document, asset.FindByName("opaque_f0"));
            double? specularValue = null;
            if (specularTexture == null)
            {
                specularValue = asset.FindByName("opaque_f0").ParseDouble();
            }

            ImageTexture roughnessTexture = ParseTexture(document, asset.FindByName("surface_roughness"));
            double? roughnessValue = null;
            if (roughnessTexture == null)
            {
                roughnessValue = asset.FindByName("surface_roughness").ParseDouble();
            }

            bool? translucency = asset.FindByName("opaque_translucency").ParseBoolean();
            if (translucency == true)
            {
                asset.FindByName("opaque_mfp").ParseDistance(_logger);
                asset.FindByName("opaque_mfp_modifier").ParseColor();
            }

            bool? selfIlluminationValue = false;
            double? illuminationValue = null;
            ImageTexture illuminationFilterMapTexture = null;
            dvec3? illuinationFilterValue = null;
            selfIlluminationValue = asset.FindByName("opaque_emission").ParseBoolean();
            // Luminance and its modifier are read only for emissive assets; the modifier color is
            // read only when the modifier is not a bitmap.
            if (selfIlluminationValue == true)
            {
                illuminationValue = asset.FindByName("opaque_luminance").ParseDouble();
                illuminationFilterMapTexture = ParseTexture(document, asset.FindByName("opaque_luminance_modifier"));
                if (illuminationFilterMapTexture == null)
                {
                    illuinationFilterValue = asset.FindByName("opaque_luminance_modifier").ParseColor();
                }
            }

            HeightSettings heightSettings = ParseHeightSettings(document, asset.FindByName("surface_normal"));

            ImageTexture cutoutTexture = ParseTexture(document, asset.FindByName("surface_cutout"));

            dvec3 albedoColor = colorValue ?? dvec3.Ones;
            dvec3 tintColor2 = dvec3.Ones;

            // An emission modifier bitmap, when present, replaces the albedo bitmap, so an
            // emissive surface shows the modifier image in its albedo.
            ImageTexture colorTexture2 = illuminationFilterMapTexture ?? colorTexture;
            double reflectionSpecular;
            if (specularTexture != null)
            {
                // An F0 bitmap is not sampled for specular; its presence simply fixes specular at
                // 0.5.
                reflectionSpecular = 0.5;
            }
            else
            {
                // The F0 value is divided by 0.08, a float literal that widens to about
                // 0.0799999982, so 0.04 gives about 0.5 and 0.08 about 1; ?? applies to the whole
                // quotient, so a missing value gives 0.5.
                double num = specularValue / 0.08f ?? 0.5;
                reflectionSpecular = num;
            }

            double reflectionRoughness = roughnessValue ?? 1;
            // When emission is on but no luminance is stored, 5000 is used as strength; the
            // illumination color defaults to white.
            double luminance = illuminationValue ?? 5000;
            dvec3 illuminationColor = illuinationFilterValue ?? dvec3.Ones;
            if (selfIlluminationValue == true)
            {
                return new SelfIlluminatedMaterial
                {
                    Albedo = CreateAlbedoSettings(albedoColor, colorTexture2, tintColor2),
                    Reflection = CreateBasicReflectionSettings(roughnessTexture, reflectionRoughness, reflectionSpecular),
                    Height = heightSettings,
                    Transparency = CreateMaskTrasparencySettings(cutoutTexture),
                    Illumination = CreateIlluminationSettings(illuminationColor, luminance)
                };
            }

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, colorTexture2, dvec3.Ones),
                Reflection = CreateFullReflectionSettings(roughnessTexture, reflectionRoughness, reflectionSpecular),
                Height = heightSettings,
                Transparency = CreateMaskTrasparencySettings(cutoutTexture)
            };
        }
        #endregion

        #region Parsing of PrismTransparentSchema

        /// <summary>
        /// Builds a DefaultMaterial from a transparent PBR asset: the transparent color, adjusted
        /// for absorption distance, serves both as albedo color and as transparency tint, with
        /// fixed opacity 0.2 and specular 0.5, the stored IOR (default 1), and the surface
        /// roughness, normal and cutout.
        /// </summary>
        private Material ParsePrismTransparentSchema(Document document, Asset asset)
        {
            dvec3? colorValue = asset.FindByName("transparent_color").ParseColor();
            double? distance = asset.FindByName("transparent_distance").ParseDistance(_logger);
            double? ior = asset.FindByName("transparent_ior").ParseDouble();
            ImageTexture roughnessTexture = ParseTexture(document, asset.FindByName("surface_roughness"));
            double? roughnessValue = null;
            if (roughnessTexture == null)
            {
                roughnessValue = asset.FindByName("surface_roughness").ParseDouble();
            }

            HeightSettings heightSettings = ParseHeightSettings(document, asset.FindByName("surface_normal"));

            ImageTexture cutoutTexture = ParseTexture(document, asset.FindByName("surface_cutout"));

            // Without a color the albedo and tint are white; a missing distance counts as 1, which
            // leaves each channel at its value plus 0.0001.
            dvec3 albedoColor = colorValue.HasValue ? AdaptColorToAbsorptionDistance(colorValue.Value, distance ?? 1) : dvec3.Ones;

            const double transparencyAmount = 0.2;
            const double specular = 0.5;
            double roughness = roughnessValue ?? 1;
            double refraction = ior ?? 1;

            // Opacity 0.2 is never exactly 1, so CreateTransparencySettings always takes the alpha
            // path: texture-based settings when a cutout exists, plain alpha settings otherwise.
            return new DefaultMaterial
            {
                Albedo = CreateColorAlbedoSettings(albedoColor),
                Reflection = CreateFullReflectionSettings(roughnessTexture, roughness, specular),
                Height = heightSettings,
                Transparency = CreateTransparencySettings(cutoutTexture, transparencyAmount, refraction, albedoColor)
            };
        }

        /// <summary>
        /// Raises each channel, nudged by 0.0001, to the power 1 / distance and clamps to [0, 1]:
        /// with distance 2 a channel of 0.5 becomes about 0.707, with distance 1 it stays about
        /// 0.5001, and longer distances push channels towards 1.
        /// </summary>
        private dvec3 AdaptColorToAbsorptionDistance(dvec3 color, double absorptionDistance)
        {
            // This is a rough estimate of how Revit uses the absorption distance.
            double AdaptToAbsorptionDistance(double v)
            {
                double b = Math.Pow(v + 0.0001, 1.0 / absorptionDistance);
                return Math.Min(1.0, Math.Max(0.0, b));
            }
            return new dvec3(
                AdaptToAbsorptionDistance(color.r),
                AdaptToAbsorptionDistance(color.g),
                AdaptToAbsorptionDistance(color.b));
        }
        #endregion

        #region Parsing of SolildGlassSchema

        /// <summary>
        /// Builds a GlassMaterial from a solid glass asset: white albedo, frosted transparency with
        /// opacity 0 tinted by the preset or custom transmittance color times the common tint, the
        /// stored IOR with default 1, and basic reflection; relief gives height only for a custom
        /// bump bitmap.
        /// </summary>
        private Material ParseSolidGlassSchema(Document document, Asset asset)
        {
            GlazingTransmittanceColor transparencyColorType = asset.FindByName("solidglass_transmittance").ParseEnum<GlazingTransmittanceColor>().GetValueOrDefault();
            dvec3? transparencyColorValue = null;
            if (transparencyColorType == GlazingTransmittanceColor.Custom)
            {
                transparencyColorValue = asset.FindByName("solidglass_transmittance_custom_color").ParseColor();
            }

            double? reflection = asset.FindByName("solidglass_reflectance").ParseDouble();
            double? ior = asset.FindByName("solidglass_refr_ior").ParseDouble();
            double? roughness = asset.FindByName("solidglass_glossiness").ParseDouble();
            SolidGlassReliefPattern reliefPattern = asset.FindByName("solidglass_bump_enable").ParseEnum<SolidGlassReliefPattern>().GetValueOrDefault();
            ImageTexture reliefImageTexture = null;
            if (reliefPattern == SolidGlassReliefPattern.Custom)
            {
                reliefImageTexture = ParseTexture(document, asset.FindByName("solidglass_bump_map"));
            }

            double? reliefAmount = null;
            if (reliefPattern != SolidGlassReliefPattern.Off)
            {
                reliefAmount = asset.FindByName("solidglass_bump_amount").ParseDouble();
            }

            dvec3 tintColor = ParseTint(asset);

            dvec3 albedoColor = dvec3.Ones;
            dvec3 transparencyTintColor = dvec3.Ones;
            // A Custom color with no stored value stays white; every preset takes its RGB from
            // ColorOf, and a missing enum has already become Clear.
            if (transparencyColorType == GlazingTransmittanceColor.Custom)
            {
                transparencyTintColor = transparencyColorValue ?? dvec3.Ones;
            }
            else
            {
                transparencyTintColor = ColorOf(transparencyColorType);
            }

            transparencyTintColor *= tintColor;

            // The solidglass_glossiness value goes into roughness as it stands, defaulting to 1;
            // the reflectance becomes specular with default 0.5.
            double roughnessValue = roughness ?? 1;
            double specular = reflection ?? 0.5;
            double refraction = ior ?? 1;
            const int transparencyAmount = 0;
            double bumpHeight = reliefAmount ?? 0;

            // Opacity 0 together with the frosted-glass settings type is what makes this material
            // fully see-through here.
            return new GlassMaterial
            {
                Albedo = CreateColorAlbedoSettings(albedoColor),
                Transparency = new FrostedGlassTransparencySettings
                {
                    TintColor = transparencyTintColor,
                    Opacity = transparencyAmount,
                    RefractiveIndex = refraction
                },
                Reflection = CreateBasicReflectionSettings(roughnessValue, specular),
                Height = CreateUnspecifiedHeightSettings(reliefImageTexture, bumpHeight)
            };
        }
        #endregion

        #region Parsing of StoneSchema

        /// <summary>
        /// Builds a DefaultMaterial from a stone asset: albedo from the stone bitmap and the common
        /// tint over white, roughness from the finish, specular 0.4, and height from the pattern
        /// map or, without one, the custom bump map.
        /// </summary>
        private Material ParseStoneSchema(Document document, Asset asset)
        {
            ImageTexture colorTexture = ParseTexture(document, asset.FindByName("stone_color"));
            StoneFinish? finish = asset.FindByName("stone_application").ParseEnum<StoneFinish>();
            // A missing bump type becomes Off through ??, so no bump amount is read.
            StoneBumpType? bumpType = asset.FindByName("stone_bump").ParseEnum<StoneBumpType>() ?? StoneBumpType.Off;
            ImageTexture heightTexture = null;
            if (bumpType == StoneBumpType.Custom)
            {
                heightTexture = ParseTexture(document, asset.FindByName("stone_bump_map"));
            }

            double? heightValue = null;
            if (bumpType != StoneBumpType.Off)
            {
                heightValue = asset.FindByName("stone_bump_amount").ParseDouble();
            }

            bool isPattern = asset.FindByName("stone_pattern").ParseBoolean() ?? false;
            ImageTexture patternTexture = null;
            double? patternHeight = null;
            if (isPattern)
            {
                patternTexture = ParseTexture(document, asset.FindByName("stone_pattern_map"));
                patternHeight = asset.FindByName("stone_pattern_amount").ParseDouble();
            }

            dvec3 tintColor = ParseTint(asset);

            // The albedo color is always white here, so without a stone bitmap the albedo is the
            // tint alone.
            dvec3 albedoColor = dvec3.Ones;

            double roughness = RoughnessOf(finish);
            const double specular = 0.4;
            ImageTexture heightTexture2;
            double heightValue2;
            if (patternTexture != null)
            {
                heightTexture2 = patternTexture;
                heightValue2 = patternHeight ?? 0;
            }
            else
            {
                heightTexture2 = heightTexture;
                heightValue2 = heightValue ?? 0;
            }

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specular),
                Height = CreateUnspecifiedHeightSettings(heightTexture2, heightValue2)
            };
        }

        /// <summary>
        /// Maps the finish to a roughness: Polished 0, Glossy and Matte via float literals that
        /// widen to about 0.3 and 0.8 rather than the exact doubles, Unfinished 1; a missing finish
        /// gives 1.
        /// </summary>
        private static double RoughnessOf(StoneFinish? finish)
        {
            if (finish.HasValue)
            {
                switch (finish.Value)
                {
                    case StoneFinish.Polished: return 0.0;
                    case StoneFinish.Glossy: return 0.3f;
                    case StoneFinish.Matte: return 0.8f;
                    case StoneFinish.Unfinished: return 1;
                }
            }

            return 1;
        }
        #endregion

        #region Parsing of WallPaintSchema

        /// <summary>
        /// Builds a DefaultMaterial from a wall paint asset with the paint color times the common
        /// tint as albedo, white when missing, and a fixed roughness of 0.7 and specular of 0.5.
        /// </summary>
        private Material ParseWallPaintSchema(Document document, Asset asset)
        {
            dvec3? colorValue = asset.FindByName("wallpaint_color").ParseColor();
            asset.FindByName("wallpaint_finish").ParseEnum<WallPaintFinish>();
            asset.FindByName("wallpaint_application").ParseEnum<WallPaintApplication>();
            dvec3 tintColor = ParseTint(asset);

            dvec3 albedoColor = colorValue ?? dvec3.Ones;

            const double roughness = 0.7;
            const double specular = 0.5;

            return new DefaultMaterial
            {
                Albedo = CreateColorAlbedoSettings(albedoColor, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specular)
            };
        }
        #endregion

        #region Parsing of WaterSchema

        /// <summary>
        /// Builds a WaterMaterial from a water asset: wave height, wave scale and caustics come
        /// from shared presets by water type and may be overridden by the bump amount, and the
        /// water color comes from a color preset, a custom color or the common tint.
        /// </summary>
        private Material ParseWaterSchema(Document document, Asset asset)
        {
            WaterType type = asset.FindByName("water_type").ParseEnum<WaterType>() ?? WaterType.GenericReflectingPool;
            WaterColor? color = null;
            dvec3? colorValue = null;
            // The two pool types skip the color preset entirely; their color comes from the tint
            // or, without one, the white GenericReflectingPool color.
            if (type != WaterType.SwimmingPool && type != WaterType.GenericReflectingPool)
            {
                color = asset.FindByName("water_tint_enable").ParseEnum<WaterColor>();
                if (color == WaterColor.Custom)
                {
                    colorValue = asset.FindByName("water_tint_color").ParseColor();
                }
            }

            double? bumpAmount = null;
            // Every type except GenericReflectingPool reads a bump amount, which later overrides
            // the preset wave height and caustics.
            if (type != WaterType.GenericReflectingPool)
            {
                bumpAmount = asset.FindByName("water_bump_amount").ParseDouble();
            }

            // Unlike ParseTint, a disabled tint or missing color gives null here, so the pool
            // types keep their default color instead of being overwritten by white.
            bool? hasTint = asset.FindByName("common_Tint_toggle").ParseBoolean();
            dvec3? tintColor = null;
            if (hasTint == true)
            {
                tintColor = asset.FindByName("common_Tint_color").ParseColor();
            }

            double newWaterSpeed;
            double newWaterScale;
            double newCausticsIntensity;
            // Presets give the starting wave height, wave scale and caustics; the reflecting pool
            // uses 0.1 for height and scale with the pool preset's caustics, and SwimmingPool or
            // any undefined value takes the pool preset.
            switch (type)
            {
                case WaterType.GenericPondLake:
                case WaterType.GenericSeaOcean:
                    WaterMaterial oceanMaterial = MaterialKeywordConstants.OceanMaterial;
                    newWaterSpeed = oceanMaterial.WaveHeight;
                    newWaterScale = oceanMaterial.WaveScale;
                    newCausticsIntensity = oceanMaterial.CausticsIntensity;
                    break;
                case WaterType.GenericStreamRiver:
                    WaterMaterial riverMaterial = MaterialKeywordConstants.RiverMaterial;
                    newWaterSpeed = riverMaterial.WaveHeight;
                    newWaterScale = riverMaterial.WaveScale;
                    newCausticsIntensity = riverMaterial.CausticsIntensity;
                    break;
                case WaterType.GenericReflectingPool:
                    newWaterSpeed = 0.1;
                    newWaterScale = 0.1;
                    newCausticsIntensity = MaterialKeywordConstants.WaterMaterial.CausticsIntensity;
                    break;
                default:
                    WaterMaterial poolMaterial = MaterialKeywordConstants.WaterMaterial;
                    newWaterSpeed = poolMaterial.WaveHeight;
                    newWaterScale = poolMaterial.WaveScale;
                    newCausticsIntensity = poolMaterial.CausticsIntensity;
                    break;
            }

            dvec3 albedoColor;
            // Fallback order: the custom color, else the preset for the read enum, else white; a
            // Custom enum without a stored color reaches ColorOf and also gets white.
            if (colorValue.HasValue)
            {
                albedoColor = colorValue.Value;
            }
            else if (color.HasValue)
            {
                albedoColor = ColorOf(color.Value);
            }
            else
            {
                albedoColor = ColorOf(WaterColor.GenericReflectingPool);
            }

            // The common tint replaces the color for the two pool types and multiplies it for the
            // others, e.g. Tropical (0.9, 1, 0.98) with tint (1, 0.5, 1) gives (0.9, 0.5, 0.98).
            if (tintColor.HasValue)
            {
                if (type == WaterType.SwimmingPool || type == WaterType.GenericReflectingPool)
                {
                    albedoColor = tintColor.Value;
                }
                else
                {
                    albedoColor *= tintColor.Value;
                }
            }

            // A bump amount overrides the preset: amount 1 gives wave height 0.2 and caustics 0.15
            // + 0.8 × 0.2 = 0.31, computed from float literals, so only approximately; the wave
            // scale keeps its preset.
            if (bumpAmount.HasValue)
            {
                newWaterSpeed = bumpAmount.Value / 5;
                newCausticsIntensity = 0.15f + 0.8f * newWaterSpeed;
            }

            return new WaterMaterial
            {
                CausticsIntensity = newCausticsIntensity,
                WaterColor = albedoColor,
                WaveHeight = newWaterSpeed,
                WaveScale = newWaterScale
            };
        }

        /// <summary>
        /// Custom and any undefined value fall to the default branch and give white, which the tint
        /// can then change.
        /// </summary>
        private static dvec3 ColorOf(WaterColor color)
        {
            switch (color)
            {
                case WaterColor.Tropical: return new dvec3(0.9, 1.0, 0.98);
                case WaterColor.AlgaeGreen: return new dvec3(0.75, 1, 0.82);
                case WaterColor.MurkyBrown: return new dvec3(1.0, 0.59, 0.27);
                case WaterColor.GenericReflectingPool: return new dvec3(1, 1, 1);
                case WaterColor.GenericStreamRiver: return new dvec3(0.8, 1, 0.95);
                case WaterColor.GenericPondLake: return new dvec3(0.8, 1, 0.95);
                case WaterColor.GenericSeaOcean: return new dvec3(0.81, 1, 0.92);
                default: return dvec3.Ones;
            }
        }
        #endregion

        /// <summary>
        /// Stores the collaborators, creates the texture transformation post-processor and
        /// registers the 19 schema parsers; the parsers are instance methods, so each stored
        /// delegate is bound to this parser and its file locator and logger.
        /// </summary>
        public MaterialParser(IFileLocator fileLocator, ILogger logger, Textures.VideoTextureExtractor videoTextureExtractor, AssetFinder assetFinder)
        {
            _fileLocator = fileLocator;
            _logger = logger;
            _videoTextureExtractor = videoTextureExtractor;
            _assetFinder = assetFinder;
            _textureTransformationPostProcessor = new TextureTransformationPostProcessor();
            // GetSchema's last step walks this table for detecting properties, so each entry's
            // detecting name decides where an asset without BaseSchema and a usable UIDefinition
            // ends up.
            _schemas = new Dictionary<string, SchemaDescription>
            {
                ["CeramicSchema"] = new SchemaDescription(ParseCeramicSchema, "ceramic_color"),
                ["ConcreteSchema"] = new SchemaDescription(ParseConcreteSchema, "concrete_color"),
                ["GenericSchema"] = new SchemaDescription(ParseGenericSchema, "generic_diffuse"),
                ["GlazingSchema"] = new SchemaDescription(ParseGlazingSchema, "glazing_transmittance_color"),
                ["HardwoodSchema"] = new SchemaDescription(ParseHardwoodSchema, "hardwood_color"),
                ["MasonryCMUSchema"] = new SchemaDescription(ParseMasonrySchema, "masonrycmu_color"),
                ["MetallicPaintSchema"] = new SchemaDescription(ParseMetallicPaintSchema, "metallicpaint_base_color"),
                ["MetalSchema"] = new SchemaDescription(ParseMetalSchema, "metal_type"),
                ["MirrorSchema"] = new SchemaDescription(ParseMirrorSchema, "mirror_tintcolor"),
                ["PlasticVinylSchema"] = new SchemaDescription(ParsePlasticVinylSchema, "plasticvinyl_color"),
                ["PrismGlazingSchema"] = new SchemaDescription(ParsePrismGlazingSchema, "glazing_transmission_color"),
                ["PrismLayeredSchema"] = new SchemaDescription(ParsePrismLayeredSchema, "layered_diffuse"),
                ["PrismMetalSchema"] = new SchemaDescription(ParsePrismMetalSchema, "metal_f0"),
                ["PrismOpaqueSchema"] = new SchemaDescription(ParsePrismOpaqueSchema, "opaque_albedo"),
                ["PrismTransparentSchema"] = new SchemaDescription(ParsePrismTransparentSchema, "transparent_color"),
                ["SolidGlassSchema"] = new SchemaDescription(ParseSolidGlassSchema, "solidglass_transmittance"),
                ["StoneSchema"] = new SchemaDescription(ParseStoneSchema, "stone_color"),
                ["WallPaintSchema"] = new SchemaDescription(ParseWallPaintSchema, "wallpaint_color"),
                ["WaterSchema"] = new SchemaDescription(ParseWaterSchema, "water_type")
            };
        }
        #region Parsing of materials

        /// <summary>
        /// Parses the graphical definition of a material.
        /// </summary>
        public Material ParseGraphics(Autodesk.Revit.DB.Material materialElement)
        {
            // Uses only the element's graphics color and transparency, not its appearance asset;
            // the result has no reflection, and its albedo stays null when the color is missing or
            // invalid.
            var material = new DefaultMaterial
            {
                Name = materialElement.Name,
                Albedo = null,
                Reflection = null
            };

            Color color = materialElement.Color;
            if (color != null && color.IsValid)
            {
                material.Albedo = new ColorAlbedoSettings
                {
                    Color = color.ToDvec3()
                };
            }

            // Transparency is an integer percentage; any non-zero value adds alpha settings with
            // IOR 1.5 and the fallback tint, e.g. 30 gives opacity 0.7, while 0 leaves
            // Transparency unset.
            if (materialElement.Transparency != 0)
            {
                double opacity = TransparencyToOpacity(materialElement.Transparency);
                material.Transparency = new AlphaTransparencySettings
                {
                    Opacity = opacity,
                    RefractiveIndex = 1.5f,
                    TintColor = MaterialConstants.TintColorFallback
                };
            }

            return material;
        }

        /// <summary>
        /// Parses the appearance definition of a material.
        /// </summary>
        public Material ParseAppearance(Autodesk.Revit.DB.Material material, MaterialNode node = null)
        {
            // The optional render node goes both to the asset finder and to the inner parse, where
            // it supplies a fallback material; a null from either step returns null at once.
            var document = material.Document;
            Asset asset = _assetFinder.FindAsset(material, node);
            if (asset == null)
            {
                return null;
            }

            // A null result from the inner parse is passed on as null.
            Material result = ParseAppearance(node, asset, document, material);
            if (result == null)
            {
                return null;
            }

            // The name is set after the inner parse, so schema parsers never carry it; PostProcess
            // then gives DefaultMaterial results to MaterialKeywordTypifier.ApplyName and returns
            // its value, other types unchanged.
            result.Name = material.Name;
            return PostProcess(result);
        }

        /// <summary>
        /// Converts an integer transparency percentage to opacity: 0 gives 1, 100 gives 0, 45 gives
        /// 0.55; values outside 0 to 100 are not clamped.
        /// </summary>
        public static double TransparencyToOpacity(int transparency)
        {
            return 1.0 - (transparency / 100.0);
        }

        /// <summary>
        /// Parses the asset by schema, falls back to the render node's color and transparency when
        /// no schema parser matched, and then runs the video texture and texture transformation
        /// steps on the result.
        /// </summary>
        private Material ParseAppearance(MaterialNode node, Asset asset, Document document, Autodesk.Revit.DB.Material materialElement)
        {
            // An asset with fewer than two properties is treated as a stub: the application's
            // appearance assets are searched by name, and the stub is replaced only when exactly
            // one asset has that name; zero or several matches keep it.
            if (asset.Size < 2)
            {
                var assets = document.Application.GetAssets(AssetType.Appearance);
                var assetName = asset.Name;
                var result = assets.Where(x => x.Name == assetName).ToList();
                if (result.Count == 1)
                {
                    asset = result[0];
                }
            }

            Material material = ParseSchema(document, asset);
            // When no schema matched and a node exists, the node's color becomes the albedo and a
            // transparency above 0 adds alpha settings with opacity 1 - transparency, e.g. 0.25
            // gives 0.75, IOR 1.5 and white tint.
            if (material == null && node != null)
            {
                var defaultMaterial = new DefaultMaterial
                {
                    Albedo = null,
                    Reflection = null
                };

                Color color = node.Color;
                defaultMaterial.Albedo = new ColorAlbedoSettings
                {
                    Color = color.ToDvec3()
                };

                if (node.Transparency > 0)
                {
                    defaultMaterial.Transparency = new AlphaTransparencySettings
                    {
                        Opacity = 1 - node.Transparency,
                        RefractiveIndex = 1.5f,
                        TintColor = dvec3.Ones
                    };
                }

                material = defaultMaterial;
            }

            // Runs whether the material came from a schema parser or from the node fallback.
            material = PostProcessAppearance(material, materialElement);
            return material;
        }

        /// <summary>
        /// Only DefaultMaterial results go through the keyword naming step; glass, water, clearcoat
        /// and self-illuminated results are returned as they are unless they are DefaultMaterial
        /// instances.
        /// </summary>
        private Material PostProcess(Material result)
        {
            if (result is DefaultMaterial defaultMaterial)
            {
                return MaterialKeywordTypifier.ApplyName(defaultMaterial);
            }

            return result;
        }

        private Material PostProcessAppearance(Material material, Autodesk.Revit.DB.Material materialElement)
        {
            // TryExtractVideoTexture is asked once per material element; on success the albedo of
            // each material type listed in the switch is rebuilt around the video texture, and
            // types not listed keep theirs.
            if (_videoTextureExtractor.TryExtractVideoTexture(materialElement, out var videoTexture))
            {
                AlbedoSettings CreateWithVideoTexture(AlbedoSettings albedo)
                {
                    // A colored texture albedo keeps its color, fade and tint and swaps only the
                    // texture; a plain texture albedo keeps its tint.
                    if (albedo is ColoredTextureAlbedoSettings coloredTexture)
                    {
                        return new ColoredTextureAlbedoSettings
                        {
                            Color = coloredTexture.Color,
                            Texture = videoTexture,
                            ImageFade = coloredTexture.ImageFade,
                            TintColor = coloredTexture.TintColor
                        };
                    }
                    else if (albedo is TextureAlbedoSettings textureAlbedo)
                    {
                        return new TextureAlbedoSettings
                        {
                            Texture = videoTexture,
                            TintColor = textureAlbedo.TintColor
                        };
                    }

                    // Any other albedo, a color-only one or null included, becomes a white-tinted
                    // video texture, so its color is dropped.
                    return new TextureAlbedoSettings
                    {
                        Texture = videoTexture,
                        TintColor = dvec3.Ones
                    };
                }

                switch (material)
                {
                    case CarpetMaterial carpet:
                        carpet.Albedo = CreateWithVideoTexture(carpet.Albedo);
                        break;
                    case ClearcoatMaterial clearcoat:
                        clearcoat.Albedo = CreateWithVideoTexture(clearcoat.Albedo);
                        break;
                    case DefaultMaterial defaultMaterial:
                        defaultMaterial.Albedo = CreateWithVideoTexture(defaultMaterial.Albedo);
                        break;
                    case SelfIlluminatedMaterial illuminated:
                        illuminated.Albedo = CreateWithVideoTexture(illuminated.Albedo);
                        break;
                    case FoliageMaterial foliage:
                        foliage.Albedo = CreateWithVideoTexture(foliage.Albedo);
                        break;
                    case GrassMaterial grass:
                        grass.Albedo = CreateWithVideoTexture(grass.Albedo);
                        break;
                }
            }

            // Runs for every material, with or without a video texture, after the albedo has been
            // swapped.
            _textureTransformationPostProcessor.UpdateTextureTransformations(material);

            return material;
        }

        /// <summary>
        /// Collects decals by calling ParseDecal repeatedly on the same asset variable; each call
        /// moves that variable to the decal's surface asset, so nested decal layers are read
        /// outermost first, and the first level without a complete decal ends the list. An asset
        /// with no decal gives an empty array.
        /// </summary>
        public ParsedDecal[] ParseDecals(Asset asset, Document document)
        {
            List<ParsedDecal> decals = [];
            while (true)
            {
                ParsedDecal decal = ParseDecal(ref asset, document);

                if (decal is null)
                {
                    break;
                }
                
                decals.Add(decal);
            }
            
            return decals.ToArray();
        }
        #endregion

        #region Special parsing methods

        /// <summary>
        /// Finds the schema name in three steps, stopping at the first that answers: an explicit
        /// BaseSchema string, returned even if no parser is registered for it; the second
        /// backslash-separated part of UIDefinition plus Schema when that name is registered; and
        /// the first registered schema whose detecting property exists.
        /// </summary>
        private string GetSchema(Asset asset)
        {
            if (asset.FindByName("BaseSchema") is AssetPropertyString baseSchemaProperty)
            {
                return baseSchemaProperty.Value;
            }

            if (asset.FindByName("UIDefinition") is AssetPropertyString uid)
            {
                // Splitting with a limit of 3 keeps everything after the second backslash in the
                // last part, e.g. A\Ceramic\B\C gives A, Ceramic and B\C, hence CeramicSchema;
                // fewer than two backslashes skips this step.
                string[] parts = uid.Value.Split(new[] { '\\' }, 3);
                if (parts.Length == 3)
                {
                    string prefix = parts[1] + "Schema";
                    if (_schemas.ContainsKey(prefix))
                    {
                        return prefix;
                    }
                }
            }

            // Entries are checked in the dictionary's enumeration order and the first match wins,
            // so an asset carrying detecting properties of several schemas gets whichever comes
            // first.
            foreach (var entry in _schemas)
            {
                if (asset.FindByName(entry.Value.DetectingProperty) != null)
                {
                    return entry.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Parses a schema.
        /// </summary>
        public Material ParseSchema(Document document, Asset asset)
        {
            // A schema name missing from _schemas, such as an unregistered BaseSchema, is logged
            // with a dump of the asset's properties and yields null, which lets ParseAppearance
            // fall back to the render node.
            var schema = GetSchema(asset);
            if (schema != null && _schemas.TryGetValue(schema, out SchemaDescription schemaDescription))
            {
                return schemaDescription.Parser(document, asset);
            }

            string assetProperties = AssetDebugger.GetDebugString(asset);
            _logger.LogWarning($"Unknown BaseSchema: {assetProperties}");
            return null;
        }

        /// <summary>
        /// Parses a texture.
        /// </summary>
        private ImageTexture ParseTexture(Document document, AssetProperty property)
        {
            // A missing property means no bitmap; every schema parser treats a null result as
            // plain color or scalar input.
            if (property is null)
            {
                return null;
            }

            // The first connected asset that carries a unifiedbitmap_Bitmap string decides; other
            // connected assets are skipped, and a property with no such asset gives null.
            foreach (AssetProperty p in property.GetAllConnectedProperties())
            {
                if (p is Asset asset)
                {
                    if (asset.FindByName("unifiedbitmap_Bitmap") is AssetPropertyString stringProperty)
                    {
                        string name = stringProperty.Value;
                        _fileLocator.Search(name, document.PathName, out string path);
                        // Inversion defaults to false and brightness to 1 when the bitmap asset
                        // does not store them.
                        bool invert = asset.FindByName("unifiedbitmap_Invert").ParseBoolean() ?? false;
                        double brightness = asset.FindByName("unifiedbitmap_RGBAmount").ParseDouble() ?? 1;
                        // Each scale and offset is read first under its texture_ name, then under
                        // its unifiedbitmap_ name, and converted from feet to metres; a missing
                        // scale becomes 1 foot, 0.3048 m, a missing offset 0.
                        double scaleX = LengthUnitConverter.FootToMeter(asset.FindByName("texture_RealWorldScaleX").ParseDistance(_logger) ?? asset.FindByName("unifiedbitmap_RealWorldScaleX").ParseDistance(_logger) ?? 1);
                        double scaleY = LengthUnitConverter.FootToMeter(asset.FindByName("texture_RealWorldScaleY").ParseDistance(_logger) ?? asset.FindByName("unifiedbitmap_RealWorldScaleY").ParseDistance(_logger) ?? 1);
                        double offsetX = LengthUnitConverter.FootToMeter(asset.FindByName("texture_RealWorldOffsetX").ParseDistance(_logger) ?? asset.FindByName("unifiedbitmap_RealWorldOffsetX").ParseDistance(_logger) ?? 0);
                        double offsetY = LengthUnitConverter.FootToMeter(asset.FindByName("texture_RealWorldOffsetY").ParseDistance(_logger) ?? asset.FindByName("unifiedbitmap_RealWorldOffsetY").ParseDistance(_logger) ?? 0);
                        // The W angle is read under the same two names, defaults to 0, and is
                        // converted from degrees to radians before the matrix is built.
                        double angle = Calculator.DegreeToRadian(asset.FindByName("texture_WAngle").ParseDouble() ?? asset.FindByName("unifiedbitmap_WAngle").ParseDouble() ?? 0);
                        // The offset is pushed through the scale and rotation matrix with a
                        // homogeneous 1, and its negated x and y become the third column, so the
                        // final matrix applies the scale and rotation columns and then shifts by
                        // that negated result.
                        dmat3 scale = TextureTransformationHelper.GetTransformationDouble(scaleX, scaleY, angle);
                        dvec3 translation = scale * new dvec3(offsetX, offsetY, 1);
                        dmat3 transformation = new dmat3(scale.Column0, scale.Column1, new dvec3(-translation.xy, 1));
                        return new ImageTexture
                        {
                            ImageSource = new FilepathTextureSource { Filepath = path },
                            Transformation = transformation,
                            IsInverted = invert,
                            Brightness = brightness,
                            Slot = SlotSource.MaterialDefault
                        };
                    }
                }
            }

            return null;
        }
        #endregion

        #region Common functions

        /// <summary>
        /// Turns a normal or bump property into height settings: the first connected asset with a
        /// bumpmap_Bitmap string decides, and its bumpmap_Type chooses bump settings, the default
        /// when missing, or normal-map settings; any other type value returns null.
        /// </summary>
        private HeightSettings ParseHeightSettings(Document document, AssetProperty property)
        {
            if (property is null)
            {
                return null;
            }

            foreach (AssetProperty p in property.GetAllConnectedProperties())
            {
                if (p is Asset asset)
                {
                    if (asset.FindByName("bumpmap_Bitmap") is AssetPropertyString)
                    {
                        ImageTexture texture = ParseBumpmapTexture(document, asset);
                        BumpMapType type = asset.FindByName("bumpmap_Type").ParseEnum<BumpMapType>().GetValueOrDefault();
                        switch (type)
                        {
                            case BumpMapType.Bump:
                                double height = ParseBumpAmount(asset, _logger);
                                return new BumpHeightSettings
                                {
                                    BumpTexture = texture,
                                    Amount = height
                                };
                            case BumpMapType.Normal:
                                double intensity = ParseNormalIntensity(asset);
                                return new NormalHeightSettings
                                {
                                    NormalTexture = texture,
                                    Intensity = intensity
                                };
                            default:
                                return null;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the bump or normal bitmap like ParseTexture but reads only the texture_ transform
        /// names, never inverts and keeps brightness 1; without a bumpmap_Bitmap string it returns
        /// null.
        /// </summary>
        private ImageTexture ParseBumpmapTexture(Document document, Asset bitmapAsset)
        {
            if (bitmapAsset.FindByName("bumpmap_Bitmap") is not AssetPropertyString stringProperty)
            {
                return null;
            }

            string name = stringProperty.Value;
            _fileLocator.Search(name, document.PathName, out string path);
            double scaleX = LengthUnitConverter.FootToMeter(bitmapAsset.FindByName("texture_RealWorldScaleX").ParseDistance(_logger) ?? 1);
            double scaleY = LengthUnitConverter.FootToMeter(bitmapAsset.FindByName("texture_RealWorldScaleY").ParseDistance(_logger) ?? 1);
            double offsetX = LengthUnitConverter.FootToMeter(bitmapAsset.FindByName("texture_RealWorldOffsetX").ParseDistance(_logger) ?? 0);
            double offsetY = LengthUnitConverter.FootToMeter(bitmapAsset.FindByName("texture_RealWorldOffsetY").ParseDistance(_logger) ?? 0);
            double angle = Calculator.DegreeToRadian(bitmapAsset.FindByName("texture_WAngle").ParseDouble() ?? 0);
            dmat3 scale = TextureTransformationHelper.GetTransformationDouble(scaleX, scaleY, angle);
            dvec3 translation = scale * new dvec3(offsetX, offsetY, 1);
            dmat3 transformation = new dmat3(scale.Column0, scale.Column1, new dvec3(-translation.xy, 1));
            return new ImageTexture
            {
                ImageSource = new FilepathTextureSource { Filepath = path },
                IsInverted = false,
                Brightness = 1,
                Slot = SlotSource.MaterialDefault,
                Transformation = transformation
            };
        }

        /// <summary>
        /// Turns bumpmap_Depth into a bump amount by multiplying by 12 and by 5, that is by 60: a
        /// depth of 0.01 gives 0.6; a missing depth gives 1, not 60.
        /// </summary>
        private static double ParseBumpAmount(Asset bitmapAsset, ILogger logger)
        {
            double? normalScale = bitmapAsset.FindByName("bumpmap_Depth").ParseDistance(logger);
            if (normalScale is null)
            {
                return 1;
            }

            double heightScale = 12d * normalScale.Value * 5d;
            return heightScale;
        }

        /// <summary>
        /// Divides the normal scale by 2.5, so the default scale of 1 gives 0.4 and a scale of 2.5
        /// gives 1.
        /// </summary>
        private static double ParseNormalIntensity(Asset bitmapAsset)
        {
            double intensity = bitmapAsset.FindByName("bumpmap_NormalScale").ParseDouble() ?? 1;
            return intensity / 2.5;
        }

        /// <summary>
        /// Returns white unless common_Tint_toggle is true; an enabled toggle with no color also
        /// gives white, so every caller can multiply by the result without a null check.
        /// </summary>
        private dvec3 ParseTint(Asset asset)
        {
            bool tint = asset.FindByName("common_Tint_toggle").ParseBoolean() ?? false;
            if (!tint)
            {
                return dvec3.Ones;
            }

            return asset.FindByName("common_Tint_color").ParseColor() ?? dvec3.Ones;
        }

        /// <summary>
        /// Creates a new <see cref="ColorAlbedoSettings"/> object.
        /// </summary>
        private static AlbedoSettings CreateColorAlbedoSettings(dvec3 albedoColor)
        {
            return new ColorAlbedoSettings
            {
                Color = albedoColor
            };
        }

        /// <summary>
        /// Creates a new <see cref="ColorAlbedoSettings"/> object.
        /// </summary>
        private static AlbedoSettings CreateColorAlbedoSettings(dvec3 albedoColor, dvec3 tintColor)
        {
            return new ColorAlbedoSettings
            {
                Color = albedoColor * tintColor
            };
        }

        /// <summary>
        /// Creates an <see cref="AlbedoSettings"/> object.
        /// </summary>
        private static AlbedoSettings CreateAlbedoSettings(dvec3 albedoColor, ImageTexture albedoTexture, dvec3 tintColor, double albedoImageFade = 1)
        {
            // Chooses among three albedo kinds: no texture gives a plain color of color × tint; a
            // fade of exactly 1 gives a texture albedo that drops the color; any other fade gives
            // a colored texture keeping texture, tint, color × tint and fade, as hardwood with a
            // tint color does at 0.5.
            if (albedoTexture == null)
            {
                return CreateColorAlbedoSettings(albedoColor, tintColor);
            }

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
                ImageFade = albedoImageFade,
            };
        }

        /// <summary>
        /// Creates a new <see cref="UnspecifiedHeightSettings"/> object.
        /// </summary>
        private HeightSettings CreateUnspecifiedHeightSettings(ImageTexture heightTexture, double height, double? upgradedBumpToDisplacementHeight = null)
        {
            // Without a texture the height value and any displacement upgrade are discarded and
            // null is returned, so a schema's height amount only takes effect together with a
            // bitmap.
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
        /// Creates a new Basic <see cref="BasicReflectionSettings"/> object.
        /// </summary>
        private static BasicReflectionSettings CreateBasicReflectionSettings(double roughness, double specular)
        {
            // Carries scalar roughness and specular only; basic settings hold no metallic value,
            // which is why glass and self-illuminated results lose any metal information.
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
        /// Creates a new <see cref="BasicReflectionSettings"/> object.
        /// </summary>
        private BasicReflectionSettings CreateBasicReflectionSettings(ImageTexture roughnessTexture, double roughness, double specular)
        {
            RoughnessSettings roughnessSettings;
            // A roughness texture replaces the scalar completely; the roughness argument is used
            // only when the texture is null.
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
        /// Creates a new <see cref="FullReflectionSettings"/> object.
        /// </summary>
        private static FullReflectionSettings CreateFullReflectionSettings(double roughness, double specular, double metallic = 0)
        {
            // Metallic defaults to 0; several schema parsers pass a third value by position, so
            // the order roughness, specular, metallic decides what each of their literals means.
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
        /// Creates a new <see cref="FullReflectionSettings"/> object.
        /// </summary>
        private FullReflectionSettings CreateFullReflectionSettings(ImageTexture roughnessTexture, double roughness, double specular, double metallic = 0)
        {
            RoughnessSettings roughnessSettings;
            // As in the basic overload, a roughness texture wins and the scalar roughness is only
            // used when no texture was passed.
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
        /// Creates a new <see cref="TransparencySettings"/> object.
        /// </summary>
        private static TransparencySettings CreateTransparencySettings(ImageTexture transparencyTexture, double opacity, double refractiveIndex, dvec3 tintColor, bool isFrostedGlass = false)
        {
            // A texture with opacity exactly 1 is a pure cutout mask; a texture with partial
            // opacity, or no texture at all, goes through the alpha path, e.g. the generic parser
            // with a cutout and no transparency ends here as a mask.
            if (transparencyTexture != null && opacity.Equals(1))
            {
                return new MaskTextureTransparencySettings
                {
                    MaskTexture = transparencyTexture
                };
            }

            return CreateAlphaTransperancySettings(transparencyTexture, opacity, refractiveIndex, tintColor, isFrostedGlass);
        }

        /// <summary>
        /// Creates a new <see cref="AlphaTransparencySettings"/> object.
        /// </summary>
        private static AlphaTransparencySettings CreateAlphaTransperancySettings(ImageTexture transparencyTexture, double opacity, double refractiveIndex, dvec3 tintColor, bool isFrostedGlass = false)
        {
            // Order of choice: a texture gives texture-driven transparency at any opacity, then
            // frosted glass when requested, then plain alpha, which is null at opacity exactly 1.
            if (transparencyTexture != null)
            {
                return new TransparencyTextureTransparencySettings
                {
                    TransparencyTexture = transparencyTexture,
                    Opacity = opacity,
                    RefractiveIndex = refractiveIndex,
                    TintColor = tintColor
                };
            }

            if (isFrostedGlass)
            {
                return new FrostedGlassTransparencySettings
                {
                    Opacity = opacity,
                    RefractiveIndex = refractiveIndex,
                    TintColor = tintColor
                };
            }

            return CreateAlphaTransparencySettings(opacity, refractiveIndex, tintColor);
        }

        /// <summary>
        /// Creates a new <see cref="AlphaTransparencySettings"/> object.
        /// </summary>
        private static AlphaTransparencySettings CreateAlphaTransparencySettings(double opacity, double refractiveIndex, dvec3 tintColor)
        {
            // Exactly 1 means fully opaque, so no transparency settings are created; any other
            // value, 0 included, produces settings.
            if (opacity.Equals(1))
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
        /// Creates a new semi-transparency <see cref="MaskTextureTransparencySettings"/> object.
        /// </summary>
        private MaskTextureTransparencySettings CreateMaskTrasparencySettings(ImageTexture transparencyMaskTexture)
        {
            // A null mask gives null, so materials without a cutout simply have no transparency
            // settings.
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
        /// Creates a new <see cref="IlluminationSettings"/> object.
        /// </summary>
        private IlluminationSettings CreateIlluminationSettings(dvec3 color, double strength)
        {
            return new IlluminationSettings
            {
                Color = color,
                Strength = strength
            };
        }

        /// <summary>
        /// Starts from white when no color is given and multiplies per channel by the RGB for the
        /// temperature, which is narrowed to float for ColorUtils; without a temperature the color
        /// passes through unchanged.
        /// </summary>
        private static dvec3 ScaleWithTemperature(dvec3? color, double? temperature)
        {
            dvec3 scaledColor = color ?? dvec3.Ones;
            if (temperature.HasValue)
            {
                scaledColor *= ColorUtils.GetRgbFromTemperature((float)temperature.Value);
            }

            return scaledColor;
        }

        /// <summary>
        /// Reads one decal level from the asset: its appearance, material id and four corner
        /// positions, then moves the caller's asset to the surface asset below the decal. Missing
        /// decal-1, a missing DecalAppearance, or a missing surface_material returns null and ends
        /// ParseDecals.
        /// </summary>
        private ParsedDecal ParseDecal(ref Asset asset, Document document)
        {
            if (asset.FindByName("decal-1") is not AssetPropertyReference decalReference)
            {
                return null;
            }

            // SingleOrDefault gives null when no connected property is named DecalAppearance and
            // throws InvalidOperationException when several are.
            Asset decalValues = decalReference.GetAllConnectedProperties().SingleOrDefault(x => x.Name == "DecalAppearance") as Asset;
            if (decalValues is null)
            {
                return null;
            }

            Material material = ParseDecalAppearanceSchema(document, decalValues);
            ElementId id = asset.FindByName("materialId").ParseElementId();
            DecalPosition position = new DecalPosition();
            // Each corner is scaled by 0.3048, e.g. (1, 2) becomes (0.3048, 0.6096), narrowed to a
            // float vector, and becomes (0, 0) when the corner is missing.
            position.TopLeftUv = (vec2)((asset.FindByName("top_left-1").ParseDvec2() ?? dvec2.Zero) * 0.3048);
            position.TopRightUv = (vec2)((asset.FindByName("top_right-1").ParseDvec2() ?? dvec2.Zero) * 0.3048);
            position.BottomLeftUv = (vec2)((asset.FindByName("bottom_left-1").ParseDvec2() ?? dvec2.Zero) * 0.3048);
            position.BottomRightUv = (vec2)((asset.FindByName("bottom_right-1").ParseDvec2() ?? dvec2.Zero) * 0.3048);
            if (asset.FindByName("surface_material") is not AssetPropertyReference surfaceReference)
            {
                return null;
            }

            // Replaces the caller's asset with the surface asset the decal sits on, which is how
            // ParseDecals reaches the next level; the cast gives null when that connected property
            // is not an Asset.
            asset = surfaceReference.GetConnectedProperty(0) as Asset;
            return new ParsedDecal
            {
                Id = id,
                Material = material,
                Position = position
            };
        }

        /// <summary>
        /// Builds the material of one decal from its decApp_ properties, much like the generic
        /// schema: diffuse bitmap, reflectivities, glossiness, transparency, refraction,
        /// self-illumination, bump and cutout. A positive luminance yields a
        /// SelfIlluminatedMaterial; otherwise a DefaultMaterial with full reflection and metallic
        /// 0.
        /// </summary>
        private Material ParseDecalAppearanceSchema(Document document, Asset asset)
        {
            ImageTexture diffuseTexture = ParseTexture(document, asset.FindByName("decApp_diffuse"));
            double? specularValue0 = asset.FindByName("decApp_reflectivity_at_0deg").ParseDouble();
            double? specularValue90 = asset.FindByName("decApp_reflectivity_at_90deg").ParseDouble();
            double? transparencyValue = asset.FindByName("decApp_transparency").ParseDouble();
            double? ior = asset.FindByName("decApp_refraction_index").ParseDouble();
            double? glossValue = asset.FindByName("decApp_glossiness").ParseDouble();
            double illuminationValue = asset.FindByName("decApp_self_illum_luminance").ParseDouble() ?? 0;
            dvec3? illuminationFilter = null;
            double? illuminationTemperature = null;
            // Only a positive luminance reads the filter color and temperature; otherwise both
            // stay null and the illumination values are not used.
            if (illuminationValue > 0)
            {
                illuminationFilter = asset.FindByName("decApp_self_illum_filter_map").ParseColor();
                illuminationTemperature = asset.FindByName("decApp_self_illum_color_temperature").ParseDouble();
            }

            ImageTexture bumpTexture = ParseTexture(document, asset.FindByName("decApp_bump_map"));
            double? bumpValue = asset.FindByName("decApp_bump_amount").ParseDouble();
            ImageTexture maskTexture = ParseTexture(document, asset.FindByName("decApp_cutout_opacity"));
            // Resets the transformation of each decal texture to identity, discarding the
            // real-world scale, offset and rotation ParseTexture built; it runs after all three
            // textures exist and before they are wrapped into settings.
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

            dvec3 tintColor = ParseTint(asset);
            dvec3 albedoColor = dvec3.Ones;
            // Unlike CalculateSpecular, both reflectivities are averaged before the power of 0.4:
            // 0.2 and 0.6 give 0.4 and then about 0.693; with neither stored, specular is 0.5.
            List<double> speculars = new List<double>(2);
            if (specularValue0 != null) speculars.Add(specularValue0.Value);
            if (specularValue90 != null) speculars.Add(specularValue90.Value);
            double specular;
            if (speculars.Count > 0)
            {
                specular = Math.Pow(speculars.Average(), 0.4);
            }
            else
            {
                specular = 0.5;
            }
            // Glossiness 0.7 gives roughness 0.3; a missing glossiness gives 1. Transparency is
            // turned into opacity the same way, 0.25 giving 0.75.
            double roughness = 1 - (glossValue ?? 0);
            int metallic = 0;
            double transparencyAmount = 1 - (transparencyValue ?? 0);
            double refraction = ior ?? 1;

            // ScaleWithTemperature never returns null, so the .Value read for the illumination
            // color in the self-illuminated branch is always available.
            illuminationFilter = ScaleWithTemperature(illuminationFilter, illuminationTemperature);
            double bumpValue2 = bumpValue ?? 0;
            RemoveFootMeterConversion();

            // The self-illuminated decal uses basic reflection and only the cutout mask, so its
            // transparency and refraction values are not applied; the default branch passes them
            // to CreateTransparencySettings.
            if (illuminationValue > 0)
            {
                return new SelfIlluminatedMaterial
                {
                    Albedo = CreateAlbedoSettings(albedoColor, diffuseTexture, tintColor),
                    Reflection = CreateBasicReflectionSettings(roughness, specular),
                    Height = CreateUnspecifiedHeightSettings(bumpTexture, bumpValue2),
                    Transparency = CreateMaskTrasparencySettings(maskTexture),
                    Illumination = CreateIlluminationSettings(illuminationFilter.Value, illuminationValue)
                };
            }

            return new DefaultMaterial
            {
                Albedo = CreateAlbedoSettings(albedoColor, diffuseTexture, tintColor),
                Reflection = CreateFullReflectionSettings(roughness, specular, metallic),
                Height = CreateUnspecifiedHeightSettings(bumpTexture, bumpValue2),
                Transparency = CreateTransparencySettings(maskTexture, transparencyAmount, refraction, tintColor)
            };
        }
        #endregion
    }
}
