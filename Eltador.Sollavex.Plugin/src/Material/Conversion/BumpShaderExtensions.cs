/*
 * Moves bump data between host bump shaders and the intermediate material, in both directions.
 */
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Material.Conversion
{
    public static class BumpShaderExtensions
    {
        public static void UpdateFromBumpShader(this IntermediateFileContentMaterial target, IBumpShader bumpShader, TextureParameters textureParameters)
        {
            // Only image bump shaders write anything; any other shader leaves the target as it
            // was.
            if (bumpShader is ImageBumpShader image)
            {
                target.BumpTexture = image.Image;
                // Absent texture parameters fall back to the defaults.
                target.Data.BumpTextureParameters = textureParameters ?? TextureParameters.Default;
                target.Data.BumpAmount = image.BumpStrength;
            }
        }

        public static IBumpShader ConvertToBumpShader(this IntermediateFileContentMaterial intermediateMaterial, IBumpShader oldBumpShader)
        {
            // An unsupported shader stays unsupported, whatever bump texture the intermediate
            // material holds.
            if (oldBumpShader is UnsupportedBumpShader)
            {
                return new UnsupportedBumpShader();
            }

            // Otherwise the presence of a bump texture alone chooses between an image shader and
            // no bump.
            if (intermediateMaterial.BumpTexture != null)
            {
                return new ImageBumpShader
                {
                    Image = intermediateMaterial.BumpTexture,
                    BumpStrength = intermediateMaterial.Data.BumpAmount
                };
            }

            return new NoneBumpShader();
        }
    }
}
