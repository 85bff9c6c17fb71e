/*
 * Interop form of a bump shader: a type tag plus a strength and an image, which Unmarshal turns
 * into the matching IBumpShader model.
 */
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct BumpShader
    {
        public readonly BumpShaderType Type;
        public readonly double BumpStrength;
        public readonly RawFileContentImage Image;

        /// <summary>
        /// Strength and image have defaults, so a None shader can be built from the type alone.
        /// </summary>
        public BumpShader(
            BumpShaderType type,
            double bumpStrength = 0.0,
            RawFileContentImage image = default)
        {
            Type = type;
            BumpStrength = bumpStrength;
            Image = image;
        }

        /// <summary>
        /// Only the Image case reads BumpStrength and Image; None ignores them, and any unlisted
        /// type yields an UnsupportedBumpShader instead of throwing.
        /// </summary>
        public IBumpShader Unmarshal(string fileNameHint)
        {
            switch (Type)
            {
                case BumpShaderType.None:
                    return new NoneBumpShader();
                case BumpShaderType.Image:
                    return new ImageBumpShader
                    {
                        BumpStrength = BumpStrength,
                        Image = Image.Unmarshal(fileNameHint)
                    };
                default: //UnsupportedBumpShader
                    return new UnsupportedBumpShader();
            }
        }
    }
}
