/*
 * Moves diffuse colour and texture data between the host's colour shaders and the intermediate
 * material. UpdateFromColorShader fills the intermediate material from a shader.
 * ConvertToColorShader builds a new shader from it and uses the previous shader to keep its kind
 * and any colour the intermediate material does not state explicitly.
 */
using Eltador.Cad.Materials;
using Eltador.Materials;
using Eltador.Sollavex.Plugin.Models;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Material.Conversion
{
    public static class ColorShaderExtensions
    {
        public static void UpdateFromColorShader(this IntermediateFileContentMaterial target, IColorShader colorShader, TextureParameters textureParameters)
        {
            // Shader kinds not listed here leave the target unchanged.
            switch (colorShader)
            {
                case PlainColorShader plain:
                    target.Data.DiffuseColor = plain.Color;
                    break;

                case ImageColorShader image:
                    target.DiffuseTexture = image.Image;
                    // Absent texture parameters fall back to the defaults.
                    target.Data.DiffuseTextureParameters = textureParameters ?? TextureParameters.Default;
                    // The filter decides what tints the image: nothing, the object's colour or the
                    // shader's own colour.
                    switch (image.ColorFilterType)
                    {
                        // A filter of None matches no case, so the tint is left as it was.
                        case Api.Marshaling.ColorFilterType.ObjectColor:
                            target.Data.TintColor = new PerObjectColor();
                            break;
                        case Api.Marshaling.ColorFilterType.CustomColor:
                            target.Data.TintColor = image.Color;
                            break;
                    }
                    break;

                case GrassColorShader grass:
                    target.DiffuseTexture = grass.Image;
                    target.Data.DiffuseTextureParameters = textureParameters ?? TextureParameters.Default;
                    // Grass keeps both its image and its colour; the colour goes into the diffuse
                    // colour, not the tint.
                    target.Data.DiffuseColor = grass.Color;
                    break;

                case ObjAttributeColorShader:
                    // Records a per-object colour instead of a fixed one. The reverse conversion
                    // keeps an object-attribute shader because the old shader is one, not because
                    // of this value.
                    target.Data.DiffuseColor = new PerObjectColor();
                    break;
            }
        }

        /// <summary>
        /// Unsupported and object-attribute shaders are kept as they are; otherwise a diffuse
        /// texture gives an image (or grass) shader, and no texture a plain colour.
        /// </summary>
        public static IColorShader ConvertToColorShader(this IntermediateFileContentMaterial intermediateMaterial, IColorShader oldColorShader)
        {
            switch (oldColorShader)
            {
                case UnsupportedColorShader:
                    return new UnsupportedColorShader();
                case ObjAttributeColorShader:
                    return new ObjAttributeColorShader();
            }

            var data = intermediateMaterial.Data;

            if (intermediateMaterial.DiffuseTexture != null)
            {
                // A grass shader stays grass as long as a texture remains; a per-object diffuse
                // colour falls back to the old grass colour.
                if (oldColorShader is GrassColorShader oldGrass)
                {
                    return new GrassColorShader
                    {
                        Color = data.DiffuseColor.ToExplicitOrDefault(oldGrass.Color),
                        Image = intermediateMaterial.DiffuseTexture
                    };
                }

                var oldImage = oldColorShader as ImageColorShader;
                // A per-object tint gives ObjectColor and an explicit one gives CustomColor;
                // anything else keeps the old image shader's filter, or None when there is no old
                // image shader.
                var filter = data.TintColor switch
                {
                    PerObjectColor => Api.Marshaling.ColorFilterType.ObjectColor,
                    ExplicitColor => Api.Marshaling.ColorFilterType.CustomColor,
                    _ => oldImage?.ColorFilterType ?? Api.Marshaling.ColorFilterType.None
                };

                // A tint that is not explicit keeps the old image shader's colour, or all ones
                // (white) when the old shader was of another kind.
                return new ImageColorShader
                {
                    Color = data.TintColor.ToExplicitOrDefault(oldImage?.Color ?? dvec3.Ones),
                    Image = intermediateMaterial.DiffuseTexture,
                    ColorFilterType = filter
                };
            }

            // Brightness is not part of the intermediate material, so it comes from the old plain
            // shader, or 1.0. Without an explicit diffuse colour, the old plain colour or the
            // albedo fallback is used.
            var oldPlain = oldColorShader as PlainColorShader;
            return new PlainColorShader
            {
                Color = data.DiffuseColor.ToExplicitOrDefault(oldPlain?.Color ?? MaterialConstants.AlbedoColorFallback),
                Brightness = oldPlain?.Brightness ?? 1.0
            };
        }
    }
}
