/*
 * Interop form of a colour shader: a type tag plus every field any shader type might need.
 * Unmarshal chooses the IColorShader model from the tag and copies only the fields that model
 * uses. The fileNameHint names the image for the types that carry one.
 */
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct ColorShader
    {
        public readonly ColorShaderType Type;
        public readonly Color Color;
        public readonly ColorFilterType ColorFilterType;
        public readonly double Brightness;
        public readonly RawFileContentImage Image;

        /// <summary>
        /// Every parameter except the type has a default, so callers set only what their shader
        /// type reads.
        /// </summary>
        public ColorShader(
            ColorShaderType type,
            Color color = default,
            ColorFilterType colorFilterType = default,
            double brightness = 0.0,
            RawFileContentImage image = default)
        {
            Type = type;
            Color = color;
            ColorFilterType = colorFilterType;
            Brightness = brightness;
            Image = image;
        }

        /// <summary>
        /// Color and Image, named by fileNameHint, feed both the Image and Grass shaders; only
        /// Image also keeps ColorFilterType, and only Color keeps Brightness. ObjAttribute reads
        /// nothing, and an unlisted type gives UnsupportedColorShader.
        /// </summary>
        public IColorShader Unmarshal(string fileNameHint)
        {
            switch (Type)
            {
                case ColorShaderType.ObjAttribute:
                    return new ObjAttributeColorShader();
                case ColorShaderType.Color:
                    return new PlainColorShader
                    {
                        Color = Color.Unmarshal(),
                        Brightness = Brightness
                    };
                case ColorShaderType.Image:
                    return new ImageColorShader
                    {
                        Color = Color.Unmarshal(),
                        Image = Image.Unmarshal(fileNameHint),
                        ColorFilterType = ColorFilterType
                    };
                case ColorShaderType.Grass:
                    return new GrassColorShader
                    {
                        Color = Color.Unmarshal(),
                        Image = Image.Unmarshal(fileNameHint)
                    };
                default: //UnsupportedColorShader
                    return new UnsupportedColorShader();
            }
        }
    }
}
