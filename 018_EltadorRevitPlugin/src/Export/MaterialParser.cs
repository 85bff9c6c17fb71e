/*
 * Converts Revit appearance assets, material elements and decal chains into the exporter's
 * material objects (DefaultMaterial, SelfIlluminatedMaterial, ClearcoatMaterial, WaterMaterial and
 * their albedo, reflection, height, transparency and illumination settings). ParseAppearance finds
 * an asset through the AssetFinder, and GetSchema picks a schema name from BaseSchema, then
 * UIDefinition, then a detecting property. ParseSchema dispatches through the table built in the
 * constructor to one per-schema parser, and the result gets a video texture, texture
 * transformation updates and keyword typing. Bitmap properties become ImageTexture objects whose
 * paths are resolved by the file locator against the document's path. ParseGraphics reads only the
 * element's shading colour and transparency, and ParseDecals walks decals linked through each
 * asset's surface material.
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
using Eltador.UnitConversion;
using GlmSharp;

using AlbedoSettings = Eltador.Cad.Materials.AlbedoSettings;
using ColorSource = Eltador.Cad.Materials.ColorSource;
using IlluminationSettings = Eltador.Cad.Materials.IlluminationSettings;
using ImageTexture = Eltador.Cad.Materials.ImageTexture;
using Material = Eltador.Cad.Materials.Material;
using Transformation = Eltador.Cad.Materials.Transformation;

namespace Eltador.Revit.Plugin.Export
{
	/// <summary>
	/// Instances hold only readonly collaborators and the schema table, so the same parser can be
	/// reused for many materials; each parse builds fresh settings objects and never caches results
	/// between calls.
	/// </summary>
	public class MaterialParser
	{
		/// <summary>
		/// All collaborators are stored as given; the texture transformation post-processor is
		/// created here and is not injected, so each parser owns its own instance.
		/// </summary>
		public MaterialParser(IFileLocator fileLocator, ILogger logger, VideoTextureExtractor videoTextureExtractor, AssetFinder assetFinder)
		{
			_fileLocator = fileLocator;
			_logger = logger;
			_videoTextureExtractor = videoTextureExtractor;
			_assetFinder = assetFinder;
			_textureTransformationPostProcessor = new TextureTransformationPostProcessor();
			// Keys are the schema names compared with BaseSchema and with the UIDefinition-derived
			// candidate in GetSchema. Each entry also names a detecting property; GetSchema's last
			// fallback walks this dictionary and returns the first entry whose property exists on
			// the asset, so an asset carrying properties of two schemas resolves by enumeration
			// order.
			_schemas = new Dictionary<string, SchemaDescription>
			{
				{ "CeramicSchema", new SchemaDescription(ParseCeramicSchema, "ceramic_color") },
				{ "ConcreteSchema", new SchemaDescription(ParseConcreteSchema, "concrete_color") },
				{ "GenericSchema", new SchemaDescription(ParseGenericSchema, "generic_diffuse") },
				{ "GlazingSchema", new SchemaDescription(ParseGlazingSchema, "glazing_transmittance_color") },
				{ "HardwoodSchema", new SchemaDescription(ParseHardwoodSchema, "hardwood_color") },
				{ "MasonryCMUSchema", new SchemaDescription(ParseMasonrySchema, "masonrycmu_color") },
				{ "MetallicPaintSchema", new SchemaDescription(ParseMetallicPaintSchema, "metallicpaint_base_color") },
				{ "MetalSchema", new SchemaDescription(ParseMetalSchema, "metal_type") },
				{ "MirrorSchema", new SchemaDescription(ParseMirrorSchema, "mirror_tintcolor") },
				{ "PlasticVinylSchema", new SchemaDescription(ParsePlasticVinylSchema, "plasticvinyl_color") },
				{ "PrismGlazingSchema", new SchemaDescription(ParsePrismGlazingSchema, "glazing_transmission_color") },
				{ "PrismLayeredSchema", new SchemaDescription(ParsePrismLayeredSchema, "layered_diffuse") },
				{ "PrismMetalSchema", new SchemaDescription(ParsePrismMetalSchema, "metal_f0") },
				{ "PrismOpaqueSchema", new SchemaDescription(ParsePrismOpaqueSchema, "opaque_albedo") },
				{ "PrismTransparentSchema", new SchemaDescription(ParsePrismTransparentSchema, "transparent_color") },
				{ "SolidGlassSchema", new SchemaDescription(ParseSolidGlassSchema, "solidglass_transmittance") },
				{ "StoneSchema", new SchemaDescription(ParseStoneSchema, "stone_color") },
				{ "WallPaintSchema", new SchemaDescription(ParseWallPaintSchema, "wallpaint_color") },
				{ "WaterSchema", new SchemaDescription(ParseWaterSchema, "water_type") }
			};
		}

		/// <summary>
		/// Pairs a schema parser with the single property name that GetSchema uses to recognise an
		/// asset of that schema when neither BaseSchema nor UIDefinition settles it.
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
		/// Collects decals by calling ParseDecal repeatedly; ParseDecal replaces the local asset
		/// with the next surface material, so each pass reads the next decal in the chain. An asset
		/// without a usable decal yields an empty array.
		/// </summary>
		public ParsedDecal[] ParseDecals(Asset asset, Document document)
		{
			var decals = new List<ParsedDecal>();
			// Ends on the first null from ParseDecal, which covers a missing decal reference, a
			// missing DecalAppearance asset or a missing surface_material reference.
			while (true)
			{
				var decal = ParseDecal(ref asset, document);
				if (decal == null)
				{
					break;
				}

				decals.Add(decal);
			}

			return decals.ToArray();
		}

		/// <summary>
		/// Reads the decal from the current asset and, only on success, moves the ref argument to
		/// the asset connected through surface_material, so the caller's next call reads the
		/// following decal. On a null return the ref asset is left unchanged.
		/// </summary>
		private ParsedDecal ParseDecal(ref Asset asset, Document document)
		{
			if (!(RevitMultiVersion.FindByName(asset, "decal-1") is AssetPropertyReference decalReference))
			{
				return null;
			}

			// SingleOrDefault throws if more than one connected property is named DecalAppearance;
			// a connected property of that name that is not an Asset gives null and ends the
			// chain.
			var decalAppearance = decalReference.GetAllConnectedProperties().SingleOrDefault(x => x.Name == "DecalAppearance") as Asset;
			if (decalAppearance == null)
			{
				return null;
			}

			var material = ParseDecalAppearanceSchema(document, decalAppearance);
			// The id comes from the current asset's materialId before the asset is replaced below.
			var id = RevitMultiVersion.ParseElementId(RevitMultiVersion.FindByName(asset, "materialId"));
			// Each corner is read from the current asset, defaults to (0, 0) when absent, is
			// multiplied by 0.3048 in double precision and then narrowed to a float vec2; for
			// example (1, 2) becomes (0.3048, 0.6096).
			var position = new DecalPosition
			{
				TopLeftUv = (vec2)((RevitMultiVersion.FindByName(asset, "top_left-1").ParseDvec2() ?? dvec2.Zero) * 0.3048),
				TopRightUv = (vec2)((RevitMultiVersion.FindByName(asset, "top_right-1").ParseDvec2() ?? dvec2.Zero) * 0.3048),
				BottomLeftUv = (vec2)((RevitMultiVersion.FindByName(asset, "bottom_left-1").ParseDvec2() ?? dvec2.Zero) * 0.3048),
				BottomRightUv = (vec2)((RevitMultiVersion.FindByName(asset, "bottom_right-1").ParseDvec2() ?? dvec2.Zero) * 0.3048)
			};

			// This check comes after the decal material and corners are already parsed, so a decal
			// whose asset lacks a surface_material reference is discarded and the chain stops
			// there.
			if (!(RevitMultiVersion.FindByName(asset, "surface_material") is AssetPropertyReference surfaceMaterial))
			{
				return null;
			}

			// The next decal is looked for on the first connected property of the surface
			// material; a non-Asset connection leaves the ref asset null.
			asset = surfaceMaterial.GetConnectedProperty(0) as Asset;
			return new ParsedDecal
			{
				Id = id,
				Material = material,
				Position = position
			};
		}

		/// <summary>
		/// Builds a decal material from the decApp_ properties: diffuse, bump and cutout textures,
		/// reflectivities, transparency, refraction index, glossiness and optional
		/// self-illumination. Luminance above zero selects a SelfIlluminatedMaterial; otherwise a
		/// DefaultMaterial with transparency settings is returned.
		/// </summary>
		private Material ParseDecalAppearanceSchema(Document document, Asset asset)
		{
			var diffuseTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "decApp_diffuse"));
			var directReflectivity = RevitMultiVersion.FindByName(asset, "decApp_reflectivity_at_0deg").ParseDouble();
			var obliqueReflectivity = RevitMultiVersion.FindByName(asset, "decApp_reflectivity_at_90deg").ParseDouble();
			var transparency = RevitMultiVersion.FindByName(asset, "decApp_transparency").ParseDouble();
			var refractionIndex = RevitMultiVersion.FindByName(asset, "decApp_refraction_index").ParseDouble();
			var glossiness = RevitMultiVersion.FindByName(asset, "decApp_glossiness").ParseDouble();

			// Missing luminance counts as 0, which also makes the emission colour and temperature
			// below stay unread and null.
			var luminance = RevitMultiVersion.FindByName(asset, "decApp_self_illum_luminance").ParseDouble() ?? 0.0;
			GlmSharp.dvec3? emissionColor = null;
			double? emissionTempKelvin = null;
			if (luminance > 0.0)
			{
				emissionColor = RevitMultiVersion.FindByName(asset, "decApp_self_illum_filter_map").ParseColor();
				emissionTempKelvin = RevitMultiVersion.FindByName(asset, "decApp_self_illum_color_temperature").ParseDouble();
			}

			var bumpTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "decApp_bump_map"));
			var bumpAmount = RevitMultiVersion.FindByName(asset, "decApp_bump_amount").ParseDouble();
			var maskTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "decApp_cutout_opacity"));

			// Resets the transformation of each parsed texture to identity, discarding the scale,
			// offset and rotation ParseTexture derived from the bitmap's real-world properties, so
			// decal textures map straight onto the decal's UV corners.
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

			// Albedo colour stays white, so the visible colour comes from the diffuse texture
			// times the tint, or from the tint alone when there is no texture.
			var albedoColor = GlmSharp.dvec3.Ones;
			var reflectivities = new List<double>(2);
			if (directReflectivity.HasValue)
			{
				reflectivities.Add(directReflectivity.Value);
			}

			if (obliqueReflectivity.HasValue)
			{
				reflectivities.Add(obliqueReflectivity.Value);
			}

			// Specular is the 0.4 power of the mean of whichever reflectivities are present:
			// reflectivities 0.5 and 0.0 average 0.25, and 0.25^0.4 is about 0.574. With neither
			// present it falls back to 0.5.
			double specular;
			if (reflectivities.Count > 0)
			{
				specular = Math.Pow(reflectivities.Average(), 0.4);
			}
			else
			{
				specular = 0.5;
			}

			// Glossiness and transparency are flipped into roughness and opacity, each defaulting
			// to 0 before the flip, so a decal with neither property is fully rough and fully
			// opaque.
			var roughness = 1.0 - (glossiness ?? 0.0);
			const double metallic = 0.0;
			var opacity = 1.0 - (transparency ?? 0.0);
			var refraction = refractionIndex ?? 1.0;
			var illuminationColor = ScaleWithTemperature(emissionColor, emissionTempKelvin);
			var normalMapGenerationHeight = bumpAmount ?? 0.0;

			// Must run after all three textures are parsed and before the settings below capture
			// them, since the settings hold the same texture objects.
			RemoveFootMeterConversion();

			// The self-illuminated branch drops opacity, refraction and metallic, using the cutout
			// texture only as a mask, and uses basic instead of full reflection settings.
			if (luminance > 0.0)
			{
				return new SelfIlluminatedMaterial
				{
					Albedo = CreateAlbedoSettings(albedoColor, diffuseTexture, tintColor),
					Reflection = CreateBasicReflectionSettings(roughness, specular),
					Illumination = CreateIlluminationSettings(illuminationColor, luminance),
					Height = CreateUnspecifiedHeightSettings(bumpTexture, normalMapGenerationHeight),
					Transparency = CreateMaskTrasparencySettings(maskTexture)
				};
			}

			// Here the cutout texture goes to CreateTransparencySettings as the transparency
			// texture together with opacity, refraction and tint, so with no cutout and opacity 1
			// no transparency is set.
			return new DefaultMaterial
			{
				Albedo = CreateAlbedoSettings(albedoColor, diffuseTexture, tintColor),
				Reflection = CreateFullReflectionSettings(roughness, specular, metallic),
				Height = CreateUnspecifiedHeightSettings(bumpTexture, normalMapGenerationHeight),
				Transparency = CreateTransparencySettings(maskTexture, opacity, refraction, tintColor)
			};
		}

		/// <summary>
		/// Returns a schema name or null; BaseSchema is returned as is even when the table has no
		/// such key, in which case ParseSchema logs it as unknown.
		/// </summary>
		private string GetSchema(Asset asset)
		{
			if (RevitMultiVersion.FindByName(asset, "BaseSchema") is AssetPropertyString baseSchema)
			{
				return baseSchema.Value;
			}

			if (RevitMultiVersion.FindByName(asset, "UIDefinition") is AssetPropertyString uiDefinition)
			{
				// Splitting into at most three parts keeps any further backslashes inside the
				// third part; a value with exactly three parts whose middle is Generic yields
				// GenericSchema, but the candidate is used only if it is a key of the table.
				var parts = uiDefinition.Value.Split(new[] { '\\' }, 3);
				if (parts.Length == 3)
				{
					var candidate = parts[1] + "Schema";
					if (_schemas.ContainsKey(candidate))
					{
						return candidate;
					}
				}
			}

			// Last resort: the first table entry, in enumeration order, whose detecting property
			// exists on the asset wins.
			foreach (var knowSchema in _schemas)
			{
				if (RevitMultiVersion.FindByName(asset, knowSchema.Value.DetectingProperty) != null)
				{
					return knowSchema.Key;
				}
			}

			return null;
		}

		/// <summary>
		/// Signature shared by every per-schema parser stored in the table, so dispatch needs no
		/// knowledge of individual schemas.
		/// </summary>
		private delegate Material ParseSchemaAction(Document document, Asset asset);

		/// <summary>
		/// Built once in the constructor and only read afterwards, by GetSchema and ParseSchema.
		/// </summary>
		private readonly Dictionary<string, SchemaDescription> _schemas;
		/// <summary>
		/// Used by ParseTexture and ParseBumpmapTexture to turn a Revit bitmap path into a file
		/// path relative to the document's path.
		/// </summary>
		private readonly IFileLocator _fileLocator;
		private readonly AssetFinder _assetFinder;
		private readonly ILogger _logger;
		private readonly VideoTextureExtractor _videoTextureExtractor;
		/// <summary>
		/// Applied by PostProcessAppearance to every appearance result after any video texture has
		/// been swapped in.
		/// </summary>
		private readonly TextureTransformationPostProcessor _textureTransformationPostProcessor;

		/// <summary>
		/// Dispatches to the parser registered for the detected schema; an unrecognised or
		/// undetectable schema logs a warning with the asset's debug string and returns null, which
		/// lets ParseAppearance fall back to the node colour.
		/// </summary>
		public Material ParseSchema(Document document, Asset asset)
		{
			var schemaName = GetSchema(asset);
			if (schemaName != null && _schemas.TryGetValue(schemaName, out var description))
			{
				return description.Parser(document, asset);
			}

			var assetDetails = AssetDebugger.GetDebugString(asset);
			_logger.LogWarning($"Unknown BaseSchema: {assetDetails}");
			return null;
		}

		/// <summary>
		/// Builds a DefaultMaterial only from the element's name, shading colour and transparency,
		/// without looking at any appearance asset and without the post-processing ParseAppearance
		/// applies.
		/// </summary>
		public Material ParseGraphics(Autodesk.Revit.DB.Material materialElement)
		{
			var result = new DefaultMaterial
			{
				Name = materialElement.Name
			};
			
			var color = materialElement.Color;
			// An invalid or missing colour leaves Albedo unset on the returned material.
			if (color != null && color.IsValid)
			{
				result.Albedo = new ColorAlbedoSettings { Color = ConvertColor(color) };
			}

			// Element transparency is treated as a percentage: 25 gives opacity 0.75 and 100 gives
			// 0. Zero transparency leaves Transparency unset.
			if (materialElement.Transparency != 0)
			{
				var opacity = 1.0 - materialElement.Transparency / 100.0;
				result.Transparency = new AlphaTransparencySettings { Opacity = opacity, RefractiveIndex = 1.5, TintColor = GlmSharp.dvec3.Ones };
			}

			return result;
		}

		/// <summary>
		/// Returns null when no asset is found or when neither a schema parser nor the node
		/// fallback produces a material; otherwise names the result after the element and runs
		/// keyword post-processing.
		/// </summary>
		public Material ParseAppearance(Autodesk.Revit.DB.Material material, MaterialNode node = null)
		{
			var document = material.Document;
			var asset = _assetFinder.FindAsset(material, node);
			if (asset == null)
			{
				return null;
			}

			var parsed = ParseAppearance(node, asset, document, material);
			if (parsed == null)
			{
				return null;
			}

			// The name must be set before PostProcess so that MaterialKeywordTypifier.ApplyName
			// sees the element's name.
			parsed.Name = material.Name;
			return PostProcess(parsed);
		}

		/// <summary>
		/// Parses the asset through its schema, falls back to the render node's colour and
		/// transparency when that fails, then applies video texture and texture transformation
		/// post-processing.
		/// </summary>
		private Material ParseAppearance(MaterialNode node, Asset asset, Document document, Autodesk.Revit.DB.Material materialElement)
		{
			// An asset with fewer than two properties is swapped for the application's appearance
			// asset of the same name, but only when exactly one such asset exists; zero or several
			// matches keep the original asset.
			if (asset.Size < 2 && RevitMultiVersion.GetAssets(document.Application, AssetType.Appearance).Where(x => x.Name == asset.Name).ToList() is var matching && matching.Count == 1)
			{
				asset = matching[0];
			}
			var result = ParseSchema(document, asset);
			// Without a node there is no fallback, so an unknown schema leaves the result null.
			if (result == null && node != null)
			{
				var material = new DefaultMaterial();
				var color = node.Color;
				material.Albedo = new ColorAlbedoSettings { Color = ConvertColor(color) };
				// Node transparency is used as a 0 to 1 fraction, unlike the percentage in
				// ParseGraphics: 0.3 gives opacity 0.7, and exactly 0 leaves the material opaque.
				if (node.Transparency > 0.0)
				{
					material.Transparency = new AlphaTransparencySettings { Opacity = 1.0 - node.Transparency, RefractiveIndex = 1.5, TintColor = GlmSharp.dvec3.Ones };
				}
				result = material;
			}

			// Post-processing runs on both the schema result and the fallback, so video textures
			// and texture transformations apply to either.
			result = PostProcessAppearance(result, materialElement);
			return result;
		}

		/// <summary>
		/// Only DefaultMaterial results go through keyword typing; the result of ApplyName replaces
		/// the material, so it may be a different object than the one passed in.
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
		/// Swaps the albedo texture for a video texture when the extractor finds one on the
		/// element, then updates texture transformations on the material regardless of whether a
		/// video was found.
		/// </summary>
		private Material PostProcessAppearance(Material material, Autodesk.Revit.DB.Material materialElement)
		{
			if (_videoTextureExtractor.TryExtractVideoTexture(materialElement, out var videoTexture))
			{
				// Keeps the existing colour, fade and tint where the albedo type carries them; any
				// other albedo, including plain colour or null, becomes a texture albedo with a
				// white tint, so the video replaces a plain colour entirely.
				AlbedoSettings CreateWithVideoTexture(AlbedoSettings albedo)
				{
					if (albedo is ColoredTextureAlbedoSettings coloredAlbedo)
					{
						return new ColoredTextureAlbedoSettings
						{
							Color = coloredAlbedo.Color,
							Texture = videoTexture,
							ImageFade = coloredAlbedo.ImageFade,
							TintColor = coloredAlbedo.TintColor
						};
					}

					if (albedo is TextureAlbedoSettings textureAlbedo)
					{
						return new TextureAlbedoSettings
						{
							Texture = videoTexture,
							TintColor = textureAlbedo.TintColor
						};
					}

					return new TextureAlbedoSettings
					{
						Texture = videoTexture,
						TintColor = GlmSharp.dvec3.Ones
					};
				}
				
				// Only the six listed material types get the video; any other type, such as a
				// WaterMaterial, is left without it.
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
					case SelfIlluminatedMaterial selfIlluminated:
						selfIlluminated.Albedo = CreateWithVideoTexture(selfIlluminated.Albedo);
						break;
					case FoliageMaterial foliage:
						foliage.Albedo = CreateWithVideoTexture(foliage.Albedo);
						break;
					case GrassMaterial grass:
						grass.Albedo = CreateWithVideoTexture(grass.Albedo);
						break;
				}
			}

			// Runs after the video swap so the updated transformations cover the final albedo
			// texture as well.
			_textureTransformationPostProcessor.UpdateTextureTransformations(material);

			return material;
		}

		/// <summary>
		/// Each Revit colour channel is cast to float and converted separately by
		/// ColorUnitConverter.RgbSingleToLinearSingle.
		/// </summary>
		private GlmSharp.dvec3 ConvertColor(Color color)
		{
			return new GlmSharp.dvec3(ColorUnitConverter.RgbSingleToLinearSingle((float)color.Red), ColorUnitConverter.RgbSingleToLinearSingle((float)color.Green), ColorUnitConverter.RgbSingleToLinearSingle((float)color.Blue));
		}

		/// <summary>
		/// Returns an ImageTexture for the first connected asset that has a unifiedbitmap_Bitmap
		/// string, or null when the property is null or has no such asset. A colour property with
		/// no connected bitmap therefore gives null, which the schema parsers use to choose between
		/// texture and plain value.
		/// </summary>
		private ImageTexture ParseTexture(Document document, AssetProperty property)
		{
			if (property == null)
			{
				return null;
			}

			// Connected properties that are not assets, or assets without a bitmap path, are
			// skipped; only the first matching bitmap is used.
			foreach (var assetProperty in property.GetAllConnectedProperties())
			{
				if (assetProperty is Asset bitmapAsset)
				{
					if (RevitMultiVersion.FindByName(bitmapAsset, "unifiedbitmap_Bitmap") is AssetPropertyString bitmapPathProperty)
					{
						var revitTexturePath = bitmapPathProperty.Value;
						// The stored Revit path is resolved against the document's path, and the
						// texture uses the path the locator writes out.
						_fileLocator.Search(revitTexturePath, document.PathName, out var texturePath);

						var isInverted = RevitMultiVersion.FindByName(bitmapAsset, "unifiedbitmap_Invert").ParseBoolean() ?? false;
						var brightness = RevitMultiVersion.FindByName(bitmapAsset, "unifiedbitmap_RGBAmount").ParseDouble() ?? 1.0;

						// Each real-world property is looked up first with the texture_ prefix and
						// then with the unifiedbitmap_ prefix; scale defaults to 1 and offset and
						// angle to 0 before conversion.
						var realWorldScaleX = RevitMultiVersion.FindByName(bitmapAsset, "texture_RealWorldScaleX").ParseDistance() ?? RevitMultiVersion.FindByName(bitmapAsset, "unifiedbitmap_RealWorldScaleX").ParseDistance() ?? 1.0;
						// Lengths are converted from feet to metres before being built into the UV
						// transformation.
						var scaleU = LengthUnitConverter.FootToMeter(realWorldScaleX);
						var realWorldScaleY = RevitMultiVersion.FindByName(bitmapAsset, "texture_RealWorldScaleY").ParseDistance() ?? RevitMultiVersion.FindByName(bitmapAsset, "unifiedbitmap_RealWorldScaleY").ParseDistance() ?? 1.0;
						var scaleV = LengthUnitConverter.FootToMeter(realWorldScaleY);
						var realWorldOffsetX = RevitMultiVersion.FindByName(bitmapAsset, "texture_RealWorldOffsetX").ParseDistance() ?? RevitMultiVersion.FindByName(bitmapAsset, "unifiedbitmap_RealWorldOffsetX").ParseDistance() ?? 0.0;
						var offsetU = LengthUnitConverter.FootToMeter(realWorldOffsetX);
						var realWorldOffsetY = RevitMultiVersion.FindByName(bitmapAsset, "texture_RealWorldOffsetY").ParseDistance() ?? RevitMultiVersion.FindByName(bitmapAsset, "unifiedbitmap_RealWorldOffsetY").ParseDistance() ?? 0.0;
						var offsetV = LengthUnitConverter.FootToMeter(realWorldOffsetY);
						var angle = RevitMultiVersion.FindByName(bitmapAsset, "texture_WAngle").ParseDouble() ?? RevitMultiVersion.FindByName(bitmapAsset, "unifiedbitmap_WAngle").ParseDouble() ?? 0.0;
						// The stored angle is in degrees and the helper takes radians, so 90
						// becomes about 1.571.
						var uvAngle = Calculator.DegreeToRadian(angle);
						var transformation = TextureTransformationHelper.GetTransformationDouble(scaleU, scaleV, uvAngle);
						// The offset is first passed through the scale and rotation transformation
						// as a point with w = 1; its negated xy becomes the translation column.
						var shiftedOffset = transformation * new dvec3(offsetU, offsetV, 1.0);
						// The final matrix keeps the first two columns of the scale and rotation
						// matrix and replaces the third with the negated shifted offset and a
						// trailing 1.
						var totalTransformation = new dmat3(transformation.Column0, transformation.Column1, new dvec3(-shiftedOffset.xy, 1.0));

						return new ImageTexture
						{
							ImageSource = new FilepathTextureSource
							{
								Filepath = texturePath
							},
							Transformation = totalTransformation,
							IsInverted = isInverted,
							Brightness = brightness,
							Slot = default(SlotSource)
						};
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Builds bump or normal height settings from the first connected asset that has a
		/// bumpmap_Bitmap string; returns null when the property is null, nothing matches, or the
		/// bump type is neither Bump nor Normal.
		/// </summary>
		private HeightSettings ParseHeightSettings(Document document, AssetProperty property)
		{
			if (property == null)
			{
				return null;
			}

			foreach (var assetProperty in property.GetAllConnectedProperties())
			{
				if (assetProperty is Asset bitmapAsset)
				{
					if (RevitMultiVersion.FindByName(bitmapAsset, "bumpmap_Bitmap") is AssetPropertyString bitmapPathProperty)
					{
						var normalMap = ParseBumpmapTexture(document, bitmapAsset);
						// A missing or unparsable bumpmap_Type counts as Bump.
						var bumpType = RevitMultiVersion.FindByName(bitmapAsset, "bumpmap_Type").ParseEnum<BumpMapType>() ?? BumpMapType.Bump;
						switch (bumpType)
						{
							case BumpMapType.Bump:
								var bumpAmount = ParseBumpAmount(bitmapAsset);
								return new BumpHeightSettings { BumpTexture = normalMap, Amount = bumpAmount };
							case BumpMapType.Normal:
								var intensity = ParseNormalIntensity(bitmapAsset);
								return new NormalHeightSettings { NormalTexture = normalMap, Intensity = intensity };
							// Any other numeric type value reaches here and gives no height
							// settings, rather than trying the next connected asset.
							default:
								return null;
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Builds the texture for a bump map asset like ParseTexture, but reads only the texture_
		/// prefixed real-world properties and always uses no inversion and brightness 1.
		/// </summary>
		private ImageTexture ParseBumpmapTexture(Document document, Asset bitmapAsset)
		{
			if (RevitMultiVersion.FindByName(bitmapAsset, "bumpmap_Bitmap") is AssetPropertyString bitmapPathProperty)
			{
				var revitTexturePath = bitmapPathProperty.Value;
				_fileLocator.Search(revitTexturePath, document.PathName, out var texturePath);

				var realWorldScaleX = RevitMultiVersion.FindByName(bitmapAsset, "texture_RealWorldScaleX").ParseDistance() ?? 1.0;
				var scaleU = LengthUnitConverter.FootToMeter(realWorldScaleX);
				var realWorldScaleY = RevitMultiVersion.FindByName(bitmapAsset, "texture_RealWorldScaleY").ParseDistance() ?? 1.0;
				var scaleV = LengthUnitConverter.FootToMeter(realWorldScaleY);
				var realWorldOffsetX = RevitMultiVersion.FindByName(bitmapAsset, "texture_RealWorldOffsetX").ParseDistance() ?? 0.0;
				var offsetU = LengthUnitConverter.FootToMeter(realWorldOffsetX);
				var realWorldOffsetY = RevitMultiVersion.FindByName(bitmapAsset, "texture_RealWorldOffsetY").ParseDistance() ?? 0.0;
				var offsetV = LengthUnitConverter.FootToMeter(realWorldOffsetY);
				var angle = RevitMultiVersion.FindByName(bitmapAsset, "texture_WAngle").ParseDouble() ?? 0.0;
				var uvAngle = Calculator.DegreeToRadian(angle);
				var transformation = TextureTransformationHelper.GetTransformationDouble(scaleU, scaleV, uvAngle);
				var shiftedOffset = transformation * new dvec3(offsetU, offsetV, 1.0);
				var totalTransformation = new dmat3(transformation.Column0, transformation.Column1, new dvec3(-shiftedOffset.xy, 1.0));

				return new ImageTexture
				{
					ImageSource = new FilepathTextureSource
					{
						Filepath = texturePath
					},
					IsInverted = false,
					Brightness = 1.0,
					Slot = default(SlotSource),
					Transformation = totalTransformation
				};
			}

			return null;
		}

		/// <summary>
		/// A bump depth is turned into an amount by multiplying by 12 and then by 5, so a depth of
		/// 0.01 gives 0.6; a missing depth gives 1.
		/// </summary>
		private static double ParseBumpAmount(Asset bitmapAsset)
		{
			var depth = RevitMultiVersion.FindByName(bitmapAsset, "bumpmap_Depth").ParseDistance();
			if (!depth.HasValue)
			{
				return 1.0;
			}

			return 12.0 * depth.Value * 5;
		}

		/// <summary>
		/// The normal scale is divided by 2.5, so a missing scale (1) gives an intensity of 0.4 and
		/// a scale of 2.5 gives 1.
		/// </summary>
		private static double ParseNormalIntensity(Asset bitmapAsset)
		{
			var normalScale = RevitMultiVersion.FindByName(bitmapAsset, "bumpmap_NormalScale").ParseDouble() ?? 1.0;
			return normalScale / 2.5;
		}

		/// <summary>
		/// Returns white unless common_Tint_toggle is exactly true; a toggled tint with no readable
		/// colour also gives white, so multiplying by the result leaves colours unchanged.
		/// </summary>
		private dvec3 ParseTint(Asset asset)
		{
			if (RevitMultiVersion.FindByName(asset, "common_Tint_toggle").ParseBoolean() == true)
			{
				return RevitMultiVersion.FindByName(asset, "common_Tint_color").ParseColor() ?? GlmSharp.dvec3.Ones;
			}

			return GlmSharp.dvec3.Ones;
		}

		#region Ceramic

		/// <summary>
		/// Builds a DefaultMaterial from the ceramic colour or its texture, the finish-based
		/// roughness and either the pattern or the bump texture as height; specular is fixed at 0.5
		/// and metallic at 0.
		/// </summary>
		private Material ParseCeramicSchema(Document document, Asset asset)
		{
			var ceramicType = RevitMultiVersion.FindByName(asset, "ceramic_type").ParseEnum<CeramicType>();
			var ceramicColor = RevitMultiVersion.FindByName(asset, "ceramic_color").ParseColor();
			var colorTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "ceramic_color"));
			var ceramicFinish = RevitMultiVersion.FindByName(asset, "ceramic_application").ParseEnum<CeramicApplication>();
			ImageTexture bumpTexture = null;
			double? bumpMapHeight = null;
			// Only Custom bump reads a texture; Wavy still reads an amount below, but with no
			// texture CreateUnspecifiedHeightSettings returns null, so Wavy gives no height.
			var ceramicBump = RevitMultiVersion.FindByName(asset, "ceramic_bump").ParseEnum<CeramicBump>() ?? CeramicBump.Off;
			if (ceramicBump == CeramicBump.Custom)
			{
				bumpTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "ceramic_bump_map"));
			}

			if (ceramicBump != CeramicBump.Off)
			{
				bumpMapHeight = RevitMultiVersion.FindByName(asset, "ceramic_bump_amount").ParseDouble();
			}

			var hasPattern = RevitMultiVersion.FindByName(asset, "ceramic_pattern").ParseBoolean();
			ImageTexture patternTexture = null;
			double? patternHeight = null;
			if (hasPattern == true)
			{
				patternTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "ceramic_pattern_map"));
				patternHeight = RevitMultiVersion.FindByName(asset, "ceramic_pattern_amount").ParseDouble();
			}

			var tintColor = ParseTint(asset);
			var albedoColor = ceramicColor ?? GlmSharp.dvec3.Ones;
			ImageTexture height;
			double normalMapGenerationHeight;
			// A pattern texture takes priority over the bump texture, together with its own
			// amount; missing amounts become 0.
			if (patternTexture != null)
			{
				height = patternTexture;
				normalMapGenerationHeight = patternHeight ?? 0.0;
			}
			else
			{
				height = bumpTexture;
				normalMapGenerationHeight = bumpMapHeight ?? 0.0;
			}
			// Finish maps to roughness: high gloss 0.1, satin 0.4, matte 0.7, and 0.2 when absent.
			var roughness = RoughnessOf(ceramicFinish);
			const double specular = 0.5;
			var metallic = 0.0;

			return new DefaultMaterial
			{
				Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tintColor),
				Reflection = CreateFullReflectionSettings(roughness, specular, metallic),
				Height = CreateUnspecifiedHeightSettings(height, normalMapGenerationHeight)
			};
		}

		/// <summary>
		/// Falls through to 0.2 for a null finish and for any numeric value without a named member.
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

		/// <summary>
		/// Builds a DefaultMaterial from concrete colour or texture, sealant-based roughness and,
		/// only for a stamped custom finish, a bump texture as height; specular is 0.4 and metallic
		/// defaults to 0.
		/// </summary>
		private Material ParseConcreteSchema(Document document, Asset asset)
		{
			var color = RevitMultiVersion.FindByName(asset, "concrete_color").ParseColor();
			var colorTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "concrete_color"));
			var concreteSealant = RevitMultiVersion.FindByName(asset, "concrete_sealant").ParseEnum<ConcreteSealant>();
			var concreteFinish = RevitMultiVersion.FindByName(asset, "concrete_finish").ParseEnum<ConcreteFinish>();
			ImageTexture normalMap = null;
			double? normalMapGenerationHeight = null;
			// Every other finish leaves the normal map null, so no height settings are produced
			// for it.
			if (concreteFinish == ConcreteFinish.StampedCustom)
			{
				normalMap = ParseTexture(document, RevitMultiVersion.FindByName(asset, "concrete_bump_map"));
				normalMapGenerationHeight = RevitMultiVersion.FindByName(asset, "concrete_bump_amount").ParseDouble();
			}

			var concreteWeathering = RevitMultiVersion.FindByName(asset, "concrete_brightmode").ParseEnum<ConcreteWeathering>();
			if (concreteWeathering == ConcreteWeathering.CustomImage)
			{
				ParseTexture(document, RevitMultiVersion.FindByName(asset, "concrete_bm_map"));
			}

			var tintColor = ParseTint(asset);
			var albedoColor = color ?? GlmSharp.dvec3.Ones;
			double height = normalMapGenerationHeight ?? 0;
			// Sealant maps to roughness 0.95 for none, 0.9 for epoxy and 0.8 for acrylic or
			// absent.
			var roughness = RoughnessOf(concreteSealant);
			const double specular = 0.4;
			return new DefaultMaterial
			{
				Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tintColor),
				Reflection = CreateFullReflectionSettings(roughness, specular),
				Height = CreateUnspecifiedHeightSettings(normalMap, height)
			};
		}

		/// <summary>
		/// Null and unknown sealant values both give 0.8.
		/// </summary>
		private static double RoughnessOf(ConcreteSealant? finish)
		{
			if (finish != null)
			{
				switch (finish.Value)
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

		#region Generic

		/// <summary>
		/// Maps the Generic schema onto either a SelfIlluminatedMaterial, when luminance is above
		/// zero, or a DefaultMaterial. Each property may be a texture or a plain value; textures
		/// take priority, and glossiness and transparency textures are inverted so they act as
		/// roughness and mask maps.
		/// </summary>
		private Material ParseGenericSchema(Document document, Asset asset)
		{
			var color = RevitMultiVersion.FindByName(asset, "generic_diffuse").ParseColor();
			var colorTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "generic_diffuse"));
			var fade = RevitMultiVersion.FindByName(asset, "generic_diffuse_image_fade").ParseDouble();
			// When glossiness is driven by a texture, the numeric glossiness is not read and
			// roughness later becomes 1.
			var reflectionTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "generic_glossiness"));
			double? roughness = null;
			if (reflectionTexture == null)
			{
				roughness = RevitMultiVersion.FindByName(asset, "generic_glossiness").ParseDouble();
			}

			var metal = RevitMultiVersion.FindByName(asset, "generic_is_metal").ParseBoolean();
			var directReflectivity = RevitMultiVersion.FindByName(asset, "generic_reflectivity_at_0deg").ParseDouble();
			var obliqueReflectivity = RevitMultiVersion.FindByName(asset, "generic_reflectivity_at_90deg").ParseDouble();

			var transparency = RevitMultiVersion.FindByName(asset, "generic_transparency").ParseDouble();
			var transparencyTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "generic_transparency"));
			var transparencyFade = RevitMultiVersion.FindByName(asset, "generic_transparency_image_fade").ParseDouble();
			var translucency = ParseTexture(document, RevitMultiVersion.FindByName(asset, "generic_refraction_translucency_weight"));
			if (translucency == null)
			{
				RevitMultiVersion.FindByName(asset, "generic_refraction_translucency_weight").ParseDouble();
			}

			var refractionIndex = RevitMultiVersion.FindByName(asset, "generic_refraction_index").ParseDouble();

			var dissolve = ParseTexture(document, RevitMultiVersion.FindByName(asset, "generic_cutout_opacity"));

			// Emission colour is read as a plain value only when no filter-map texture is
			// connected.
			var luminance = RevitMultiVersion.FindByName(asset, "generic_self_illum_luminance").ParseDouble();
			var emissionColorMask = ParseTexture(document, RevitMultiVersion.FindByName(asset, "generic_self_illum_filter_map"));
			GlmSharp.dvec3? emissionColor = null;
			if (emissionColorMask == null)
			{
				emissionColor = RevitMultiVersion.FindByName(asset, "generic_self_illum_filter_map").ParseColor();
			}
			var emissionTempKelvin = RevitMultiVersion.FindByName(asset, "generic_self_illum_color_temperature").ParseDouble();

			var bumpTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "generic_bump_map"));
			var bumpAmount = RevitMultiVersion.FindByName(asset, "generic_bump_amount").ParseDouble();

			var tintColor = ParseTint(asset);
			var albedoColor = color ?? GlmSharp.dvec3.Ones;
			var emissionColorWithBlackbody = ScaleWithTemperature(emissionColor, emissionTempKelvin);
			if (emissionColorMask == null)
			{
				emissionColorMask = colorTexture; // selfIllum mask is sometimes left empty intentionally, in which case the albedo color is used
			}
			// The self-illuminated branch uses this mask, which is the filter-map texture or, when
			// that is absent, the diffuse texture; the default branch below uses the diffuse
			// texture directly.
			var albedoMask = emissionColorMask;
			var reflectionMask = reflectionTexture;
			// The glossiness texture is flipped in place, matching the 1 - glossiness flip applied
			// to the plain value, so bright areas become smooth.
			if (reflectionMask != null)
			{
				reflectionMask.IsInverted = !reflectionMask.IsInverted;
			}

			// A cutout texture wins and is used as is; otherwise a transparency texture is
			// inverted in place before use, so its opaque areas become the bright areas of the
			// mask.
			ImageTexture transparencyMask = null;
			if (dissolve != null)
			{
				transparencyMask = dissolve;
			}
			else if (transparencyTexture != null)
			{
				transparencyTexture.IsInverted = !transparencyTexture.IsInverted;
				transparencyMask = transparencyTexture;
			}

			var albedoFade = fade ?? 1.0;
			// Missing glossiness counts as 0, so roughness becomes 1.
			var roughnessValue = 1.0 - (roughness ?? 0.0);
			var metallic = metal == true ? 1 : 0;
			var specular = CalculateSpecular(directReflectivity, obliqueReflectivity);
			var normalMapGenerationHeight = bumpAmount ?? 0.0;
			var transparencyValue = 1.0 - (transparency ?? 0.0);
			// Any partial transparency or any mask texture counts as transparent for the
			// displacement decision below.
			var hasTransparencyMask = transparencyValue < 1 || (transparencyMask != null);
			double? powerFactor = null;
			// For bump amounts of 5 or more on opaque materials, the displacement height is
			// (amount - 4) raised to log base 6 of 10: an amount of 5 gives 1, and 10 gives
			// 6^(log6 10) = 10.
			if (normalMapGenerationHeight >= 5.0 && !hasTransparencyMask)
			{
				powerFactor = Math.Pow(normalMapGenerationHeight - 4.0, Math.Log(10.0, 6.0));
			}

			var refractionValue = refractionIndex ?? 1.0;
			var illuminationValue = luminance ?? 0.0;
			// A missing luminance compares as false here, so it selects the default material.
			var isSelfIlluminated = luminance > 0;

			// The self-illuminated result drops metallic, refraction and transparency tint, and
			// keeps only the mask for transparency.
			if (isSelfIlluminated)
			{
				return new SelfIlluminatedMaterial
				{
					Albedo = CreateAlbedoSettings(albedoColor, albedoMask, tintColor, albedoFade),
					Reflection = CreateBasicReflectionSettings(reflectionMask, roughnessValue, specular),
					Height = CreateUnspecifiedHeightSettings(bumpTexture, normalMapGenerationHeight, powerFactor),

					Illumination = CreateIlluminationSettings(emissionColorWithBlackbody, illuminationValue),
					Transparency = CreateMaskTrasparencySettings(transparencyMask),
				};
			}

			// The default result passes the mask with opacity, refraction and tint, so with no
			// mask and full opacity no transparency is set.
			return new DefaultMaterial
			{
				Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tintColor, albedoFade),
				Reflection = CreateFullReflectionSettings(reflectionMask, roughnessValue, specular, metallic),
				Height = CreateUnspecifiedHeightSettings(bumpTexture, normalMapGenerationHeight, powerFactor),

				Transparency = CreateTransparencySettings(transparencyMask, transparencyValue, refractionValue, tintColor)
			};
		}
		
		/// <summary>
		/// Specular is driven by the reflectivity at 0 degrees alone; the 90 degree value matters
		/// only when both are zero.
		/// </summary>
		private static double CalculateSpecular(double? directReflectivity, double? obliqueReflectivity)
		{
			if (directReflectivity == null)
			{
				return 0.0;
			}

			// When both reflectivities are zero the neutral 0.5 is used instead of 0^0.4 = 0; a
			// zero direct reflectivity with a nonzero or missing oblique one still yields 0.
			if (obliqueReflectivity != null && Math.Abs(obliqueReflectivity.Value - 0.0) < double.Epsilon)
			{
				if (Math.Abs(directReflectivity.Value - 0.0) < double.Epsilon)
				{
					return 0.5;
				}
			}

			// For example a direct reflectivity of 0.5 gives 0.5^0.4, about 0.758.
			return Math.Pow(directReflectivity.Value, 0.4);
		}
		#endregion

		#region Glazing

		/// <summary>
		/// Builds a thin-glazing DefaultMaterial: white albedo, a transmittance tint from a preset
		/// or custom colour times the tint, refractive index 1.5 and a mirror-like reflection with
		/// roughness 0 and metallic 1.
		/// </summary>
		private Material ParseGlazingSchema(Document document, Asset asset)
		{
			var transmittanceColor = RevitMultiVersion.FindByName(asset, "glazing_transmittance_color").ParseEnum<GlazingTransmittanceColor>() ?? GlazingTransmittanceColor.Clear;
			GlmSharp.dvec3? customTransmittanceColor = null;
			ImageTexture customTransmittanceMap = null;
			if (transmittanceColor == GlazingTransmittanceColor.Custom)
			{
				customTransmittanceColor = RevitMultiVersion.FindByName(asset, "glazing_transmittance_map").ParseColor();
				customTransmittanceMap = ParseTexture(document, RevitMultiVersion.FindByName(asset, "glazing_transmittance_map"));
			}

			var reflectance = RevitMultiVersion.FindByName(asset, "glazing_reflectance").ParseDouble();
			var layers = RevitMultiVersion.FindByName(asset, "glazing_no_levels").ParseInt();

			var tintColor = ParseTint(asset);

			var albedoColor = GlmSharp.dvec3.Ones;
			var transparencyTintColor = customTransmittanceColor ?? GlmSharp.dvec3.Ones;
			// Preset colours replace the default; a Custom colour that could not be read stays
			// white before tinting.
			if (transmittanceColor != GlazingTransmittanceColor.Custom)
			{
				transparencyTintColor = ColorOf(transmittanceColor);
			}
			transparencyTintColor *= tintColor;
			var refraction = 1.5;
			// Only a custom transmittance with a texture gets opacity 0.5; every other case is
			// fully transparent.
			var opacity = transmittanceColor == GlazingTransmittanceColor.Custom && customTransmittanceMap != null ? 0.5 : 0.0;

			int roughness = 0;
			var specular = reflectance ?? 0.5;
			var metallic = 1;

			return new DefaultMaterial
			{
				Albedo = CreateAlbedoSettings(albedoColor, customTransmittanceMap, tintColor),
				Transparency = CreateAlphaTransparencySettings(transparencyTintColor, opacity, refraction),
				Reflection = CreateFullReflectionSettings(roughness, specular, metallic)
			};
		}

		/// <summary>
		/// Always returns settings, even for opacity 1, unlike the three-argument
		/// CreateTransparencySettings which returns null then.
		/// </summary>
		private static AlphaTransparencySettings CreateAlphaTransparencySettings(GlmSharp.dvec3 transparencyTintColor, double opacity, double refraction)
		{
			return new AlphaTransparencySettings
			{
				TintColor = transparencyTintColor,
				Opacity = opacity,
				RefractiveIndex = refraction
			};
		}

		/// <summary>
		/// Custom and unknown values fall through to white.
		/// </summary>
		private static GlmSharp.dvec3 ColorOf(GlazingTransmittanceColor color)
		{
			switch (color)
			{
				case GlazingTransmittanceColor.Clear:
					return new GlmSharp.dvec3(0.858, 0.893, 0.879);
				case GlazingTransmittanceColor.Green:
					return new GlmSharp.dvec3(0.676, 0.797, 0.737);
				case GlazingTransmittanceColor.Gray:
					return new GlmSharp.dvec3(0.451, 0.449, 0.472);
				case GlazingTransmittanceColor.Blue:
					return new GlmSharp.dvec3(0.367, 0.514, 0.651);
				case GlazingTransmittanceColor.BlueGreen:
					return new GlmSharp.dvec3(0.654, 0.788, 0.772);
				case GlazingTransmittanceColor.Bronze:
					return new GlmSharp.dvec3(0.583, 0.516, 0.467);
				default:
					return GlmSharp.dvec3.Ones;
			}
		}

		#endregion

		#region Hardwood

		/// <summary>
		/// Builds a DefaultMaterial from the wood colour texture, an optional wood tint,
		/// finish-based roughness and imperfection relief; specular is 0.4 and metallic 0.
		/// </summary>
		private Material ParseHardwoodSchema(Document document, Asset asset)
		{
			var colorTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "hardwood_color"));
			var tintEnabled = RevitMultiVersion.FindByName(asset, "hardwood_tint_enabled").ParseBoolean();
			GlmSharp.dvec3? tintColor = null;
			if (tintEnabled == true)
			{
				tintColor = RevitMultiVersion.FindByName(asset, "hardwood_tint_color").ParseColor();
			}

			var finish = RevitMultiVersion.FindByName(asset, "hardwood_finish").ParseEnum<HardwoodFinish>();
			var application = RevitMultiVersion.FindByName(asset, "hardwood_application").ParseEnum<HardwoodApplication>();
			// A missing value counts as Off.
			HardwoodReliefPattern imperfections = RevitMultiVersion.FindByName(asset, "hardwood_imperfections").ParseEnum<HardwoodReliefPattern>() ?? HardwoodReliefPattern.Off;
			ImageTexture imperfectionTexture = null;
			if (imperfections == HardwoodReliefPattern.Custom)
			{
				imperfectionTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "hardwood_imperfections_shader"));
			}

			// Starts at 0 so Off gives height 0; for other patterns an unreadable amount becomes
			// null and then 0 below.
			double? imperfectionsAmount = 0.0;
			if (imperfections != HardwoodReliefPattern.Off)
			{
				imperfectionsAmount = RevitMultiVersion.FindByName(asset, "hardwood_imperfections_amount").ParseDouble();
			}

			var substrateTint = ParseTint(asset);

			// The wood tint, when set, becomes the albedo colour and is further multiplied by the
			// common tint in CreateAlbedoSettings.
			var albedoColor = tintColor ?? GlmSharp.dvec3.Ones;
			var roughness = RoughnessOf(finish);
			const double specular = 0.4;
			const double metallic = 0.0;

			// A wood tint halves the image fade, which turns the albedo into a coloured texture
			// that blends the tint colour with the wood texture; without a tint the fade is 1 and
			// the texture is used alone.
			var tintColorScale = tintColor == null ? 1.0 : 0.5;
			var height = imperfectionsAmount ?? 0.0;
			HeightSettings heightSettings = null;
			// A custom relief texture gives unspecified height settings; BasedOnWoodGrain reuses
			// the colour texture as a bump map; any other case, including a custom pattern whose
			// texture is missing, leaves height null.
			if (imperfectionTexture != null)
			{
				heightSettings = CreateUnspecifiedHeightSettings(imperfectionTexture, height);
			}
			else if (imperfections == HardwoodReliefPattern.BasedOnWoodGrain)
			{
				heightSettings = CreateBumpHeightSettings(colorTexture, height);
			}

			return new DefaultMaterial
			{
				Albedo = CreateAlbedoSettings(albedoColor, colorTexture, substrateTint, tintColorScale),
				Reflection = CreateFullReflectionSettings(roughness, specular, metallic),
				Height = heightSettings
			};
		}

		/// <summary>
		/// Returns null without a texture so callers can assign the result directly.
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
		/// Glossy 0.1, semi-gloss 0.3, satin 0.6 and unfinished 0.99; a missing or unknown finish
		/// gives 1.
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

		/// <summary>
		/// Builds a DefaultMaterial from the masonry colour or texture, the finish-based roughness
		/// and an optional pattern texture as height; specular is 0.4 and metallic 0.
		/// </summary>
		private Material ParseMasonrySchema(Document document, Asset asset)
		{
			var masonryType = RevitMultiVersion.FindByName(asset, "masonrycmu_type").ParseEnum<MasonryType>();
			var masonryColor = RevitMultiVersion.FindByName(asset, "masonrycmu_color").ParseColor();
			var colorTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "masonrycmu_color"));
			var masonryFinish = RevitMultiVersion.FindByName(asset, "masonrycmu_application").ParseEnum<MasonryFinish>();
			var hasPattern = RevitMultiVersion.FindByName(asset, "masonrycmu_pattern").ParseBoolean() ?? false;
			ImageTexture patternTexture = null;
			double? patternHeight = null;
			// Pattern texture and height are read only when masonrycmu_pattern is true; a missing
			// flag counts as false.
			if (hasPattern)
			{
				patternTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "masonrycmu_pattern_map"));
				patternHeight = RevitMultiVersion.FindByName(asset, "masonrycmu_pattern_height").ParseDouble();
			}

			var substoneColor = ParseTint(asset);

			var albedoColor = masonryColor ?? GlmSharp.dvec3.Ones;
			var roughness = RoughnessOf(masonryFinish);
			const double specular = 0.4;
			const double metallic = 0.0;
			return new DefaultMaterial
			{
				Albedo = CreateAlbedoSettings(albedoColor, colorTexture, substoneColor),
				Reflection = CreateFullReflectionSettings(roughness, specular, metallic),
				Height = CreateUnspecifiedHeightSettings(patternTexture, patternHeight ?? 0.0)
			};
		}

		/// <summary>
		/// Glossy 0, matte 0.8, unfinished or missing 1.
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

			return 1;
		}
		#endregion

		#region MetallicPaint

		/// <summary>
		/// Builds either a ClearcoatMaterial, for the CarPaint top coat, or a DefaultMaterial; both
		/// use the base colour or its texture times the tint, with a fixed 0.5 specular.
		/// </summary>
		private Material ParseMetallicPaintSchema(Document document, Asset asset)
		{
			var baseColor = RevitMultiVersion.FindByName(asset, "metallicpaint_base_color").ParseColor();
			var colorTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "metallicpaint_base_color"));
			var highlightSpread = RevitMultiVersion.FindByName(asset, "metallicpaint_base_highlightspread").ParseDouble();
			var flecks = RevitMultiVersion.FindByName(asset, "metallicpaint_flecks").ParseBoolean();
			if (flecks == true)
			{
				var flakeColor = RevitMultiVersion.FindByName(asset, "metallicpaint_flecks_color").ParseColor();
				var flakeSize = RevitMultiVersion.FindByName(asset, "metallicpaint_flecks_size").ParseDouble();
			}

			var pearl = RevitMultiVersion.FindByName(asset, "metallicpaint_pearl").ParseEnum<MetallicPaintPearl>() ?? MetallicPaintPearl.Off;
			if (pearl == MetallicPaintPearl.SecondColor)
			{
				var pearlColor = RevitMultiVersion.FindByName(asset, "metallicpaint_pearl_color").ParseColor();
				var pearlIor = RevitMultiVersion.FindByName(asset, "metallicpaint_pearl_ior").ParseDouble();
			}

			if (pearl != MetallicPaintPearl.Off)
			{
				var pearlShift = RevitMultiVersion.FindByName(asset, "metallicpaint_pearl_amount").ParseDouble();
			}

			var topCoat = RevitMultiVersion.FindByName(asset, "metallicpaint_topcoat").ParseEnum<MetallicPaintTopCoat>();
			switch (topCoat)
			{
				case MetallicPaintTopCoat.Custom:
					var topCoatOpacity = RevitMultiVersion.FindByName(asset, "metallicpaint_topcoat_glossy").ParseDouble();
					var topCoatFalloff = RevitMultiVersion.FindByName(asset, "metallicpaint_topcoat_falloff").ParseDouble();
					break;
			}

			var finish = RevitMultiVersion.FindByName(asset, "metallicpaint_finish").ParseEnum<MetallicPaintFinish>();
			if (finish == MetallicPaintFinish.OrangePeel)
			{
				var heightValleyRatio = RevitMultiVersion.FindByName(asset, "metallicpaint_finish_peelamount").ParseDouble();
			}

			var tintColor = ParseTint(asset);

			var albedoColor = baseColor ?? GlmSharp.dvec3.Ones;
			// CarPaint yields 0.5 for metallic and 1.0 for roughness, every other or missing top
			// coat 0.0 and 0.1.
			var metallic = topCoat == MetallicPaintTopCoat.CarPaint ? 0.5 : 0.0;
			var roughness = topCoat == MetallicPaintTopCoat.CarPaint ? 1.0 : 0.1;
			const double specular = 0.5;
			// Because CarPaint has numeric value 0, it selects this branch only when the top coat
			// property parses; a missing one is null and gives the default material.
			if (topCoat == MetallicPaintTopCoat.CarPaint)
			{
				return new ClearcoatMaterial
				{
					Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tintColor),
					Reflection = CreateFullReflectionSettings(metallic, specular, roughness)
				};
			}

			return new DefaultMaterial
			{
				Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tintColor),
				Reflection = CreateFullReflectionSettings(metallic, specular, roughness)
			};
		}

		#endregion

		#region Metal

		/// <summary>
		/// Builds a fully metallic DefaultMaterial whose colour is the anodized colour or a preset
		/// for the metal type, times the tint; roughness comes from the finish, height from a
		/// custom pattern image and transparency from a custom perforation mask.
		/// </summary>
		private Material ParseMetalSchema(Document document, Asset asset)
		{
			var metalType = RevitMultiVersion.FindByName(asset, "metal_type").ParseEnum<MetalType>();
			GlmSharp.dvec3? color = null;
			// Only anodized aluminium carries its own colour; other types take the preset colour
			// below.
			if (metalType == MetalType.AnodizedAluminium)
			{
				color = RevitMultiVersion.FindByName(asset, "metal_color").ParseColor();
			}

			if (metalType == MetalType.Copper || metalType == MetalType.Bronze)
			{
				var patina = RevitMultiVersion.FindByName(asset, "metal_patina").ParseDouble();
			}

			MetalFinish? finish = null;
			// Anodized aluminium and zinc never read a finish, so they always get the 0.75 default
			// roughness.
			if (metalType == MetalType.Aluminium
				|| metalType == MetalType.Chrome
				|| metalType == MetalType.Copper
				|| metalType == MetalType.Brass
				|| metalType == MetalType.Bronze
				|| metalType == MetalType.StainlessSteel)
			{
				finish = RevitMultiVersion.FindByName(asset, "metal_finish").ParseEnum<MetalFinish>();
			}

			// A missing pattern counts as Off, and only a custom image pattern supplies a height
			// texture.
			var pattern = RevitMultiVersion.FindByName(asset, "metal_pattern").ParseEnum<MetalPattern>() ?? MetalPattern.Off;
			ImageTexture customPatternTexture = null;
			if (pattern == MetalPattern.CustomImage)
			{
				customPatternTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "metal_pattern_shader"));
			}

			// Starts at 0 for Off; an unreadable height for other patterns becomes null and then 0
			// when the height settings are built.
			double? height = 0;
			if (pattern != MetalPattern.Off)
			{
				height = RevitMultiVersion.FindByName(asset, "metal_pattern_height").ParseDouble();
			}

			if (pattern == MetalPattern.Knurl || pattern == MetalPattern.DiamondPlate || pattern == MetalPattern.CheckerPlate)
			{
				var patternScale = RevitMultiVersion.FindByName(asset, "metal_pattern_scale").ParseDouble();
			}

			var perforations = RevitMultiVersion.FindByName(asset, "metal_perforations").ParseEnum<MetalPerforations>() ?? MetalPerforations.Off;
			if (perforations >= MetalPerforations.StaggeredCircles && perforations <= MetalPerforations.Hexagon)
			{
				var size = RevitMultiVersion.FindByName(asset, "metal_perforations_size").ParseDouble();
				var center = RevitMultiVersion.FindByName(asset, "metal_perforations_center").ParseDouble();
			}

			ImageTexture customPerforationsMask = null;
			// Only custom perforations produce a cutout mask; preset perforation shapes give no
			// transparency.
			if (perforations == MetalPerforations.Custom)
			{
				customPerforationsMask = ParseTexture(document, RevitMultiVersion.FindByName(asset, "metal_perforations_shader"));
			}

			var tint = ParseTint(asset);

			// Priority: the anodized colour, then the type preset, then white when the type is
			// missing.
			var metalColor = GlmSharp.dvec3.Ones;
			if (color != null)
			{
				metalColor = color.Value;
			}
			else if (metalType != null)
			{
				metalColor = ColorOf(metalType.Value);
			}

			var roughness = RoughnessOf(finish);
			const double specular = 0.5;
			const double metallic = 1;

			// The albedo is a plain colour; no colour texture is read for metals.
			return new DefaultMaterial
			{
				Albedo = CreateColorAlbedoSettings(metalColor, tint),
				Reflection = CreateFullReflectionSettings(roughness, specular, metallic),
				Height = CreateUnspecifiedHeightSettings(customPatternTexture, height ?? 0.0),
				Transparency = CreateMaskTrasparencySettings(customPerforationsMask)
			};
		}

		/// <summary>
		/// Both anodized aluminium and any unknown value use the near-white default.
		/// </summary>
		private static GlmSharp.dvec3 ColorOf(MetalType color)
		{
			var white = new GlmSharp.dvec3(0.957, 0.957, 0.957);
			switch (color)
			{
				case MetalType.Aluminium:
					return new GlmSharp.dvec3(0.913, 0.921, 0.925);
				case MetalType.AnodizedAluminium:
					return white;
				case MetalType.Chrome:
					return new GlmSharp.dvec3(0.55);
				case MetalType.Copper:
					return new GlmSharp.dvec3(0.955, 0.637, 0.538);
				case MetalType.Brass:
					return new GlmSharp.dvec3(0.86, 0.86, 0.5);
				case MetalType.Bronze:
					return new GlmSharp.dvec3(0.72, 0.6, 0.52);
				case MetalType.StainlessSteel:
					return new GlmSharp.dvec3(0.9);
				case MetalType.Zinc:
					return new GlmSharp.dvec3(0.647, 0.678, 0.694);
				default:
					return white;
			}
		}

		/// <summary>
		/// Polished 0, semi-polished 0.2, satin 0.5, brushed 0.8, and 0.75 when absent.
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
		/// A perfect mirror: the mirror tint colour times the common tint as albedo, roughness 0,
		/// specular 0.5 and metallic 1.
		/// </summary>
		private Material ParseMirrorSchema(Document document, Asset asset)
		{
			var tintColor = RevitMultiVersion.FindByName(asset, "mirror_tintcolor").ParseColor();
			var tmp = ParseTint(asset);

			var albedoColor = tintColor ?? GlmSharp.dvec3.Ones;
			var roughness = 0;
			const double specular = 0.5;
			var metallic = 1;

			return new DefaultMaterial
			{
				Albedo = CreateColorAlbedoSettings(albedoColor, tmp),
				Reflection = CreateFullReflectionSettings(roughness, specular, metallic)
			};
		}

		#endregion

		#region PlasticVinyl

		/// <summary>
		/// Builds a DefaultMaterial from plastic or vinyl colour or texture, type-based opacity and
		/// specular, finish-based roughness and either the pattern or the bump texture as height.
		/// </summary>
		private Material ParsePlasticVinylSchema(Document document, Asset asset)
		{
			var type = RevitMultiVersion.FindByName(asset, "plasticvinyl_type").ParseEnum<PlasticVinylType>();
			var color = RevitMultiVersion.FindByName(asset, "plasticvinyl_color").ParseColor();
			var colorTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "plasticvinyl_color"));
			var finish = RevitMultiVersion.FindByName(asset, "plasticvinyl_application").ParseEnum<PlasticVinylFinish>();
			ImageTexture bumpTexture = null;
			double? bumpMapHeight = null;
			var hasBump = RevitMultiVersion.FindByName(asset, "plasticvinyl_bump").ParseBoolean() ?? false;
			if (hasBump)
			{
				bumpTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "plasticvinyl_bump_map"));
				bumpMapHeight = RevitMultiVersion.FindByName(asset, "plasticvinyl_bump_amount").ParseDouble();
			}

			var hasPattern = RevitMultiVersion.FindByName(asset, "plasticvinyl_pattern").ParseBoolean() ?? false;
			ImageTexture patternTexture = null;
			double? patternHeight = null;
			if (hasPattern)
			{
				patternTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "plasticvinyl_pattern_map"));
				patternHeight = RevitMultiVersion.FindByName(asset, "plasticvinyl_pattern_amount").ParseDouble();
			}

			var tintColor = ParseTint(asset);

			var albedoColor = color ?? GlmSharp.dvec3.Ones;
			// Only transparent plastic returns an opacity below 1 (0.15), so it is the only type
			// that gets transparency settings.
			var transparency = OpacityOf(type);
			var refraction = 1.5;
			var roughness = RoughnessOf(finish);
			var specular = SpecularityOf(type);
			const double metallic = 0.0;

			ImageTexture height;
			double normalMapGenerationHeight;
			// A pattern texture takes priority over the bump texture, with missing amounts
			// becoming 0.
			if (patternTexture != null)
			{
				height = patternTexture;
				normalMapGenerationHeight = patternHeight ?? 0.0;
			}
			else
			{
				height = bumpTexture;
				normalMapGenerationHeight = bumpMapHeight ?? 0.0;
			}
			// With opacity 1 the transparency settings are null, giving an opaque material.
			return new DefaultMaterial
			{
				Albedo = CreateAlbedoSettings(albedoColor, colorTexture, tintColor),
				Transparency = CreateTransparencySettings(transparency, refraction, tintColor),
				Reflection = CreateFullReflectionSettings(roughness, specular, metallic),
				Height = CreateUnspecifiedHeightSettings(height, normalMapGenerationHeight)
			};
		}

		/// <summary>
		/// Polished 0.1, glossy 0.7, matte or missing 0.9.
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
		/// Every value except transparent plastic, including null, is fully opaque.
		/// </summary>
		private static double OpacityOf(PlasticVinylType? type)
		{
			if (type != null)
			{
				switch (type.Value)
				{
					case PlasticVinylType.PlasticSolid:
						return 1;
					case PlasticVinylType.PlasticTransparent:
						return 0.15;
					case PlasticVinylType.Vinyl:
						return 1;
				}
			}

			return 1;
		}

		/// <summary>
		/// Both plastic types get 0.5; vinyl, null and unknown values get 0.1.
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

		#region PrismGlazing

		/// <summary>
		/// Maps a Prism glazing asset onto a DefaultMaterial that is fully transparent with
		/// refractive index 1.5, tinted by the transmission colour and optionally cut out;
		/// roughness comes from the transmission roughness when it is meaningful, otherwise from
		/// the surface roughness.
		/// </summary>
		private Material ParsePrismGlazingSchema(Document document, Asset asset)
		{
			// Each property may hold either a texture or a plain value; the value is read only
			// when no texture is connected.
			var albedo = ParseTexture(document, RevitMultiVersion.FindByName(asset, "surface_albedo"));
			GlmSharp.dvec3? colorAlbedo = null;
			if (albedo == null)
			{
				colorAlbedo = RevitMultiVersion.FindByName(asset, "surface_albedo").ParseColor();
			}
			var roughnessTex = ParseTexture(document, RevitMultiVersion.FindByName(asset, "surface_roughness"));
			double? roughness = null;
			if (roughnessTex == null)
			{
				roughness = RevitMultiVersion.FindByName(asset, "surface_roughness").ParseDouble();
			}

			GlmSharp.dvec3? colorTransmission = null;
			if (ParseTexture(document, RevitMultiVersion.FindByName(asset, "glazing_transmission_color")) == null)
			{
				colorTransmission = RevitMultiVersion.FindByName(asset, "glazing_transmission_color").ParseColor();
			}
			var roughnessTransmissionTex = ParseTexture(document, RevitMultiVersion.FindByName(asset, "glazing_transmission_roughness"));
			double? roughnessTransmission = null;
			if (roughnessTransmissionTex == null)
			{
				roughnessTransmission = RevitMultiVersion.FindByName(asset, "glazing_transmission_roughness").ParseDouble();
			}

			var f0Tex = ParseTexture(document, RevitMultiVersion.FindByName(asset, "glazing_f0"));
			GlmSharp.dvec3? f0 = null;
			if (f0Tex == null)
			{
				f0 = RevitMultiVersion.FindByName(asset, "glazing_f0").ParseColor();
			}

			var normalProp = RevitMultiVersion.FindByName(asset, "surface_normal");
			var cutout = ParseTexture(document, RevitMultiVersion.FindByName(asset, "surface_cutout"));

			var baseColor = colorAlbedo ?? GlmSharp.dvec3.Ones;
			const double alpha = 1.0;
			// The transmission roughness texture wins over the surface roughness texture.
			var tex = roughnessTransmissionTex ?? roughnessTex;
			// A transmission roughness above 0.00001 wins: 0.3 gives 0.3; a zero or missing one
			// falls back to the surface roughness, or 1 when that is missing too.
			var roughnessFactor = (roughnessTransmission != null && roughnessTransmission.Value > 0.00001) ? roughnessTransmission.Value : (roughness ?? 1.0);
			var specular = 0.5;
			// A plain f0 colour is reduced to its luma for specular; a texture or missing value
			// keeps 0.5.
			if (f0Tex == null && f0.HasValue)
			{
				specular = ColorUtils.ToLuma(f0.Value);
			}
			// The surface_normal property yields bump, normal or no height settings through
			// ParseHeightSettings.
			var height = ParseHeightSettings(document, normalProp);

			const double opacity = 0.0;
			var ior = 1.5;
			var transmissionTint = colorTransmission ?? GlmSharp.dvec3.Ones;
			// Frosted when a transmission roughness texture exists, or when there is no roughness
			// texture at all and the plain transmission roughness exceeds 0.00001; a missing value
			// compares as false.
			var isFrostedGlass = roughnessTransmissionTex != null || (tex == null && roughnessTransmission > 0.00001);

			// Frosted glass settings are produced only without a cutout texture; a cutout with
			// opacity 0 becomes transparency-texture settings instead.
			return new DefaultMaterial
			{
				Albedo = CreateAlbedoSettings(baseColor, albedo, GlmSharp.dvec3.Ones, alpha),
				Reflection = this.CreateFullReflectionSettings(tex, roughnessFactor, specular),
				Height = height,
				Transparency = CreateTransparencySettings(cutout, opacity, ior, transmissionTint, isFrostedGlass)
			};
		}

		#endregion

		#region PrismLayered

		/// <summary>
		/// Maps a Prism layered asset onto a DefaultMaterial, taking the coat diffuse as albedo,
		/// combining roughness and f0 values of coat and substrate into the reflection, preferring
		/// the substrate normal for height and using the cutout as a mask.
		/// </summary>
		private Material ParsePrismLayeredSchema(Document document, Asset asset)
		{
			var diffuse = ParseTexture(document, RevitMultiVersion.FindByName(asset, "layered_diffuse"));
			GlmSharp.dvec3? colorDiffuse = null;
			if (diffuse == null)
			{
				colorDiffuse = RevitMultiVersion.FindByName(asset, "layered_diffuse").ParseColor();
			}

			var bottomF0Substrate = ParseTexture(document, RevitMultiVersion.FindByName(asset, "layered_bottom_f0"));
			GlmSharp.dvec3? colorBottomF0Substrate = null;
			if (bottomF0Substrate == null)
			{
				colorBottomF0Substrate = RevitMultiVersion.FindByName(asset, "layered_bottom_f0").ParseColor();
			}

			var roughnessCoat = ParseTexture(document, RevitMultiVersion.FindByName(asset, "layered_roughness"));
			double? roughnessCoatFactor = null;
			if (roughnessCoat == null)
			{
				roughnessCoatFactor = RevitMultiVersion.FindByName(asset, "layered_roughness").ParseDouble();
			}

			var fraction = ParseTexture(document, RevitMultiVersion.FindByName(asset, "layered_fraction"));
			double? fractionFactor = null;
			if (fraction == null)
			{
				fractionFactor = RevitMultiVersion.FindByName(asset, "layered_fraction").ParseDouble();
			}

			var normal = ParseHeightSettings(document, RevitMultiVersion.FindByName(asset, "layered_normal"));

			var f0Coat = ParseTexture(document, RevitMultiVersion.FindByName(asset, "layered_f0"));
			double? f0CoatFactor = null;
			if (f0Coat == null)
			{
				f0CoatFactor = RevitMultiVersion.FindByName(asset, "layered_f0").ParseDouble();
			}

			var roughnessSubstrate = ParseTexture(document, RevitMultiVersion.FindByName(asset, "surface_roughness"));
			double? roughnessSubstrateFactor = null;
			if (roughnessSubstrate == null)
			{
				roughnessSubstrateFactor = RevitMultiVersion.FindByName(asset, "surface_roughness").ParseDouble();
			}

			var normalSubstrate = ParseHeightSettings(document, RevitMultiVersion.FindByName(asset, "surface_normal"));
			var cutout = ParseTexture(document, RevitMultiVersion.FindByName(asset, "surface_cutout"));

			var coatDiffuseColor = colorDiffuse ?? GlmSharp.dvec3.Ones;
			var coatDiffuse = diffuse;
			var coatTintColor = GlmSharp.dvec3.Ones;
			var coatDiffuseFade = 1.0;
			// A nonzero layer fraction reduces the diffuse: with a texture, a fraction of 0.25
			// gives image fade 0.75 and a black colour; without one the colour is scaled by 0.75.
			if (fractionFactor != null && Math.Abs(fractionFactor.Value - 0.0) > double.Epsilon)
			{
				if (coatDiffuse != null)
				{
					coatDiffuseFade = 1.0 - fractionFactor.Value;
					coatDiffuseColor = GlmSharp.dvec3.Zero;
				}
				else
				{
					coatDiffuseColor *= 1.0 - fractionFactor.Value;
				}
			}

			// The substrate roughness texture wins; otherwise the coat roughness texture is used,
			// and when both are absent plain roughness applies.
			if (roughnessSubstrate == null)
			{
				roughnessSubstrate = roughnessCoat;
			}
			// The two plain roughness values, each defaulting to 1, are multiplied: 0.5 and 0.4
			// give 0.2, which is passed as the reflection roughness.
			var directReflectivity = (roughnessCoatFactor ?? 1.0) * (roughnessSubstrateFactor ?? 1.0);
			double obliqueReflectivity;
			// The bottom f0 colour's luma is averaged with the coat f0 when both are plain values;
			// with only the coat value it is used alone, and with neither it is 0.5. For example
			// luma 0.3 and coat 0.5 give 0.4.
			if (colorBottomF0Substrate != null)
			{
				obliqueReflectivity = ColorUtils.ToLuma(colorBottomF0Substrate.Value);
				if (f0CoatFactor != null)
				{
					obliqueReflectivity = (obliqueReflectivity + f0CoatFactor.Value) / 2.0;
				}
			}
			else
			{
				obliqueReflectivity = f0CoatFactor ?? 0.5;
			}

			var metallic = 0.75;

			// The substrate normal's height settings win over the coat's.
			var height = normalSubstrate ?? normal;

			return new DefaultMaterial
			{
				Albedo = CreateAlbedoSettings(coatDiffuseColor, coatDiffuse, coatTintColor, coatDiffuseFade),
				Reflection = this.CreateFullReflectionSettings(roughnessSubstrate, directReflectivity, obliqueReflectivity, metallic),
				Height = height,
				Transparency = CreateMaskTrasparencySettings(cutout)
			};
		}

		#endregion

		#region PrismMetal

		/// <summary>
		/// Maps a Prism metal asset onto a fully metallic DefaultMaterial coloured by the f0 colour
		/// or texture, with the surface roughness, 0.5 specular, surface normal height and cutout
		/// mask.
		/// </summary>
		private Material ParsePrismMetalSchema(Document document, Asset asset)
		{
			var metalF0 = ParseTexture(document, RevitMultiVersion.FindByName(asset, "metal_f0"));
			GlmSharp.dvec3? colorMetalF = null;
			if (metalF0 == null)
			{
				colorMetalF = RevitMultiVersion.FindByName(asset, "metal_f0").ParseColor();
			}
			var roughnessTex = ParseTexture(document, RevitMultiVersion.FindByName(asset, "surface_roughness"));
			double? roughness = null;
			if (roughnessTex == null)
			{
				roughness = RevitMultiVersion.FindByName(asset, "surface_roughness").ParseDouble();
			}

			var height = ParseHeightSettings(document, RevitMultiVersion.FindByName(asset, "surface_normal"));
			var cutout = ParseTexture(document, RevitMultiVersion.FindByName(asset, "surface_cutout"));

			// The f0 colour acts as the albedo, white when f0 is a texture or missing, in which
			// case the texture supplies the colour.
			var baseColor = colorMetalF ?? GlmSharp.dvec3.Ones;
			var tint = GlmSharp.dvec3.Ones;
			var reflectivity = roughness ?? 1.0;
			const double surface = 0.5;
			const int metallic = 1;

			return new Cad.Materials.DefaultMaterial
			{
				Albedo = CreateAlbedoSettings(baseColor, metalF0, tint),
				Reflection = this.CreateFullReflectionSettings(roughnessTex, reflectivity, surface, metallic),
				Height = height,
				Transparency = CreateMaskTrasparencySettings(cutout)
			};
		}

		#endregion

		#region PrismOpaque

		/// <summary>
		/// Maps a Prism opaque asset onto a DefaultMaterial, or onto a SelfIlluminatedMaterial when
		/// emission is enabled, using albedo, f0-derived specular, surface roughness, normal height
		/// and cutout mask.
		/// </summary>
		private Material ParsePrismOpaqueSchema(Document document, Asset asset)
		{
			var albedo = ParseTexture(document, RevitMultiVersion.FindByName(asset, "opaque_albedo"));
			GlmSharp.dvec3? colorAlbedo = null;
			if (albedo == null)
			{
				colorAlbedo = RevitMultiVersion.FindByName(asset, "opaque_albedo").ParseColor();
			}
			var f0 = ParseTexture(document, RevitMultiVersion.FindByName(asset, "opaque_f0"));
			double? roughnessF0 = null;
			if (f0 == null)
			{
				roughnessF0 = RevitMultiVersion.FindByName(asset, "opaque_f0").ParseDouble();
			}

			var roughnessTex = ParseTexture(document, RevitMultiVersion.FindByName(asset, "surface_roughness"));
			double? roughness = null;
			if (roughnessTex == null)
			{
				roughness = RevitMultiVersion.FindByName(asset, "surface_roughness").ParseDouble();
			}

			var translucency = RevitMultiVersion.FindByName(asset, "opaque_translucency").ParseBoolean();
			if (translucency == true)
			{
				var translucencyTransparency = RevitMultiVersion.FindByName(asset, "opaque_mfp").ParseDistance();
				var translucencyModifier = RevitMultiVersion.FindByName(asset, "opaque_mfp_modifier").ParseColor();
			}

			double? intensity = null;
			ImageTexture emissionColorMask = null;
			GlmSharp.dvec3? emissionColor = null;
			// Luminance and its modifier are read only when emission is on; a missing flag counts
			// as off.
			var emission = RevitMultiVersion.FindByName(asset, "opaque_emission").ParseBoolean() ?? false;
			if (emission)
			{
				intensity = RevitMultiVersion.FindByName(asset, "opaque_luminance").ParseDouble();
				emissionColorMask = ParseTexture(document, RevitMultiVersion.FindByName(asset, "opaque_luminance_modifier"));
				if (emissionColorMask == null)
				{
					emissionColor = RevitMultiVersion.FindByName(asset, "opaque_luminance_modifier").ParseColor();
				}
			}

			var normal = ParseHeightSettings(document, RevitMultiVersion.FindByName(asset, "surface_normal"));
			var cutout = ParseTexture(document, RevitMultiVersion.FindByName(asset, "surface_cutout"));

			var baseColor = colorAlbedo ?? GlmSharp.dvec3.Ones;
			// An emission modifier texture replaces the albedo texture as the albedo mask.
			var albedoMask = emissionColorMask ?? albedo;
			var tint = GlmSharp.dvec3.Ones;
			double reflectivity;
			// A plain f0 is divided by 0.08 for specular, so 0.04 gives 0.5 and 0.08 gives 1; an
			// f0 texture or a missing value gives 0.5.
			if (f0 != null)
			{
				reflectivity = 0.5;
			}
			else
			{
				reflectivity = (roughnessF0 / 0.08f) ?? 0.5;
			}

			var surface = roughness ?? 1.0;
			// Without a readable luminance the illumination strength defaults to 5000 and the
			// colour to white.
			var illumination = intensity ?? 5000;
			var illuminationColor = emissionColor ?? GlmSharp.dvec3.Ones;
			const double metallic = 0.0;

			var height = normal;
			// Both branches share albedo, height and cutout; the emitting one uses basic
			// reflection settings without metallic.
			if (emission)
			{
				return new SelfIlluminatedMaterial
				{
					Albedo = CreateAlbedoSettings(baseColor, albedoMask, tint),
					Reflection = this.CreateBasicReflectionSettings(roughnessTex, surface, reflectivity),
					Height = height,
					Transparency = CreateMaskTrasparencySettings(cutout),

					Illumination = CreateIlluminationSettings(illuminationColor, illumination)
				};
			}

			return new DefaultMaterial
			{
				Albedo = CreateAlbedoSettings(baseColor, albedoMask, GlmSharp.dvec3.Ones),
				Reflection = this.CreateFullReflectionSettings(roughnessTex, surface, reflectivity, metallic),
				Height = height,
				Transparency = CreateMaskTrasparencySettings(cutout)
			};
		}

		#endregion

		#region PrismTransparent

		/// <summary>
		/// Maps a Prism transparent asset onto a DefaultMaterial whose albedo and transmission tint
		/// both come from the colour adjusted for the absorption distance, with opacity 0.2,
		/// surface normal height and cutout.
		/// </summary>
		private Material ParsePrismTransparentSchema(Document document, Asset asset)
		{
			var color = RevitMultiVersion.FindByName(asset, "transparent_color").ParseColor();
			var thickness = RevitMultiVersion.FindByName(asset, "transparent_distance").ParseDistance();
			var refraction = RevitMultiVersion.FindByName(asset, "transparent_ior").ParseDouble();
			var roughnessTex = ParseTexture(document, RevitMultiVersion.FindByName(asset, "surface_roughness"));
			double? roughnessTexFactor = null;
			if (roughnessTex == null)
			{
				roughnessTexFactor = RevitMultiVersion.FindByName(asset, "surface_roughness").ParseDouble();
			}

			var height = ParseHeightSettings(document, RevitMultiVersion.FindByName(asset, "surface_normal"));
			var cutout = ParseTexture(document, RevitMultiVersion.FindByName(asset, "surface_cutout"));

			// A missing colour gives white; a missing distance is treated as 1, which leaves the
			// colour almost unchanged.
			GlmSharp.dvec3 transparencyTintColor = color == null ? GlmSharp.dvec3.Ones : AdaptColorToAbsorptionDistance(color.Value, thickness ?? 1.0);
			var opacity = 0.2;
			var roughness = 0.5;
			var refractionIndex = roughnessTexFactor ?? 1.0;
			var specular = refraction ?? 1.0;

			// In these calls the surface roughness value (default 1) becomes the plain roughness,
			// 0.5 the specular, and transparent_ior (default 1) the refractive index.
			return new DefaultMaterial
			{
				Albedo = CreateColorAlbedoSettings(transparencyTintColor),
				Reflection = this.CreateFullReflectionSettings(roughnessTex, refractionIndex, roughness, 0.0),
				Height = height,

				Transparency = this.CreateTransparencySettings(cutout, opacity, specular, transparencyTintColor)
			};
		}

		/// <summary>
		/// Raises each channel to the power 1 / distance and clamps it to 0..1, so longer
		/// absorption distances push channels toward 1.
		/// </summary>
		private GlmSharp.dvec3 AdaptColorToAbsorptionDistance(GlmSharp.dvec3 color, double absorptionDistance)
		{
			double AdaptToAbsorptionDistance(double v)
			{
				const double epsilon = 0.0001;
				// The small epsilon keeps a zero channel above zero: with distance 2, a channel of
				// 0.25 gives sqrt(0.2501), about 0.5001, and 0 gives 0.01.
				var result = Math.Pow(v + epsilon, 1.0 / absorptionDistance);
				return Math.Min(1.0, Math.Max(0.0, result));
			}

			return new GlmSharp.dvec3(AdaptToAbsorptionDistance(color.r), AdaptToAbsorptionDistance(color.g), AdaptToAbsorptionDistance(color.b));
		}

		#endregion

		#region SolidGlass

		/// <summary>
		/// Builds a DefaultMaterial with white albedo and frosted-glass transparency tinted by a
		/// preset or custom transmittance colour times the tint, a metallic reflection, and an
		/// optional custom relief texture as height.
		/// </summary>
		private Material ParseSolidGlassSchema(Document document, Asset asset)
		{
			var transmittanceColor = RevitMultiVersion.FindByName(asset, "solidglass_transmittance").ParseEnum<GlazingTransmittanceColor>() ?? GlazingTransmittanceColor.Clear;
			GlmSharp.dvec3? customTransmittanceColor = null;
			if (transmittanceColor == GlazingTransmittanceColor.Custom)
			{
				customTransmittanceColor = RevitMultiVersion.FindByName(asset, "solidglass_transmittance_custom_color").ParseColor();
			}

			var reflectance = RevitMultiVersion.FindByName(asset, "solidglass_reflectance").ParseDouble();
			var refraction = RevitMultiVersion.FindByName(asset, "solidglass_refr_ior").ParseDouble();
			var glossiness = RevitMultiVersion.FindByName(asset, "solidglass_glossiness").ParseDouble();

			SolidGlassReliefPattern reliefPattern = RevitMultiVersion.FindByName(asset, "solidglass_bump_enable").ParseEnum<SolidGlassReliefPattern>() ?? SolidGlassReliefPattern.Off;
			ImageTexture customBumpTexture = null;
			if (reliefPattern == SolidGlassReliefPattern.Custom)
			{
				customBumpTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "solidglass_bump_map"));
			}

			double? bumpMapHeight = null;
			if (reliefPattern != SolidGlassReliefPattern.Off)
			{
				bumpMapHeight = RevitMultiVersion.FindByName(asset, "solidglass_bump_amount").ParseDouble();
			}

			var tinting = ParseTint(asset);

			var baseColorTransparency = GlmSharp.dvec3.Ones;
			// A preset colour comes from the shared glazing table; a Custom colour that cannot be
			// read falls back to white before tinting.
			var transparencyTint = transmittanceColor != GlazingTransmittanceColor.Custom ? ColorOf(transmittanceColor) : customTransmittanceColor ?? GlmSharp.dvec3.Ones;
			transparencyTint *= tinting;
			var specular = reflectance ?? 0.5;
			var metallic = 1;
			// Roughness takes solidglass_glossiness as read, or 1 when missing; the refractive
			// index defaults to 1.
			var roughness = glossiness ?? 1;
			var alphaTransparency = refraction ?? 1.0;

			// Transparency is always frosted glass with opacity 0, whatever the relief pattern or
			// glossiness.
			return new DefaultMaterial
			{
				Albedo = CreateColorAlbedoSettings(baseColorTransparency),
				Transparency = new FrostedGlassTransparencySettings
				{
					TintColor = transparencyTint,
                    Opacity = 0,
					RefractiveIndex = alphaTransparency
				},
				Reflection = CreateFullReflectionSettings(roughness, specular, metallic),
				Height = CreateUnspecifiedHeightSettings(customBumpTexture, bumpMapHeight ?? 0)
			};
		}

		#endregion

		#region Stone

		/// <summary>
		/// Builds a DefaultMaterial from the stone texture times the tint, finish-based roughness,
		/// and either the pattern or the bump texture as height; specular is 0.4 and metallic 0.
		/// </summary>
		private Material ParseStoneSchema(Document document, Asset asset)
		{
			var stoneColorTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "stone_color"));
			var stoneFinish = RevitMultiVersion.FindByName(asset, "stone_application").ParseEnum<StoneFinish>();
			var stoneBump = RevitMultiVersion.FindByName(asset, "stone_bump").ParseEnum<StoneBumpType>() ?? StoneBumpType.Off;
			ImageTexture bumpTexture = null;
			if (stoneBump == StoneBumpType.Custom)
			{
				bumpTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "stone_bump_map"));
			}

			double? bumpMapHeight = null;
			if (stoneBump != StoneBumpType.Off)
			{
				bumpMapHeight = RevitMultiVersion.FindByName(asset, "stone_bump_amount").ParseDouble();
			}

			var hasPattern = RevitMultiVersion.FindByName(asset, "stone_pattern").ParseBoolean();
			ImageTexture patternTexture = null;
			double? patternHeight = null;
			if (hasPattern == true)
			{
				patternTexture = ParseTexture(document, RevitMultiVersion.FindByName(asset, "stone_pattern_map"));
				patternHeight = RevitMultiVersion.FindByName(asset, "stone_pattern_amount").ParseDouble();
			}

			var tintColor = ParseTint(asset);

			// No plain stone colour is read, so without a texture the albedo is the tint alone.
			var albedoColor = GlmSharp.dvec3.Ones;
			var roughness = RoughnessOf(stoneFinish);
			const double specular = 0.4;
			const double metallic = 0.0;

			ImageTexture height;
			double normalMapGenerationHeight;
			if (patternTexture != null)
			{
				height = patternTexture;
				normalMapGenerationHeight = patternHeight ?? 0.0;
			}
			else
			{
				height = bumpTexture;
				normalMapGenerationHeight = bumpMapHeight ?? 0.0;
			}
			return new DefaultMaterial
			{
				Albedo = CreateAlbedoSettings(albedoColor, stoneColorTexture, tintColor),
				Reflection = CreateFullReflectionSettings(roughness, specular, metallic),
				Height = CreateUnspecifiedHeightSettings(height, normalMapGenerationHeight)
			};
		}

		/// <summary>
		/// Polished 0, glossy about 0.3, matte about 0.8, unfinished or missing 1.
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

		#region WallPaint

		/// <summary>
		/// Builds a DefaultMaterial from the paint colour times the tint with fixed roughness 0.7,
		/// specular 0.5 and metallic 0.
		/// </summary>
		private Material ParseWallPaintSchema(Document document, Asset asset)
		{
			var color = RevitMultiVersion.FindByName(asset, "wallpaint_color").ParseColor();
			var wallpaintFinish = RevitMultiVersion.FindByName(asset, "wallpaint_finish").ParseEnum<WallPaintFinish>();
			var wallpaintApplication = RevitMultiVersion.FindByName(asset, "wallpaint_application").ParseEnum<WallPaintApplication>();

			var tintColor = ParseTint(asset);

			var albedoColor = color ?? GlmSharp.dvec3.Ones;
			const double roughness = 0.7;
			const double specular = 0.5;
			const double metallic = 0.0;

			return new DefaultMaterial
			{
				Albedo = CreateColorAlbedoSettings(albedoColor, tintColor),
				Reflection = CreateFullReflectionSettings(roughness, specular, metallic)
			};
		}

		#endregion

		#region Water

		/// <summary>
		/// Builds a WaterMaterial whose colour, wave height, wave scale and caustics come from the
		/// water type's presets, adjusted by the type's colour choice, the tint and the bump
		/// amount.
		/// </summary>
		private Material ParseWaterSchema(Document document, Asset asset)
		{
			// A missing type is treated as a generic reflecting pool.
			var type = RevitMultiVersion.FindByName(asset, "water_type").ParseEnum<WaterType>() ?? WaterType.GenericReflectingPool;
			WaterColor? waterColor = null;
			GlmSharp.dvec3? color = null;
			// Swimming pools and reflecting pools never read a colour choice, so they fall back to
			// the reflecting-pool preset colour below.
			if (type != WaterType.SwimmingPool && type != WaterType.GenericReflectingPool)
			{
				waterColor = RevitMultiVersion.FindByName(asset, "water_tint_enable").ParseEnum<WaterColor>();
				if (waterColor == WaterColor.Custom)
				{
					color = RevitMultiVersion.FindByName(asset, "water_tint_color").ParseColor();
				}
			}

			double? bumpMapHeight = null;
			// Reflecting pools never read a bump amount, so their fixed 0.1 wave height below is
			// not overridden.
			if (type != WaterType.GenericReflectingPool)
			{
				bumpMapHeight = RevitMultiVersion.FindByName(asset, "water_bump_amount").ParseDouble();
			}

			// Read directly rather than through ParseTint, so a toggled tint without a readable
			// colour stays null and leaves the water colour untouched instead of multiplying by
			// white.
			var tintEnabled = RevitMultiVersion.FindByName(asset, "common_Tint_toggle").ParseBoolean();
			GlmSharp.dvec3? tintColor = null;
			if (tintEnabled == true)
			{
				tintColor = RevitMultiVersion.FindByName(asset, "common_Tint_color").ParseColor();
			}

			double waveHeight;
			double waveScale;
			double causticsIntensity;
			// Pond, lake and sea types share the ocean preset; swimming pools and any other value
			// use the generic water preset.
			switch (type)
			{
				case WaterType.GenericPondLake:
				case WaterType.GenericSeaOcean:
					var ocean = MaterialKeywordConstants.OceanMaterial;
					waveHeight = ocean.WaveHeight;
					waveScale = ocean.WaveScale;
					causticsIntensity = ocean.CausticsIntensity;
					break;
				case WaterType.GenericStreamRiver:
					var river = MaterialKeywordConstants.RiverMaterial;
					waveHeight = river.WaveHeight;
					waveScale = river.WaveScale;
					causticsIntensity = river.CausticsIntensity;
					break;
				case WaterType.GenericReflectingPool:
					waveHeight = 0.1;
					waveScale = 0.1;
					causticsIntensity = MaterialKeywordConstants.WaterMaterial.CausticsIntensity;
					break;
				default:
					var swimming = MaterialKeywordConstants.WaterMaterial;
					waveHeight = swimming.WaveHeight;
					waveScale = swimming.WaveScale;
					causticsIntensity = swimming.CausticsIntensity;
					break;
			}

			// Priority: the custom colour, then the chosen preset, then the reflecting-pool
			// preset; a Custom choice with no readable colour maps to white through ColorOf.
			GlmSharp.dvec3 waterColorValue;
			if (color != null)
			{
				waterColorValue = color.Value;
			}
			else if (waterColor != null)
			{
				waterColorValue = ColorOf(waterColor.Value);
			}
			else
			{
				waterColorValue = ColorOf(WaterColor.GenericReflectingPool);
			}

			// For pools the tint replaces the water colour outright; for natural water it
			// multiplies the preset.
			if (tintColor != null)
			{
				if (type == WaterType.SwimmingPool || type == WaterType.GenericReflectingPool)
				{
					waterColorValue = tintColor.Value;
				}
				else
				{
					waterColorValue *= tintColor.Value;
				}
			}

			// A bump amount overrides the preset wave height and recomputes caustics: 0.5 gives
			// wave height 0.1 and caustics 0.15 + 0.8 × 0.1 = 0.23.
			if (bumpMapHeight != null)
			{
				waveHeight = bumpMapHeight.Value / 5.0;
				causticsIntensity = 0.15f + 0.8f * waveHeight;
			}

			return new WaterMaterial
			{
				CausticsIntensity = causticsIntensity,
				WaterColor = waterColorValue,
				WaveHeight = waveHeight,
				WaveScale = waveScale
			};
		}

		/// <summary>
		/// Stream and pond colours are identical; Custom and unknown values return white.
		/// </summary>
		private static GlmSharp.dvec3 ColorOf(WaterColor color)
		{
			switch (color)
			{
				case WaterColor.Tropical:
					return new GlmSharp.dvec3(0.9, 1.0, 0.98);
				case WaterColor.AlgaeGreen:
					return new GlmSharp.dvec3(0.75, 1.0, 0.82);
				case WaterColor.MurkyBrown:
					return new GlmSharp.dvec3(1.0, 0.59, 0.27);
				case WaterColor.GenericReflectingPool:
					return new GlmSharp.dvec3(1.0, 1.0, 1.0);
				case WaterColor.GenericStreamRiver:
					return new GlmSharp.dvec3(0.8, 1.0, 0.95);
				case WaterColor.GenericPondLake:
					return new GlmSharp.dvec3(0.8, 1.0, 0.95);
				case WaterColor.GenericSeaOcean:
					return new GlmSharp.dvec3(0.81, 1.0, 0.92);
				default:
					return GlmSharp.dvec3.Ones;
			}
		}

		#endregion

		#region Common settings

		/// <summary>
		/// A missing colour starts as white; a temperature multiplies it componentwise by
		/// ColorUtils.GetRgbFromTemperature after narrowing to float, and a missing temperature
		/// leaves it unchanged.
		/// </summary>
		private static GlmSharp.dvec3 ScaleWithTemperature(GlmSharp.dvec3? color, double? temperature)
		{
			GlmSharp.dvec3 result = color ?? GlmSharp.dvec3.Ones;
			if (temperature != null)
			{
				result *= ColorUtils.GetRgbFromTemperature((float)temperature.Value);
			}

			return result;
		}

		private static AlbedoSettings CreateColorAlbedoSettings(GlmSharp.dvec3 albedoColor)
		{
			return new ColorAlbedoSettings
			{
				Color = albedoColor
			};
		}

		/// <summary>
		/// Multiplies componentwise, so a white tint leaves the colour unchanged.
		/// </summary>
		private static AlbedoSettings CreateColorAlbedoSettings(GlmSharp.dvec3 albedoColor, GlmSharp.dvec3 tintColor)
		{
			return new ColorAlbedoSettings
			{
				Color = albedoColor * tintColor
			};
		}

		/// <summary>
		/// Chooses one of three albedo forms: a plain colour times the tint when there is no
		/// texture, a texture with tint when the fade is exactly 1, and otherwise a coloured
		/// texture carrying the tinted colour and the fade.
		/// </summary>
		private static AlbedoSettings CreateAlbedoSettings(GlmSharp.dvec3 albedoColor, ImageTexture albedoTexture, GlmSharp.dvec3 tintColor, double albedoImageFade = 1)
		{
			if (albedoTexture == null)
			{
				return CreateColorAlbedoSettings(albedoColor, tintColor);
			}
			// The comparison is exact, so a fade of 0.9999 already produces a coloured texture
			// albedo.
			if(albedoImageFade == 1)
			{
				return new TextureAlbedoSettings
				{
					Texture = albedoTexture,
					TintColor = tintColor
				};
			}
			else
			{
				return new ColoredTextureAlbedoSettings
				{
					Texture = albedoTexture,
					TintColor = tintColor,
					Color = albedoColor * tintColor,
					ImageFade = albedoImageFade
				};
			}
		}

		/// <summary>
		/// Returns null without a texture, so callers can pass an absent pattern or bump texture
		/// straight through; the optional displacement height is stored as given, including null.
		/// </summary>
		private HeightSettings CreateUnspecifiedHeightSettings(ImageTexture heightTexture, double height, double? upgradedBumpToDisplacementHeight = null)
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

		private static BasicReflectionSettings CreateBasicReflectionSettings(double roughness, double specular)
		{
			return new BasicReflectionSettings
			{
				Roughness = new PlainRoughnessSettings()
				{
					Roughness = roughness
				},
				Specular = specular
			};
		}

		/// <summary>
		/// A roughness texture replaces the plain value entirely; the numeric roughness is ignored
		/// whenever a texture is passed.
		/// </summary>
		private BasicReflectionSettings CreateBasicReflectionSettings(ImageTexture roughnessTexture, double roughness, double specular)
		{
			RoughnessSettings roughnessSettings;
			if (roughnessTexture != null)
			{
				roughnessSettings = new TextureRoughnessSettings()
				{
					RoughnessTexture = roughnessTexture
				};
			}
			else
			{
				roughnessSettings = new PlainRoughnessSettings()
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

		private static FullReflectionSettings CreateFullReflectionSettings(double roughness, double specular, double metallic = 0.0)
		{
			return new FullReflectionSettings
			{
				Roughness = new PlainRoughnessSettings()
				{
					Roughness = roughness
				},
				Specular = specular,
				Metallic = metallic
			};
		}

		/// <summary>
		/// Same texture-over-value rule as the basic overload, with metallic added and defaulting
		/// to 0.
		/// </summary>
		private FullReflectionSettings CreateFullReflectionSettings(ImageTexture roughnessTexture, double roughness, double specular, double metallic = 0.0)
		{
			RoughnessSettings roughnessSettings;
			if (roughnessTexture != null)
			{
				roughnessSettings = new TextureRoughnessSettings()
				{
					RoughnessTexture = roughnessTexture
				};
			}
			else
			{
				roughnessSettings = new PlainRoughnessSettings()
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
		/// Without a texture the choice is frosted glass when requested, otherwise alpha
		/// transparency or null for full opacity; with a texture, exactly full opacity gives a
		/// plain mask and anything else a transparency texture with opacity, refraction and tint.
		/// </summary>
		private TransparencySettings CreateTransparencySettings(ImageTexture transparencyTexture, double opacity, double refractiveIndex, GlmSharp.dvec3 tintColor, bool isFrostedGlass = false)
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
			// Exact comparison: opacity 0.999 still produces a transparency texture rather than a
			// mask.
			if(opacity == 1)
			{
				return new MaskTextureTransparencySettings
				{
					MaskTexture = transparencyTexture
				};
			}

			return new TransparencyTextureTransparencySettings
			{
				TransparencyTexture = transparencyTexture,
				Opacity = opacity,
				RefractiveIndex = refractiveIndex,
				TintColor = tintColor
			};
		}

		/// <summary>
		/// Returns null for an opacity of exactly 1, so opaque materials carry no transparency
		/// settings at all.
		/// </summary>
		private static TransparencySettings CreateTransparencySettings(double opacity, double refractiveIndex, GlmSharp.dvec3 tintColor)
		{
			if (opacity == 1)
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
		/// Null in, null out, so callers can assign an absent cutout directly.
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

		private IlluminationSettings CreateIlluminationSettings(GlmSharp.dvec3 color, double strength)
		{
			return new IlluminationSettings
			{
				Color = color,
				Strength = strength
			};
		}

		#endregion

		#region Schema enums

		/// <summary>
		/// Values read from bumpmap_Type; only Bump and Normal produce height settings in
		/// ParseHeightSettings.
		/// </summary>
		private enum BumpMapType
		{
			Bump = 0,
			Normal = 1
		}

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

		private enum ConcreteFinish
		{
			BroomStraight = 0,
			BroomCurved = 1,
			Smooth = 2,
			Polished = 3,
			StampedCustom = 4
		}

		private enum ConcreteSealant
		{
			None = 0,
			Epoxy = 1,
			Acrylic = 2
		}

		private enum ConcreteWeathering
		{
			Off = 0,
			Automatic = 1,
			CustomImage = 2
		}

		/// <summary>
		/// Shared by the glazing and solid glass parsers; Custom is the only value that reads a
		/// user colour, and it has no preset in ColorOf.
		/// </summary>
		private enum GlazingTransmittanceColor
		{
			Clear = 0,
			Green = 1,
			Gray = 2,
			Blue = 3,
			BlueGreen = 4,
			Bronze = 5,
			Custom = 6
		}

		private enum HardwoodApplication
		{
			Flooring = 0,
			Furniture = 1
		}

		private enum HardwoodFinish
		{
			GlossyVarnish = 0,
			SemiGlossVarnish = 1,
			SatinVarnish = 2,
			Unfinished = 3
		}

		/// <summary>
		/// Only Custom reads its own texture; BasedOnWoodGrain reuses the wood colour texture as a
		/// bump map.
		/// </summary>
		private enum HardwoodReliefPattern
		{
			Off = 0,
			BasedOnWoodGrain = 1,
			Custom = 2
		}

		private enum MasonryFinish
		{
			Glossy = 0,
			Matte = 1,
			Unfinished = 2
		}

		private enum MasonryType
		{
			Cmu = 0,
			Masonry = 1
		}

		private enum MetalFinish
		{
			Polished = 0,
			SemiPolished = 1,
			Satin = 2,
			Brushed = 3
		}

		private enum MetalPattern
		{
			Off = 0,
			Knurl = 1,
			DiamondPlate = 2,
			CheckerPlate = 3,
			CustomImage = 4
		}

		private enum MetalPerforations
		{
			Off = 0,
			StaggeredCircles = 1,
			StraightCircles = 2,
			Squares = 3,
			Grecian = 4,
			Cloverleaf = 5,
			Hexagon = 6,
			Custom = 7
		}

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

		private enum MetallicPaintFinish
		{
			Smooth = 0,
			OrangePeel = 1
		}

		private enum MetallicPaintPearl
		{
			Off = 0,
			Chromatic = 1,
			SecondColor = 2
		}

		/// <summary>
		/// ParseMetallicPaintSchema distinguishes only CarPaint, which selects the clearcoat
		/// material, from all other values.
		/// </summary>
		private enum MetallicPaintTopCoat
		{
			CarPaint = 0,
			Chrome = 1,
			Matte = 2,
			Custom = 3
		}

		private enum PlasticVinylFinish
		{
			Polished = 0,
			Glossy = 1,
			Matte = 2
		}

		private enum PlasticVinylType
		{
			PlasticSolid = 0,
			PlasticTransparent = 1,
			Vinyl = 2
		}

		private enum SolidGlassReliefPattern
		{
			Off = 0,
			Rippled = 1,
			Wavy = 2,
			Custom = 3
		}

		private enum StoneBumpType
		{
			Off = 0,
			PolishedGranite = 1,
			StoneWall = 2,
			GlossyMarble = 3,
			Custom = 4
		}

		private enum StoneFinish
		{
			Polished = 0,
			Glossy = 1,
			Matte = 2,
			Unfinished = 3
		}

		private enum WallPaintApplication
		{
			Roller = 0,
			Brush = 1,
			Spray = 2
		}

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
		/// Both the water colour choice and the fallback in ParseWaterSchema use these members;
		/// Custom has no preset and maps to white.
		/// </summary>
		private enum WaterColor
		{
			Tropical = 0,
			AlgaeGreen = 1,
			MurkyBrown = 2,
			GenericReflectingPool = 3,
			GenericStreamRiver = 4,
			GenericPondLake = 5,
			GenericSeaOcean = 6,
			Custom = 7
		}

		/// <summary>
		/// GenericReflectingPool doubles as the default for a missing type and, with SwimmingPool,
		/// skips the colour choice.
		/// </summary>
		private enum WaterType
		{
			SwimmingPool = 0,
			GenericReflectingPool = 1,
			GenericStreamRiver = 2,
			GenericPondLake = 3,
			GenericSeaOcean = 4
		}

		#endregion
	}
}
