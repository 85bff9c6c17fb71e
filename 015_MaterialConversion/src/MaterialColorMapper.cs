/*
 * Converts the color part of a material in both directions. ApplyColorSettings reads the
 * resource's ColorShader into a MaterialDefinition. PushColorShader writes a definition back: it
 * updates the existing shader in place while its kind still fits, and replaces it otherwise. Water
 * materials keep their color in WaterColor and all others in DiffuseColor, and SetColor and
 * GetColor make that choice. TransparentWhite stands for "no color": a null color is stored as it,
 * and pushing it back yields an EmptyColorShader.
 */
namespace MaterialConversion
{
	using System.Windows.Media;

	using MaterialType = Eltador.Materials.EltadorMaterialType;

	public static class MaterialColorMapper
	{
		internal const double UnitValue = 1d;

		public static readonly Color TransparentWhite = Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF);

		public static void ApplyColorSettings(Material resource, MaterialDefinition material, Color? placeholderColor)
		{
			switch (resource.ColorShader)
			{
				case SolidColorShader simpleColorShader:
				{
					// Brightness is folded into the stored color here, which is why the push side
					// resets Brightness to 1.
					var brightness = MathUtil.Clamp(simpleColorShader.Brightness, 0d, 1d);
					SetColor(material, ColorMath.ScaleColor(simpleColorShader.Color, brightness));
					material.DiffuseTexture = null;
					break;
				}

				case TintedImageShader tintedImageShader:
				{
					material.TintColor = ComputeTint(
						tintedImageShader.ColorFilterType,
						tintedImageShader.Color,
						placeholderColor,
						material.TintColor);
					material.DiffuseTexture = tintedImageShader.ImageBuffer;
					material.DiffuseTextureParameters = TextureParameterHelper.GetOrDefaultParameters(resource.Attached?.DiffuseTextureParameters);
					break;
				}

				case TexturedColorShader texturedColorShader:
				{
					SetColor(material, texturedColorShader.Color);
					material.DiffuseTexture = texturedColorShader.ImageBuffer;
					material.DiffuseTextureParameters = TextureParameterHelper.GetOrDefaultParameters(resource.Attached?.DiffuseTextureParameters);
					break;
				}

				case EmptyColorShader _:
				{
					// An empty shader takes the placeholder color, or TransparentWhite when none
					// is given, and leaves DiffuseTexture as it was.
					SetColor(material, placeholderColor);
					break;
				}
			}
		}

		/// <summary>
		/// Mirrors SetShaderColor. Secondary means "no tint" and yields the placeholder or
		/// TransparentWhite, and Tertiary carries an explicit tint. Any other kind, Primary
		/// included, keeps the tint the definition already holds.
		/// </summary>
		private static Color ComputeTint(LayerKind filterType, Color filter, Color? placeholderFilter, Color tint)
		{
			switch (filterType)
			{
				case LayerKind.Secondary:
				{
					return placeholderFilter ?? TransparentWhite;
				}

				case LayerKind.Tertiary:
				{
					return filter;
				}
			}

			return tint;
		}

		private static void SetColor(MaterialDefinition material, Color? color)
		{
			if (material.Type == MaterialType.Water)
			{
				material.WaterColor = color ?? TransparentWhite;
				return;
			}

			material.DiffuseColor = color ?? TransparentWhite;
		}

		public static void PushColorShader(MaterialDefinition eMat, Material vcwMat)
		{
			// A linked shader is kept as is and only the texture is copied to Attached, which must
			// be non-null here.
			if (vcwMat.ColorShader is LinkedColorShader)
			{
				vcwMat.Attached.DiffuseTexture = eMat.DiffuseTexture;
				return;
			}

			switch (vcwMat.ColorShader)
			{
				case TintedImageShader tintedImageShader:
				{
					// A tinted shader is reused only while a texture exists; otherwise control
					// drops to the rebuild below.
					if (eMat.DiffuseTexture != null)
					{
						tintedImageShader.ImageBuffer = eMat.DiffuseTexture;
						SetShaderColor(tintedImageShader, eMat.TintColor);
						return;
					}

					break;
				}

				case TexturedColorShader texturedColorShader:
				{
					texturedColorShader.Color = GetColor(eMat);
					texturedColorShader.ImageBuffer = eMat.DiffuseTexture;
					return;
				}

				case SolidColorShader solidColorShader:
				{
					if (eMat.DiffuseTexture == null)
					{
						// Reset to 1 because ApplyColorSettings has already scaled the stored
						// color by the brightness.
						solidColorShader.Brightness = 1d;
						solidColorShader.Color = GetColor(eMat);
						return;
					}

					break;
				}
			}

			if (eMat.DiffuseTexture != null)
			{
				vcwMat.ColorShader = new TintedImageShader { ImageBuffer = eMat.DiffuseTexture };

				SetShaderColor(vcwMat.ColorShader as TintedImageShader, eMat.TintColor);
				return;
			}

			// A definition with no color maps to an EmptyColorShader rather than to a solid shader
			// holding TransparentWhite.
			if (GetColor(eMat) == TransparentWhite)
			{
				vcwMat.ColorShader = new EmptyColorShader();
				return;
			}

			vcwMat.ColorShader = new SolidColorShader { Brightness = 1d, Color = GetColor(eMat) };
		}

		/// <summary>
		/// Encodes a tint as a filter type plus a color. RenderDefaults.SecondaryColor becomes
		/// Primary. TransparentWhite becomes Secondary with the default color stored, and any other
		/// color is kept with Tertiary.
		/// </summary>
		private static void SetShaderColor(TintedImageShader shader, Color color)
		{
			if (color == RenderDefaults.SecondaryColor)
			{
				shader.Color = RenderDefaults.SecondaryColor;
				shader.ColorFilterType = LayerKind.Primary;
			}
			else if (color == TransparentWhite)
			{
				shader.Color = RenderDefaults.SecondaryColor;
				shader.ColorFilterType = LayerKind.Secondary;
			}
			else
			{
				shader.Color = color;
				shader.ColorFilterType = LayerKind.Tertiary;
			}
		}

		private static Color GetColor(MaterialDefinition data)
		{
			return data.Type == MaterialType.Water
				? data.WaterColor
				: data.DiffuseColor;
		}
	}
}
