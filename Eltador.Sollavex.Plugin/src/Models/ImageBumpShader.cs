/*
 * Turns an image-based bump setting into a marshaled BumpShader tagged Image, carrying the
 * strength and the wrapped image.
 */
using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin.Models
{
    public class ImageBumpShader : IBumpShader
    {
        public double BumpStrength { get; set; }
        public FileContentTexture? Image { get; set; }

        public BumpShader Marshal()
        {
            return new BumpShader(BumpShaderType.Image, BumpStrength, new RawFileContentImage(Image));
        }
    }
}
