/*
 * Five color shader kinds each turn their settings into one marshaled ColorShader value tagged by
 * kind, passing a type, a color, a filter type, a brightness and an image in that order. A kind
 * without a given setting passes default or zero in that position. So only PlainColorShader sends
 * a brightness, only ImageColorShader sends a filter type, and only the image and grass kinds send
 * an image.
 */
using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin.Models
{
    public class UnsupportedColorShader : IColorShader
    {
        public ColorShader Marshal()
        {
            return new ColorShader(ColorShaderType.Unsupported, default, default, 0, default);
        }
    }

    public class ObjAttributeColorShader : IColorShader
    {
        public ColorShader Marshal()
        {
            return new ColorShader(ColorShaderType.ObjAttribute, default, default, 0, default);
        }
    }

    public class PlainColorShader : IColorShader
    {
        public GlmSharp.dvec3 Color { get; set; }
        public double Brightness { get; set; }

        public ColorShader Marshal()
        {
            return new ColorShader(ColorShaderType.Color, new Color(Color), default, Brightness, default);
        }
    }

    public class ImageColorShader : IColorShader
    {
        public GlmSharp.dvec3 Color { get; set; }
        public FileContentTexture? Image { get; set; }
        public ColorFilterType ColorFilterType { get; set; }

        public ColorShader Marshal()
        {
            // Brightness is always zero here, even though the color and filter are set.
            return new ColorShader(ColorShaderType.Image, new Color(Color), ColorFilterType, 0, new RawFileContentImage(Image));
        }
    }

    public class GrassColorShader : IColorShader
    {
        public GlmSharp.dvec3 Color { get; set; }
        public FileContentTexture? Image { get; set; }

        public ColorShader Marshal()
        {
            return new ColorShader(ColorShaderType.Grass, new Color(Color), default, 0, new RawFileContentImage(Image));
        }
    }
}
