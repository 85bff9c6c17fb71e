/*
 * Carries one transparency shader across the native boundary as a flat struct holding every
 * parameter any transparency type uses. It rebuilds the matching model shader from only the fields
 * its Type needs. Color and Image are themselves marshaling structs and are unmarshaled in turn.
 * The file name hint reaches only the two image-based types.
 */
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    /// <summary>
    /// A host transparency shader as passed to and from native code; only the fields of its type
    /// are meaningful.
    /// </summary>
    public readonly struct TransparencyShader
    {
        public readonly TransparencyShaderType Type;
        public readonly Color Color;
        public readonly double Brightness;
        public readonly double Opacity;
        public readonly double Transmission;
        public readonly double Refraction;
        public readonly RawFileContentImage Image;

        /// <summary>
        /// Every parameter except the type is optional and defaults to zero or default, so a caller
        /// sets only the fields its type needs.
        /// </summary>
        public TransparencyShader(
            TransparencyShaderType type,
            Color color = default,
            double brightness = 0.0,
            double opacity = 0.0,
            double transmission = 0.0,
            double refraction = 0.0,
            RawFileContentImage image = default)
        {
            Type = type;
            Color = color;
            Brightness = brightness;
            Opacity = opacity;
            Transmission = transmission;
            Refraction = refraction;
            Image = image;
        }

        public ITransparencyShader Unmarshal(string fileNameHint)
        {
            switch (Type)
            {
                case TransparencyShaderType.None:
                    return new NoneTransparencyShader();
                case TransparencyShaderType.Plain:
                    return new PlainTransparencyShader { Opacity = Opacity };
                case TransparencyShaderType.Color:
                    // Color and Glass both unmarshal Color, while Plain and ImageMask read
                    // Opacity. A field outside the chosen arm is never read, whatever it holds.
                    return new ColorTransparencyShader { Color = Color.Unmarshal(), Brightness = Brightness };
                case TransparencyShaderType.Glass:
                    return new GlassTransparencyShader { Color = Color.Unmarshal(), Transmission = Transmission, Refraction = Refraction };
                case TransparencyShaderType.Image:
                    // Image and ImageMask share the Image field but keep a different scalar:
                    // Refraction for Image, Opacity for ImageMask.
                    return new ImageTransparencyShader { Image = Image.Unmarshal(fileNameHint), Refraction = Refraction };
                case TransparencyShaderType.ImageMask:
                    return new ImageMaskTransparencyShader { Image = Image.Unmarshal(fileNameHint), Opacity = Opacity };
                // Any unlisted Type value yields the unsupported shader rather than an exception.
                default: //UnsupportedTransparencyShader
                    return new UnsupportedTransparencyShader();
            }
        }
    }
}
