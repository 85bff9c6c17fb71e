/*
 * Maps CAD transparency shaders onto the fields of an intermediate material and back again.
 * UpdateFromTransparencyShader writes one shader's values into the target's Data and MaskTexture,
 * clamping them to fixed ranges. ConvertToTransparencyShader rebuilds a shader from those fields
 * and uses the old shader to pick the kind and to supply the colour argument and the mask opacity.
 * A mask texture on the intermediate material takes priority over the old shader's kind, except
 * for an unsupported shader.
 */
using Eltador.Cad.Materials;
using Eltador.ExtensionMethods;
using Eltador.Materials;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Material.Conversion
{
    public static class TransparencyShaderExtensions
    {
        /// <summary>
        /// This is the upper clamp for colour-shader brightness. The reverse conversion also
        /// reports it as the brightness, because the brightness has already been multiplied into
        /// TintColor.
        /// </summary>
        internal const double MaxBrightness = 1d;

        public static void UpdateFromTransparencyShader(
            this IntermediateFileContentMaterial target,
            ITransparencyShader transparencyShader,
            TextureParameters textureParameters)
        {
            // A shader kind not listed here, and null, leaves the target unchanged.
            switch (transparencyShader)
            {
                case ColorTransparencyShader colorShader:
                    // The brightness is baked into the tint. For example, a brightness of 1.4
                    // clamps to 1 and keeps the colour, while 0.5 halves it. Only the product is
                    // stored, so the brightness cannot be recovered on the way back.
                    var clamped = colorShader.Brightness.Clamp(0d, MaxBrightness);
                    target.Data.TintColor = colorShader.Color * clamped;
                    break;

                case ImageMaskTransparencyShader maskShader:
                    target.MaskTexture = maskShader.Image;
                    // Null parameters fall back to Default, so a mask set here always has
                    // parameters.
                    target.Data.MaskTextureParameters = textureParameters ?? TextureParameters.Default;
                    break;

                case ImageTransparencyShader imageShader:
                    target.MaskTexture = imageShader.Image;
                    target.Data.MaskTextureParameters = textureParameters ?? TextureParameters.Default;
                    // Refraction is clamped to the range 1 to 2.5, so 3.0 is stored as 2.5.
                    target.Data.IndexOfRefraction = imageShader.Refraction.Clamp(1d, 2.5);
                    break;

                case GlassTransparencyShader glassShader:
                    // Opacity is stored as the complement of the clamped transmission, so a
                    // transmission of 0.8 gives an opacity of 0.2.
                    target.Data.Opacity = 1d - glassShader.Transmission.Clamp(0d, 1d);
                    target.Data.IndexOfRefraction = glassShader.Refraction.Clamp(1d, 2.5);
                    target.Data.TintColor = glassShader.Color;
                    break;

                case PlainTransparencyShader plainShader:
                    target.Data.Opacity = plainShader.Opacity.Clamp(0d, 1d);
                    break;
            }
        }

        /// <summary>
        /// Example: an old mask shader with opacity 0.3 plus a mask texture returns a mask shader
        /// that keeps 0.3. An old image or mask shader whose mask texture is now null reaches the
        /// default case and becomes NoneTransparencyShader. A null old shader gives a mask shader
        /// with opacity 1 if a mask exists, and None otherwise.
        /// </summary>
        public static ITransparencyShader ConvertToTransparencyShader(this IntermediateFileContentMaterial intermediateMaterial, ITransparencyShader oldTransparencyShader)
        {
            if (oldTransparencyShader is UnsupportedTransparencyShader)
                return new UnsupportedTransparencyShader();

            if (intermediateMaterial.MaskTexture != null)
            {
                switch (oldTransparencyShader)
                {
                    case ImageTransparencyShader _:
                        return intermediateMaterial.ConvertToImageTransparencyShader();

                    case ImageMaskTransparencyShader maskShader:
                        return intermediateMaterial.ConvertToImageMaskTransparencyShader(maskShader.Opacity);

                    default:
                        return intermediateMaterial.ConvertToImageMaskTransparencyShader(1d);
                }
            }

            switch (oldTransparencyShader)
            {
                case GlassTransparencyShader glassShader:
                    return intermediateMaterial.Data.ConvertToGlassTransparencyShader(glassShader);

                case ColorTransparencyShader colorShader:
                    return intermediateMaterial.Data.ConvertToColorTransparencyShader(colorShader);

                case PlainTransparencyShader _:
                    return intermediateMaterial.Data.ConvertToPlainTransparencyShader();

                default:
                    return new NoneTransparencyShader();
            }
        }

        private static ImageTransparencyShader ConvertToImageTransparencyShader(this IntermediateFileContentMaterial intermediateMaterial)
        {
            return new ImageTransparencyShader
            {
                Image = intermediateMaterial.MaskTexture,
                Refraction = intermediateMaterial.Data.IndexOfRefraction
            };
        }

        private static ImageMaskTransparencyShader ConvertToImageMaskTransparencyShader(this IntermediateFileContentMaterial intermediateMaterial, double opacity)
        {
            return new ImageMaskTransparencyShader
            {
                Image = intermediateMaterial.MaskTexture,
                Opacity = opacity
            };
        }

        /// <summary>
        /// Transmission inverts the update's conversion, so an opacity of 0.2 gives back 0.8. The
        /// old glass shader supplies only the colour argument.
        /// </summary>
        private static GlassTransparencyShader ConvertToGlassTransparencyShader(this IntermediateMaterial intermediateMaterial, GlassTransparencyShader glass)
        {
            return new GlassTransparencyShader
            {
                Color = intermediateMaterial.TintColor.ToExplicitOrDefault(glass.Color),
                Transmission = 1d - intermediateMaterial.Opacity,
                Refraction = intermediateMaterial.IndexOfRefraction
            };
        }

        private static ColorTransparencyShader ConvertToColorTransparencyShader(this IntermediateMaterial intermediateMaterial, ColorTransparencyShader color)
        {
            return new ColorTransparencyShader
            {
                Brightness = MaxBrightness,
                Color = intermediateMaterial.TintColor.ToExplicitOrDefault(color.Color)
            };
        }

        /// <summary>
        /// Opacity is copied unchanged. It was already clamped to the range 0 to 1 when it was
        /// written from a plain shader.
        /// </summary>
        private static PlainTransparencyShader ConvertToPlainTransparencyShader(this IntermediateMaterial intermediateMaterial)
        {
            return new PlainTransparencyShader
            {
                Opacity = intermediateMaterial.Opacity,
            };
        }
    }
}
