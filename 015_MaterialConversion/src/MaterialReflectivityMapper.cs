/*
 * Maps reflectivity between a MaterialDefinition's roughness, specular, metallic and emissive
 * values and the resource's ReflectivityShader. When a roughness texture exists,
 * PushReflectivityShader uses a textured provider. Otherwise it updates the current provider in
 * place, or falls back to a FlatMaterialProvider. PullReflectivityShader reads the current
 * provider back and passes most values through MathUtil.Clamp. Some providers store reflection as
 * 1 minus roughness, while others store roughness and metallic directly, so each push case must
 * match its pull counterpart.
 */
namespace MaterialConversion
{
	public static class MaterialReflectivityMapper
	{
		public static void PushReflectivityShader(MaterialDefinition eMaterial, Material vcwMaterial)
		{
			// A default provider is kept and only the roughness texture is copied to Attached,
			// which must be non-null here.
			if (vcwMaterial.ReflectivityShader is DefaultMaterialProvider)
			{
				vcwMaterial.Attached.RoughnessTexture = eMaterial.RoughnessTexture;
				return;
			}

			if (eMaterial.RoughnessTexture != null)
			{
				// An existing textured provider is reused rather than replaced.
				var reflectivity = vcwMaterial.ReflectivityShader as ReflectiveTexturedProvider
					?? new ReflectiveTexturedProvider();

				// Reflection is the inverse of roughness: roughness 0.3 gives reflection 0.7, and
				// the pull side's 1 - Reflection restores 0.3.
				reflectivity.Reflection = 1d - eMaterial.Roughness;
				reflectivity.Blurriness = eMaterial.Specular;
				reflectivity.ImageBuffer = eMaterial.RoughnessTexture;

				vcwMaterial.ReflectivityShader = reflectivity;
			}
			else
			{
				switch (vcwMaterial.ReflectivityShader)
				{
					case GlossyProvider glossy:
					{
						glossy.Blurriness = eMaterial.Specular;
						glossy.Reflection = 1d - eMaterial.Roughness;
						break;
					}

					case EmissiveProvider emissive:
					{
						// Brightness is written through UnitScale.LogScale, and the pull side
						// reads it back through UnitScale.ComputeScaleSmall.
						emissive.Brightness = UnitScale.LogScale(eMaterial.EmissiveStrength);
						break;
					}

					case BlurryProvider blurry:
					{
						blurry.Blurriness = eMaterial.Specular;
						break;
					}

					case RoughGlossyProvider roughGlossy:
					{
						roughGlossy.Blurriness = eMaterial.Specular;
						roughGlossy.Roughness = eMaterial.Roughness;
						// This provider keeps roughness directly and uses Reflection for metallic,
						// unlike GlossyProvider.
						roughGlossy.Reflection = eMaterial.Metallic;
						break;
					}

					case RoughReflectiveProvider roughReflective:
					{
						roughReflective.Roughness = eMaterial.Roughness;
						roughReflective.Reflection = eMaterial.Metallic;
						break;
					}

					case TransparentGlossyProvider transparentGlossy:
					{
						transparentGlossy.Blurriness = eMaterial.Specular;
						transparentGlossy.Reflection = eMaterial.Metallic;
						break;
					}

					// Any other provider, when there is no roughness texture, is replaced by a
					// FlatMaterialProvider.
					default:
					{
						vcwMaterial.ReflectivityShader = new FlatMaterialProvider();
						break;
					}
				}
			}
		}

		public static void PullReflectivityShader(Material vcwMaterial, MaterialDefinition eMaterial)
		{
			// There is no default case, so a provider not listed here leaves the definition
			// unchanged.
			switch (vcwMaterial.ReflectivityShader)
			{
				case ReflectiveTexturedProvider reflectiveTextured:
				{
					eMaterial.Roughness = 1d - MathUtil.Clamp(reflectiveTextured.Reflection, 0d, 1d);
					eMaterial.Specular = MathUtil.Clamp(reflectiveTextured.Blurriness, 0d, 1d);
					eMaterial.RoughnessTexture = reflectiveTextured.ImageBuffer;
					eMaterial.RoughnessTextureParameters = TextureParameterHelper.GetOrDefaultParameters(vcwMaterial.Attached?.RoughnessTextureParameters);
					break;
				}

				case EmissiveProvider emissive:
				{
					eMaterial.EmissiveStrength = UnitScale.ComputeScaleSmall(Priority.Zero, emissive.Brightness);
					break;
				}

				case GlossyProvider glossy:
				{
					eMaterial.Roughness = 1d - MathUtil.Clamp(glossy.Reflection, 0d, 1d);
					eMaterial.Specular = MathUtil.Clamp(glossy.Blurriness, 0d, 1d);
					break;
				}

				case BlurryProvider blurry:
				{
					eMaterial.Specular = MathUtil.Clamp(blurry.Blurriness, 0d, 1d);
					break;
				}

				case RoughGlossyProvider roughGlossy:
				{
					eMaterial.Roughness = MathUtil.Clamp(roughGlossy.Roughness, 0d, 1d);
					eMaterial.Specular = MathUtil.Clamp(roughGlossy.Blurriness, 0d, 1d);
					eMaterial.Metallic = MathUtil.Clamp(roughGlossy.Reflection, 0d, 1d);
					break;
				}

				case RoughReflectiveProvider roughReflective:
				{
					// A negative stored value falls back to the render default. For example,
					// Roughness -1 gives RenderDefaults.MaterialRoughness, while 0.4 goes through
					// Clamp.
					eMaterial.Roughness = roughReflective.Roughness >= 0d
						? MathUtil.Clamp(roughReflective.Roughness, 0d, 1d)
						: RenderDefaults.MaterialRoughness;
					eMaterial.Metallic = roughReflective.Reflection >= 0d
						? MathUtil.Clamp(roughReflective.Reflection, 0d, 1d)
						: RenderDefaults.MaterialMetallic;
					break;
				}

				case TransparentGlossyProvider transparentGlossy:
				{
					eMaterial.Specular = MathUtil.Clamp(transparentGlossy.Blurriness, 0d, 1d);
					eMaterial.Metallic = MathUtil.Clamp(transparentGlossy.Reflection, 0d, 1d);
					break;
				}
			}
		}
	}
}
