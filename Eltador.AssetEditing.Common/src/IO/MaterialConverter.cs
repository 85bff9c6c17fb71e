/*
 * Converts materials in both directions between ExchangeableMaterial and GltfMaterial. ToGltf
 * builds a GltfMaterial field by field: it stores the material type and bump map type as integers
 * and widens three-component colors to four components. ToExchangeableMaterial reverses this: it
 * decodes those integers and cuts colors back to three components. Textures, grass parameters and
 * water parameters go through paired ToGltf and ToExchangeable overloads, each of which returns
 * null for null input. The class is static and holds no fields, so its methods can be called in
 * any order.
 */
using System;
using System.Linq;
using Eltador.AssetEditing.Gltf;
using Eltador.ExchangeableMaterials;
using Eltador.Materials;

namespace Eltador.AssetEditing.Common.IO
{
	public static class MaterialConverter
	{
		/// <summary>
		/// Diffuse color and Opacity merge into a single four-component albedo color, which falls
		/// back to black with that opacity when the diffuse color is missing. Tint color becomes
		/// null in that case instead. Missing textures, grass or water parameters stay null.
		/// </summary>
		public static GltfMaterial ToGltf(ExchangeableMaterial exchangeableMaterial)
		{
			return new GltfMaterial
			{
				Name = exchangeableMaterial.Name,
				Type = MapExchangeableMaterialTypeToInt(exchangeableMaterial.Type),
				DoubleSided = exchangeableMaterial.DoubleSided,
				AlbedoColor = ToGltf(exchangeableMaterial.DiffuseColor, exchangeableMaterial.Opacity),
				AlbedoTexture = ToGltf(exchangeableMaterial.DiffuseTexture),
				ImageFade = exchangeableMaterial.ImageFade,
				MaskTexture = ToGltf(exchangeableMaterial.MaskTexture),
				TintColor = ToGltf(exchangeableMaterial.TintColor),
				IsSolidGlass = exchangeableMaterial.IsSolidGlass,
				EmissiveColor = exchangeableMaterial.EmissiveColor,
				EmissiveStrength = exchangeableMaterial.EmissiveStrength,
				BumpTexture = ToGltf(exchangeableMaterial.BumpTexture),
				BumpMapType = MapExchangeableBumpMapTypeToInt(exchangeableMaterial.BumpMapType),
				BumpAmount = exchangeableMaterial.BumpAmount,
				Roughness = exchangeableMaterial.Roughness,
				RoughnessTexture = ToGltf(exchangeableMaterial.RoughnessTexture),
				Metallic = exchangeableMaterial.Metallic,
				Specular = exchangeableMaterial.Specular,
				RefractiveIndex = exchangeableMaterial.Refraction,
				GrassParams = ToGltf(exchangeableMaterial.GrassParameters),
				WaterParams = ToGltf(exchangeableMaterial.WaterParameters)
			};
		}

		/// <summary>
		/// Opacity is read from the glTF material's own Opacity property, not from the albedo
		/// alpha. Each color passes through ToArray, which drops its fourth component.
		/// </summary>
		public static ExchangeableMaterial ToExchangeableMaterial(GltfMaterial gltfMaterial)
		{
			return new ExchangeableMaterial
			{
				Name = gltfMaterial.Name,
				Type = MapEltadorMaterialType(gltfMaterial.Type),
				DoubleSided = gltfMaterial.DoubleSided,
				DiffuseColor = ToArray(gltfMaterial.AlbedoColor),
				DiffuseTexture = ToExchangeable(gltfMaterial.AlbedoTexture),
				ImageFade = gltfMaterial.ImageFade,
				Opacity = gltfMaterial.Opacity,
				MaskTexture = ToExchangeable(gltfMaterial.MaskTexture),
				TintColor = ToArray(gltfMaterial.TintColor),
				IsSolidGlass = gltfMaterial.IsSolidGlass,
				EmissiveColor = ToArray(gltfMaterial.EmissiveColor),
				EmissiveStrength = gltfMaterial.EmissiveStrength,
				BumpTexture = ToExchangeable(gltfMaterial.BumpTexture),
				BumpMapType = MapEltadorBumpMapType(gltfMaterial.BumpMapType),
				BumpAmount = gltfMaterial.BumpAmount,
				Roughness = gltfMaterial.Roughness,
				RoughnessTexture = ToExchangeable(gltfMaterial.RoughnessTexture),
				Metallic = gltfMaterial.Metallic,
				Specular = gltfMaterial.Specular,
				Refraction = gltfMaterial.RefractiveIndex,
				GrassParameters = ToExchangeable(gltfMaterial.GrassParams),
				WaterParameters = ToExchangeable(gltfMaterial.WaterParams)
			};
		}

		/// <summary>
		/// Exchangeable Standard, and any value without a case here, maps to Standard.
		/// </summary>
		public static EltadorMaterialType MapExchangeableMaterialType(ExchangeableMaterialType type)
		{
			switch (type)
			{
				case ExchangeableMaterialType.Thin:
					return EltadorMaterialType.Thin;
				case ExchangeableMaterialType.Mapped:
					return EltadorMaterialType.Mapped;
				case ExchangeableMaterialType.SkyLight:
					return EltadorMaterialType.SkyLight;
				case ExchangeableMaterialType.Grass:
					return EltadorMaterialType.Grass;
				default:
					return EltadorMaterialType.Standard;
			}
		}

		/// <summary>
		/// Stored in the glTF material as the integer value of EltadorMaterialType, which
		/// MapEltadorMaterialType(int) casts back.
		/// </summary>
		private static int MapExchangeableMaterialTypeToInt(ExchangeableMaterialType type)
		{
			return (int)MapExchangeableMaterialType(type);
		}

		/// <summary>
		/// NormalObject and Thin both become Thin, so mapping the result back with
		/// MapExchangeableMaterialType gives Thin, not NormalObject.
		/// </summary>
		public static ExchangeableMaterialType MapEltadorMaterialType(EltadorMaterialType type)
		{
			switch (type)
			{
				case EltadorMaterialType.Thin:
				case EltadorMaterialType.NormalObject:
					return ExchangeableMaterialType.Thin;
				case EltadorMaterialType.Mapped:
					return ExchangeableMaterialType.Mapped;
				case EltadorMaterialType.SkyLight:
					return ExchangeableMaterialType.SkyLight;
				case EltadorMaterialType.Grass:
					return ExchangeableMaterialType.Grass;
				// Any Eltador type without a case here, including values cast from unknown
				// integers, becomes Standard.
				default:
					return ExchangeableMaterialType.Standard;
			}
		}

		/// <summary>
		/// A number with no matching enum member still casts without error, and the switch default
		/// then turns it into Standard.
		/// </summary>
		private static ExchangeableMaterialType MapEltadorMaterialType(int type)
		{
			return MapEltadorMaterialType((EltadorMaterialType)type);
		}

		/// <summary>
		/// Only 1 means Texture; 0, negatives and every other number give Procedural. This mirrors
		/// the overload below, which writes only 1 or 0.
		/// </summary>
		private static ExchangeableGrassTextureType MapGrassTextureType(int textureTypeFromGltf)
		{
			return textureTypeFromGltf == 1
				? ExchangeableGrassTextureType.Texture
				: ExchangeableGrassTextureType.Procedural;
		}

		private static int MapGrassTextureType(ExchangeableGrassTextureType texture)
		{
			return texture == ExchangeableGrassTextureType.Texture ? 1 : 0;
		}

		/// <summary>
		/// Placing the default label first does not change matching: a listed value still takes its
		/// own case, and None or any unlisted value returns None.
		/// </summary>
		public static ExchangeableBumpMapKind MapBumpMapKind(GltfBumpMapType type)
		{
			switch (type)
			{
				default:
					return ExchangeableBumpMapKind.None;
				case GltfBumpMapType.Height:
					return ExchangeableBumpMapKind.Height;
				case GltfBumpMapType.Mist:
					return ExchangeableBumpMapKind.Mist;
				case GltfBumpMapType.Normal:
					return ExchangeableBumpMapKind.Normal;
			}
		}

		/// <summary>
		/// None, and any kind without a case, maps to GltfBumpMapType.None.
		/// </summary>
		public static GltfBumpMapType MapExchangeableBumpMapType(ExchangeableBumpMapKind type)
		{
			switch (type)
			{
				default:
					return GltfBumpMapType.None;
				case ExchangeableBumpMapKind.Height:
					return GltfBumpMapType.Height;
				case ExchangeableBumpMapKind.Mist:
					return GltfBumpMapType.Mist;
				case ExchangeableBumpMapKind.Normal:
					return GltfBumpMapType.Normal;
			}
		}

		/// <summary>
		/// Stored as the integer value of GltfBumpMapType, which MapEltadorBumpMapType decodes by
		/// number.
		/// </summary>
		private static int MapExchangeableBumpMapTypeToInt(ExchangeableBumpMapKind type)
		{
			return (int)MapExchangeableBumpMapType(type);
		}

		/// <summary>
		/// For example, 2 gives Mist, while 0 or 7 gives None.
		/// </summary>
		private static ExchangeableBumpMapKind MapEltadorBumpMapType(int type)
		{
			switch (type)
			{
				case 1:
					return ExchangeableBumpMapKind.Height;
				case 2:
					return ExchangeableBumpMapKind.Mist;
				case 3:
					return ExchangeableBumpMapKind.Normal;
				default:
					return ExchangeableBumpMapKind.None;
			}
		}
		#region Conversions to GlTF

		/// <summary>
		/// The grass texture type is written as 1 for Texture and 0 for Procedural, which is the
		/// encoding MapGrassTextureType(int) reads back.
		/// </summary>
		internal static GltfGrassParams ToGltf(ExchangeableGrassParameters exchangeableGrassParameters)
		{
			if (exchangeableGrassParameters == null)
			{
				return null;
			}

			return new GltfGrassParams
			{
				GrassTextureType = MapGrassTextureType(exchangeableGrassParameters.GrassTextureType),
				GrassHeight = exchangeableGrassParameters.GrassHeight,
				GrassHeightVariation = exchangeableGrassParameters.GrassHeightVariation
			};
		}

		/// <summary>
		/// The water color is widened to four components with alpha 1.0, or becomes null if it has
		/// fewer than three components.
		/// </summary>
		internal static GltfWaterParams ToGltf(ExchangeableWaterParameters exchangeableWaterParameters)
		{
			if (exchangeableWaterParameters == null)
			{
				return null;
			}

			return new GltfWaterParams
			{
				WaterColor = ToGltf(exchangeableWaterParameters.WaterColor),
				CausticsIntensity = exchangeableWaterParameters.CausticsIntensity,
				OverrideWindSettings = exchangeableWaterParameters.OverrideWindSettings,
				WindDirection = exchangeableWaterParameters.WindDirection ?? new float[2],
				WaveHeight = exchangeableWaterParameters.WaveHeight,
				WaveScale = exchangeableWaterParameters.WaveScale
			};
		}

		/// <summary>
		/// The file is passed to the GltfMaterialTexture constructor, and it is read back as
		/// Filename in ToExchangeable; the other three properties are assigned one by one.
		/// </summary>
		internal static GltfMaterialTexture ToGltf(ExchangeableMaterialTexture exchangeableTexture)
		{
			if (exchangeableTexture == null)
			{
				return null;
			}

			var gltf = new GltfMaterialTexture(exchangeableTexture.File);
			gltf.Transformation = exchangeableTexture.Transformation;
			gltf.IsInverted = exchangeableTexture.IsInverted;
			gltf.Brightness = exchangeableTexture.Brightness;

			return gltf;
		}

		/// <summary>
		/// For example, [0.2, 0.4, 0.6] with opacity 0.5 gives [0.2, 0.4, 0.6, 0.5]. Any components
		/// after the third are dropped, and a null or short input gives [0, 0, 0, 0.5].
		/// </summary>
		internal static float[] ToGltf(float[] exchangeableColor, float opacity)
		{
			if (exchangeableColor == null || exchangeableColor.Length < 3)
			{
				return new[] { 0.0f, 0.0f, 0.0f, opacity };
			}

			var gltf = new float[4];
			gltf[0] = exchangeableColor[0];
			gltf[1] = exchangeableColor[1];
			gltf[2] = exchangeableColor[2];
			gltf[3] = opacity;

			return gltf;
		}

		/// <summary>
		/// Alpha is always set to 1.0, so [0.1, 0.2, 0.3] becomes [0.1, 0.2, 0.3, 1.0]. A null
		/// input, or one with fewer than three components, returns null.
		/// </summary>
		internal static float[] ToGltf(float[] exchangeableColor)
		{
			if (exchangeableColor == null || exchangeableColor.Length < 3)
			{
				return null;
			}

			return new[] { exchangeableColor[0], exchangeableColor[1], exchangeableColor[2], 1.0f };
		}
		#endregion

		#region Conversions from GlTF
		internal static ExchangeableGrassParameters ToExchangeable(GltfGrassParams gltfParams)
		{
			if (gltfParams == null)
			{
				return null;
			}

			return new ExchangeableGrassParameters
			{
				GrassTextureType = MapGrassTextureType(gltfParams.GrassTextureType),
				GrassHeight = gltfParams.GrassHeight,
				GrassHeightVariation = gltfParams.GrassHeightVariation
			};
		}

		/// <summary>
		/// The water color is cut to three components by ToArray, and a null wind direction becomes
		/// a two-element zero array.
		/// </summary>
		internal static ExchangeableWaterParameters ToExchangeable(GltfWaterParams gltfParams)
		{
			if (gltfParams == null)
			{
				return null;
			}

			return new ExchangeableWaterParameters
			{
				WaterColor = ToArray(gltfParams.WaterColor),
				CausticsIntensity = gltfParams.CausticsIntensity,
				OverrideWindSettings = gltfParams.OverrideWindSettings,
				WindDirection = gltfParams.WindDirection ?? new float[2],
				WaveHeight = gltfParams.WaveHeight,
				WaveScale = gltfParams.WaveScale
			};
		}

		internal static ExchangeableMaterialTexture ToExchangeable(GltfMaterialTexture gltfTexture)
		{
			if (gltfTexture == null)
			{
				return null;
			}

			return new ExchangeableMaterialTexture
			{
				File = gltfTexture.Filename,
				Transformation = gltfTexture.Transformation,
				IsInverted = gltfTexture.IsInverted,
				Brightness = gltfTexture.Brightness
			};
		}

		/// <summary>
		/// This keeps only the first three components, so [0.1, 0.2, 0.3, 0.5] becomes [0.1, 0.2,
		/// 0.3] and the alpha is lost. A null input, or one shorter than three, returns null.
		/// </summary>
		internal static float[] ToArray(float[] gltfArray)
		{
			if (gltfArray == null || gltfArray.Length < 3)
			{
				return null;
			}

			return gltfArray.Take(3).ToArray();
		}
		#endregion
	}
}
