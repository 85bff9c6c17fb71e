/*
 * Each host transparency shader marshals itself into a TransparencyShader that holds its type and
 * only the values that type uses. dvec3 colours are wrapped in the marshaling Color type, and
 * images in RawFileContentImage.
 */
using Eltador.Sollavex.Plugin.Api.Marshaling;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Models
{
    // The host's transparency shaders.

    public class NoneTransparencyShader : ITransparencyShader
    {
        public TransparencyShader Marshal() => new(TransparencyShaderType.None);
    }

    public class UnsupportedTransparencyShader : ITransparencyShader
    {
        public TransparencyShader Marshal() => new(TransparencyShaderType.Unsupported);
    }

    public class PlainTransparencyShader : ITransparencyShader
    {
        public double Opacity { get; set; }

        public TransparencyShader Marshal() => new(TransparencyShaderType.Plain, opacity: Opacity);
    }

    public class ColorTransparencyShader : ITransparencyShader
    {
        public dvec3 Color { get; set; }
        public double Brightness { get; set; }

        /// <summary>
        /// Color pairs its colour with a brightness, while Glass pairs its colour with transmission
        /// and refraction.
        /// </summary>
        public TransparencyShader Marshal() =>
            new(TransparencyShaderType.Color, color: new Color(Color), brightness: Brightness);
    }

    public class GlassTransparencyShader : ITransparencyShader
    {
        public dvec3 Color { get; set; }
        public double Transmission { get; set; }
        public double Refraction { get; set; }

        public TransparencyShader Marshal() =>
            new(TransparencyShaderType.Glass, color: new Color(Color), transmission: Transmission, refraction: Refraction);
    }

    public class ImageTransparencyShader : ITransparencyShader
    {
        /// <summary>
        /// Image sends refraction with its image; ImageMask sends opacity with its image.
        /// </summary>
        public FileContentTexture? Image { get; set; }
        public double Refraction { get; set; }

        public TransparencyShader Marshal() =>
            new(TransparencyShaderType.Image, refraction: Refraction, image: new RawFileContentImage(Image));
    }

    public class ImageMaskTransparencyShader : ITransparencyShader
    {
        public FileContentTexture? Image { get; set; }
        public double Opacity { get; set; }

        public TransparencyShader Marshal() =>
            new(TransparencyShaderType.ImageMask, opacity: Opacity, image: new RawFileContentImage(Image));
    }
}
