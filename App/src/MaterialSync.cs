/*
 * Derives a material's RGB colour from an IAsset's properties. It uses a tier and preset lookup
 * that can fall back to an explicit colour, and can then apply a tint colour. Colour components
 * pass through ref floats, so each helper either overwrites the caller's values or leaves them
 * alone. The partial MaterialConverter also declares the applier delegate, its pairing with a
 * property name, gamma settings and the enums that property values are read into.
 */
using Autodesk.Revit.DB;
using System;
using Eltador.RendererApi;
using GlmSharp;

namespace App
{
	/// <summary>
	/// Groups an element id with the renderer material and UV mapping for it.
	/// </summary>
	public class MaterialAssignment
	{
		public ElementId Id { get; set; }
		public EltadorMaterial Material { get; set; }
		public UvMapping Position { get; set; }
	}


	public partial class MaterialConverter
	{
		/// <summary>
		/// The tier defaults to Tinted when absent, and only Light, Medium and Dark read a preset.
		/// For those tiers, a preset of Unspecified plus a readable colour property returns that
		/// colour early. Otherwise the preset's colour wins, then the tier's. For example, tier
		/// None leaves the preset null, so the tier supplies white (1,1,1). If both lookups give
		/// null, as with Light plus Unspecified and an unreadable colour, nothing more is assigned
		/// here.
		/// </summary>
		private void ResolveColor(IAsset asset, ref float red, ref float green, ref float blue)
		{
			PresetColor? preset = null;
			TintTier tier = ReadOptional<TintTier>(((AssetProperties)asset)[EmbeddedStrings.GetString(21094)]) ?? TintTier.Tinted;
			if (tier != TintTier.None && tier != TintTier.Tinted)
			{
				preset = ReadOptional<PresetColor>(((AssetProperties)asset)[EmbeddedStrings.GetString(21150)]);
				if (preset == PresetColor.Unspecified && TryReadColor(((AssetProperties)asset)[EmbeddedStrings.GetString(21185)], ref red, ref green, ref blue))
					return;
			}

			vec3? colour = GetPresetColor(preset) ?? GetPresetColor(tier);
			if (colour.HasValue)
			{
				red = colour.Value.r;
				green = colour.Value.g;
				blue = colour.Value.b;
			}
		}

		/// <summary>
		/// A false or null flag, or an unreadable tint, skips MultiplyColor and leaves the
		/// components unchanged.
		/// </summary>
		private void ApplyFallbackColor(IAsset asset, ref float red, ref float green, ref float blue)
		{
			if (ReadBool(((AssetProperties)asset)[EmbeddedStrings.GetString(17145)]) == true)
			{
				vec3 tint = vec3.Zero;
				if (TryReadColor(((AssetProperties)asset)[EmbeddedStrings.GetString(17182)], ref tint))
					MultiplyColor(tint, ref red, ref green, ref blue);
			}
		}

		/// <summary>
		/// Unspecified and any unlisted value return null, so callers can fall through to another
		/// source with ??.
		/// </summary>
		private static vec3? GetPresetColor(PresetColor? style)
		{
			switch (style)
			{
				case PresetColor.Mint: return new vec3(0.9f, 1.0f, 0.98f);
				case PresetColor.Green: return new vec3(0.75f, 1.0f, 0.82f);
				case PresetColor.Orange: return new vec3(1.0f, 0.59f, 0.27f);
				case PresetColor.White: return new vec3(1.0f, 1.0f, 1.0f);
				case PresetColor.Cyan: return new vec3(0.8f, 1.0f, 0.95f);
				case PresetColor.Aqua: return new vec3(0.8f, 1.0f, 0.95f);
				case PresetColor.Teal: return new vec3(0.81f, 1.0f, 0.92f);
				default: return null;
			}
		}

		/// <summary>
		/// Only None and Tinted map to a colour (white); other tiers depend on a preset or an
		/// explicit colour.
		/// </summary>
		private static vec3? GetPresetColor(TintTier tier)
		{
			if (tier == TintTier.None || tier == TintTier.Tinted)
				return GetPresetColor(PresetColor.White);
			return null;
		}

		/// <summary>
		/// Adds 0.0001, raises to 1/exponent and clamps to [0,1]. For example, exponent 2.2 on 0.5
		/// gives 0.5001^0.4545 ≈ 0.73.
		/// </summary>
		private static float ApplyGamma(float component, ref GammaSettings gamma)
		{
			double corrected = Math.Pow(component + 0.0001, 1f / gamma.exponent);
			return Math.Min(1f, Math.Max(0f, (float)corrected));
		}

		/// <summary>
		/// Pairs an applier with the name of its asset property; both are fixed at construction.
		/// </summary>
		private class ParameterMapping
		{
			private readonly MaterialApplier parser;
			private readonly string detectingProperty;

			public ParameterMapping(MaterialApplier parser, string detectingProperty)
			{
				this.parser = parser;
				this.detectingProperty = detectingProperty;
			}

			public MaterialApplier Parser
			{
				get { return parser; }
			}

			public string DetectingProperty
			{
				get { return detectingProperty; }
			}
		}

		private struct GammaSettings
		{
			public float exponent;
		}

		/// <summary>
		/// Material and textures are passed by ref, so an applier changes the caller's values
		/// directly.
		/// </summary>
		private delegate void MaterialApplier(Document document, IAsset asset, ref MaterialParameter material, ref TextureParams textures);

		private enum AlignmentMode
		{
			Default = 0,
			Center = 1,
			Stretch = 2,
		}

		private enum BumpMode
		{
			Default = 0,
			Bump = 1,
			Normal = 2,
			Displacement = 3,
			None = 4,
		}

		private enum RoughnessLevel
		{
			Smooth = 0,
			Polished = 1,
			Satin = 2,
		}

		private enum BlendMode
		{
			Normal = 0,
			Multiply = 1,
			Add = 2,
		}

		private enum FinishLevel
		{
			Smooth = 0,
			Polished = 1,
			Satin = 2,
			Matte = 3,
		}

		private enum AssetParameterType
		{
			Value = 0,
			Texture = 1,
		}

		private enum MapChannel
		{
			Polished = 0,
			Satin = 1,
			Matte = 2,
		}

		private enum ProjectionType
		{
			Default = 0,
			Planar = 1,
			Box = 2,
		}

		private enum EmissiveMode
		{
			Off = 0,
			Medium = 1,
			Satin = 2,
		}

		private enum AssetCategory
		{
			Silver = 0,
			Sage = 1,
			Charcoal = 2,
			Blue = 3,
			Aqua = 4,
			Brown = 5,
			None = 6,
		}

		private enum ReflectionMode
		{
			Smooth = 0,
			Soft = 1,
			Medium = 2,
			Rough = 3,
		}

		private enum BumpMode2
		{
			Default = 0,
			Normal = 1,
			Height = 2,
			Displacement = 3,
			Bump = 4,
		}

		private enum BumpMode3
		{
			Default = 0,
			Inverted = 1,
			None = 2,
		}

		private enum OpacitySource
		{
			Hidden = 0,
			Visible = 1,
		}

		private enum PresetColor
		{
			Mint = 0,
			Green = 1,
			Orange = 2,
			White = 3,
			Cyan = 4,
			Aqua = 5,
			Teal = 6,
			/// <summary>
			/// In ResolveColor this value triggers reading an explicit colour property instead of a
			/// table entry.
			/// </summary>
			Unspecified = 7,
		}

		private enum MaterialClass
		{
			Silver = 0,
			None = 1,
			Gray = 2,
			Copper = 3,
			Gold = 4,
			Bronze = 5,
			White = 6,
			Steel = 7,
		}

		private enum ShadingModel
		{
			Flat = 0,
			Phong = 1,
			Hidden = 2,
			Smooth = 3,
			Unlit = 4,
		}

		private enum CullMode
		{
			Back = 0,
			Front = 1,
		}

		private enum ReflectionMode2
		{
			None = 0,
			Low = 1,
			Medium = 2,
			High = 3,
			Ultra = 4,
			Mirror = 5,
		}

		/// <summary>
		/// None and Tinted resolve to white in GetPresetColor; Light, Medium and Dark defer to a
		/// preset.
		/// </summary>
		private enum TintTier
		{
			None = 0,
			Tinted = 1,
			Light = 2,
			Medium = 3,
			Dark = 4,
		}

		private enum TextureMode
		{
			Tiled = 0,
			Clamped = 1,
		}

		private enum DisplayMode
		{
			Off = 0,
			Gray = 1,
			Satin = 2,
			Enabled = 3,
		}

		private enum BumpSource
		{
			Default = 0,
			FromDiffuse = 1,
			None = 2,
		}

		private enum BumpSource2
		{
			Image = 0,
			Color = 1,
			Noise = 2,
		}

		private enum FilterMode
		{
			Default = 0,
			Linear = 1,
			Inverted = 2,
			None = 3,
		}

		private enum RenderQuality
		{
			Glossy = 0,
			Satin = 1,
			Matte = 2,
			Rough = 3,
		}

		private enum PreviewScale
		{
			Default = 0,
			Small = 1,
			Large = 2,
		}

		private enum MaterialGroup
		{
			Default = 0,
			Generic = 1,
			Metal = 2,
			Glass = 3,
			Water = 4,
			Stone = 5,
			Wood = 6,
			Alpha = 7,
		}

		private enum EdgeMode
		{
			Hard = 0,
			Soft = 1,
		}
	}
}
