/*
 * Converts transparency between the resource's TransparencyShader and a MaterialDefinition's mask
 * texture, opacity, tint and index of refraction. PullTransparencyShader copies whatever the
 * current source holds. When a mask texture exists, PushTransparencyShader picks an image-based
 * source. Otherwise it updates a transmission, color or opacity source in place and replaces any
 * other source with a MaskSource.
 */
namespace MaterialConversion
{
	public static class MaterialTransparencyMapper
	{
		internal const double UnitValue = 1d;

		public static void PullTransparencyShader(Material resource, MaterialDefinition material)
		{
			switch (resource.TransparencyShader)
			{
				case ColorSource colorSource:
				{
					var brightness = MathUtil.Clamp(colorSource.Brightness, 0d, 1d);
					material.TintColor = ColorMath.ScaleColor(colorSource.Color, brightness);
					break;
				}

				case ImageOpacitySource imageOpacity:
				{
					material.MaskTexture = imageOpacity.ImageBuffer;
					material.MaskTextureParameters = TextureParameterHelper.GetOrDefaultParameters(resource.Attached?.MaskTextureParameters);
					break;
				}

				case RefractionSource refraction:
				{
					material.MaskTexture = refraction.ImageBuffer;
					material.MaskTextureParameters = TextureParameterHelper.GetOrDefaultParameters(resource.Attached?.MaskTextureParameters);
					material.IndexOfRefraction = MathUtil.Clamp(refraction.Refraction, 1d, 2.5);
					break;
				}

				case TransmissionSource transmission:
				{
					// Transmission and opacity are complements: transmission 0.25 gives opacity
					// 0.75, and the push side writes 1 - Opacity back.
					material.Opacity = 1d - MathUtil.Clamp(transmission.Transmission, 0d, 1d);
					material.IndexOfRefraction = MathUtil.Clamp(transmission.Refraction, 1d, 2.5);
					material.TintColor = transmission.Color;
					break;
				}

				case OpacitySource opacity:
				{
					material.Opacity = MathUtil.Clamp(opacity.Opacity, 0d, 1d);
					break;
				}
			}
		}

		public static void PushTransparencyShader(MaterialDefinition material, Material resource)
		{
			// A NoneSource is kept and only the mask texture is copied to Attached, which must be
			// non-null here.
			if (resource.TransparencyShader is NoneSource)
			{
				resource.Attached.MaskTexture = material.MaskTexture;
				return;
			}

			if (material.MaskTexture != null)
			{
				if (resource.TransparencyShader is RefractionSource refraction)
				{
					refraction.ImageBuffer = material.MaskTexture;
					refraction.Refraction = material.IndexOfRefraction;
				}
				else if (resource.TransparencyShader is ImageOpacitySource imageOpacity)
				{
					imageOpacity.ImageBuffer = material.MaskTexture;
				}
				else
				{
					// Any other source is replaced by an image opacity source carrying the default
					// opacity.
					resource.TransparencyShader = new ImageOpacitySource { ImageBuffer = material.MaskTexture, Opacity = RenderDefaults.MaterialOpacity };
				}
			}
			else
			{
				switch (resource.TransparencyShader)
				{
					case TransmissionSource transmission:
						{
							transmission.Color = material.TintColor;
							transmission.Transmission = 1d - material.Opacity;
							transmission.Refraction = material.IndexOfRefraction;

							break;
						}

					case ColorSource colorSource:
						{
							// Reset to 1 because the pull side has already folded the brightness
							// into TintColor.
							colorSource.Brightness = 1d;
							colorSource.Color = material.TintColor;

							break;
						}

					case OpacitySource opacity:
						{
							opacity.Opacity = material.Opacity;

							break;
						}

					default:
						{
							// Without a mask texture, any source not listed above is replaced by a
							// MaskSource.
							resource.TransparencyShader = new MaskSource();

							break;
						}
				}
			}
		}
	}
}
